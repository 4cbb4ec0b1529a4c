/*
 * A locked door that stands in the player's way. Each frame Update tests the player's next
 * position against a 100 by 40 rectangle in X and Z around the door. OnTrigger then either uses up
 * a held item with the same tag, plays the unlock sound and removes the door, or bounces the
 * player back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace HeightmapCollision
{
    /// <summary>
    /// Interactive door. Simple. Needs a Door Key to open.
    /// </summary>
    class Door : MazeObject
    {
        private SoundEffect unlockSound;
        private Vector2 areaMin = new Vector2(0f, 0f), areaMax = new Vector2(0f, 0f);
        public Door(HeightmapCollisionGame game, string tag, Vector3 position, Model model, Texture2D texture)
            : base(game, tag, position, model, texture)
        {
            areaMin.X = position.X - 50f;
            areaMin.Y = position.Z - 20.0f;
            areaMax.X = position.X + 50f;
            areaMax.Y = position.Z + 20f;
            unlockSound = game.Content.Load<SoundEffect>("Audio/Unlock");

        }

        public override void Update(GameTime gameTime)
        {
            if (!IsAlive)
                return;

            // Testing the next position pushes the player back before they pass into the door.
            Vector3 pos = m_Game.Player.NextPosition;
            bool bInBounds = (pos.X > areaMin.X && pos.X < areaMax.X && pos.Z > areaMin.Y && pos.Z < areaMax.Y);
            if (bInBounds)
            {
                OnTrigger();

            }
        }

        /// <summary>
        /// Removes door from world if we have the key.
        /// Else, we bounce.
        /// </summary>
        public override void OnTrigger()
        {
            // The held item must share this door's tag. It is destroyed along with the door, so
            // one key opens one door.
            if (m_Game.Player.HeldItem != null && m_Game.Player.HeldItem.Tag == Tag)
            {
                m_Game.Player.HeldItem.Destroy();
                m_Game.Player.HeldItem = null;
                unlockSound.Play();
                Destroy();
            }
            else
            {
                m_Game.Player.Bounce();
            }
        }
    }
}
