/*
 * Worth three coins, this pickup spins in place until the player enters magnet range, then flies
 * at the player with speed rising every frame and is collected on contact. MazeObject.Update spots
 * the range entry and calls OnTrigger, which switches Update to homing for good; the homing branch
 * no longer calls the base Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace HeightmapCollision
{
    class BigCoin : MazeObject
    {
        private bool m_IsSucking;
        private SoundEffect m_Sound;

        private float m_RadsPerSecond = 2f;
        private float m_SuckSpeed = 16f;

        public BigCoin(HeightmapCollisionGame game, Vector3 position, Model model, Texture2D texture) : base(game, "", position, model, texture)
        {
            m_Sound = game.Content.Load<SoundEffect>("Audio/Coin");
            // Read once here, so later changes to the player's magnet radius do not reach coins
            // already built.
            m_TriggerRadius = game.Player.MagnetRadius;
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsAlive) 
                return;

            if (m_IsSucking)
            {
                float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

                Vector3 diff = (m_Game.Player.Position - Position);
                Vector3 moveDiff = Vector3.Normalize(diff) * (m_SuckSpeed * dt);
                // Snaps onto the player when the gap is shorter than this frame's step, so the
                // coin never overshoots.
                Position = Position + (diff.LengthSquared() < moveDiff.LengthSquared() ? diff : moveDiff);

                if (diff.Length() <= m_Game.Player.Radius)
                {
                    Collect();
                    return;
                }

                m_SuckSpeed *= 1.25f;
            }
            else
            {
                RotateY(m_RadsPerSecond * (float)gameTime.ElapsedGameTime.TotalSeconds);
                base.Update(gameTime);
            }
        }

        public override void OnTrigger()
        {
            m_IsSucking = true;
        }

        private void Collect()
        {
            m_Game.Player.AddCoin(3);
            m_Sound.Play();
            Destroy();
        }
    }
}
