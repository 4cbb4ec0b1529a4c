/*
 * A key that waits in the world until the player touches it, then becomes the held item and trails
 * behind the player until dropped. While it is not carried, base.Update runs. While carried, every
 * 0.1 s it records its own position and the player's, then lerps between them, so it always lags
 * about one interval behind.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace HeightmapCollision
{
    class DoorKey : MazeObject
    {
        private bool m_PickedUp = false;
        private const float m_FollowDelay = 0.1f;
        private float m_CurFollowDelay = 0f;
        private Vector3 m_PreviousTarget;
        private Vector3 m_TargetPos = Vector3.Zero;
        private SoundEffect m_PickUpSound;
        public DoorKey(HeightmapCollisionGame game, string tag, Vector3 position, Model model, Texture2D texture) : base(game, tag, position, model, texture)
        {
            m_TriggerRadius = 40f;
            m_PickUpSound = game.Content.Load<SoundEffect>("Audio/Key");
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsAlive)
                return;

            if (m_PickedUp)
            {
                if (m_CurFollowDelay > 0f)
                {
                    m_CurFollowDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_CurFollowDelay <= 0f)
                    {
                        // Restarts the interval; any time past zero in this frame is discarded.
                        m_CurFollowDelay = m_FollowDelay;
                        m_PreviousTarget = new Vector3(Position.X, Position.Y, Position.Z);
                        m_TargetPos = m_Game.Player.Position;
                    }
                }
                // The lerp fraction rises from 0 to 1 over each interval; with 0.04 s left it is 1
                // - 0.4 = 0.6.
                Position = Vector3.Lerp(m_PreviousTarget, m_TargetPos, 1f - (m_CurFollowDelay / m_FollowDelay));
            }
            else
            {
                base.Update(gameTime);
            }
        }

        public override void OnTrigger()
        {
            if (!m_PickedUp)
            {
                m_Game.Player.HeldItem = this;
                m_PickedUp = true;
                m_CurFollowDelay = m_FollowDelay;
                m_TargetPos = m_Game.Player.Position;
                // Both ends start at the player, so the first lerps put the key on the player.
                m_PreviousTarget = m_Game.Player.Position;
                m_PickUpSound.Play();
                
            }
        }

        public override void NotifyBeingDropped()
        {
            // Clearing the flag hands control back to base.Update.
            m_PickedUp = false;
        }
    }
}
