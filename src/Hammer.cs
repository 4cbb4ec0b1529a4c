/*
 * A hammer the player picks up and carries, swinging it without pause. While held, it turns to
 * face the player's forward direction and sits one player radius ahead and 5 units up. Its X
 * rotation alternates between a 0.25 s down phase and a 0.35 s up phase, each phase starting the
 * other as it ends. When not held, base.Update runs instead.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace HeightmapCollision
{
    class Hammer : MazeObject
    {
        /// <summary>
        /// Degrees to radians, so 65 degrees is about 1.134 radians and -45 is about -0.785.
        /// </summary>
        private const float Deg2Rad = 0.0174533f;
        private const float m_MinRot = 65.0f * Deg2Rad;
        private const float m_MaxRot = -45.0f * Deg2Rad;
        private const float m_TotalDownwardTime = 0.25f;
        private const float m_TotalUpwardTime = 0.35f;
        private bool m_PickedUp = false;
        private float m_CurDownwardTimer = 0f;
        private float m_CurUpwardTimer = 0f;
        public Hammer(HeightmapCollisionGame game, string tag, Vector3 position, Model model, Texture2D texture) : base(game, tag, position, model, texture)
        {
            m_TriggerRadius = 40f;
            RotationY = MathHelper.PiOver2;
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsAlive)
                return;

            float elapsedInSec = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (m_PickedUp)
            {
                // Acos of the dot product gives an unsigned angle from 0 to Pi for unit vectors.
                // Its sign comes from the player's X, positive when facing negative X.
                float dir = (m_Game.Player.Forward.X < 0) ? 1f : -1f;
                RotationY = ((float)Math.Acos(Vector3.Dot(m_Game.Player.Forward, Vector3.Forward)) * dir);
                Position = m_Game.Player.Position + (m_Game.Player.Forward * m_Game.Player.Radius) + new Vector3(0f, 5f, 0f);

                if (m_CurDownwardTimer > 0)
                {
                    // As the timer runs from 0.25 to 0, the fraction goes from 1 to 0, swinging
                    // RotationX from 65 degrees to -45 degrees.
                    RotationX = MathHelper.Lerp(m_MaxRot, m_MinRot, (m_CurDownwardTimer / m_TotalDownwardTime));
                    m_CurDownwardTimer -= elapsedInSec;
                    if (m_CurDownwardTimer <= 0)
                    {
                        // Ending one phase arms the other, so the swing cycle never stops while
                        // the hammer is held.
                        m_CurUpwardTimer = m_TotalUpwardTime;
                    }
                }
                else if (m_CurUpwardTimer > 0)
                {
                    // Here the fraction also falls from 1 to 0, so RotationX goes back from -45
                    // degrees to 65 degrees.
                    RotationX = MathHelper.Lerp(m_MinRot, m_MaxRot, (m_CurUpwardTimer / m_TotalUpwardTime));
                    m_CurUpwardTimer -= elapsedInSec;
                    if (m_CurUpwardTimer <= 0)
                    {
                        m_CurDownwardTimer = m_TotalDownwardTime;
                    }
                }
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
                // A fresh pickup begins with the up phase.
                m_CurUpwardTimer = m_TotalUpwardTime;
            }
        }

        public override void NotifyBeingDropped()
        {
            m_PickedUp = false;
        }
    }
}
