/*
 * Ordinary one-coin pickup that behaves like the big coin: it spins until the player is in magnet
 * range, then homes in on the player and is collected.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace HeightmapCollision
{
    class Coin : MazeObject
    {
        private SoundEffect m_Sound;
        private bool m_IsSucking;

        private float m_RadsPerSecond = 2f;
        private float m_SuckSpeed = 16f;

        public Coin(HeightmapCollisionGame game, string tag, Vector3 position, Model model, Texture2D texture) : base(game, tag, position, model, texture)
        {
            m_Sound = game.Content.Load<SoundEffect>("Audio/Coin");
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
                // Step length is speed times frame time; at 60 fps the first step is about 16 ×
                // 0.0167 ≈ 0.27 units.
                Vector3 moveDiff = Vector3.Normalize(diff) * (m_SuckSpeed * dt);
                Position = Position + (diff.LengthSquared() < moveDiff.LengthSquared()? diff : moveDiff);

                // Tests the gap from before this frame's move, so collection lands on the frame
                // after the coin gets within the player's radius.
                if (diff.Length() <= m_Game.Player.Radius)
                {
                    Collect();
                    return;
                }

                // Grows per frame rather than per second: 16, 20, 25, then about 31 units per
                // second over the first frames.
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
            m_Game.Player.AddCoin(1);
            m_Sound.Play();
            Destroy();
        }
    }
}
