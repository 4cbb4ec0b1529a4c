/*
 * Single rocket: it rises straight up from its launch point leaving a trail until a random fuse
 * runs out, then bursts with a sound and lets the explosion particles play for a fixed time before
 * reporting it is done. The owner calls Update each frame, reads the finished flag, and then calls
 * Destroy. Draw only hands the camera to both particle systems, which are registered as game
 * components.
 */
using System;
using Microsoft.Xna.Framework;
using Particle3DSample;
using Microsoft.Xna.Framework.Audio;

namespace HeightmapCollision
{
    public class Firework
    {
        private const float m_Speed = 80f;

        private const int m_FuseMin = 200;
        private const int m_FuseMax = 300;
        /// <summary>
        /// Seconds the burst keeps being updated after the fuse runs out, before Update reports
        /// finished.
        /// </summary>
        private float m_ExplosionTime = 5f;

        private float m_Fuse;

        private ParticleSystem m_TrailSystem;
        private ParticleEmitter m_TrailEmitter;

        private ParticleSystem m_ExplodeSystem;
        private ParticleEmitter m_ExplodeEmitter;

        private SoundEffect m_ExplodeSound;

        private Vector3 m_Position = Vector3.Zero;
        

        /// <summary>
        /// Position is the launch point the firework rises from; it explodes wherever its fuse runs out
        /// </summary>
        public Firework(HeightmapCollisionGame game, Vector3 position, System.Random random, SoundEffect whistleSound, SoundEffect explodeSound)
        {
            m_TrailSystem = new ParticleSystem(game, game.Content, "FireWork_Trail");
            m_ExplodeSystem = new ParticleSystem(game, game.Content, "FireWork_Explode");
            m_Position = position;

            m_TrailEmitter = new ParticleEmitter(m_TrailSystem, 50, m_Position);

            whistleSound.Play();
            m_ExplodeSound = explodeSound;

            //Add their systems to the game components

            game.Components.Add(m_TrailSystem);
            game.Components.Add(m_ExplodeSystem);
            m_TrailSystem.LateLoadContent();
            m_ExplodeSystem.LateLoadContent();

            // random.Next's upper bound is exclusive, so the fuse lasts 2.00 to 2.99 seconds; at
            // 80 units per second the rocket climbs 160 to about 239 units before bursting.
            m_Fuse = random.Next(m_FuseMin, m_FuseMax) / 100f;
        }

        /// <summary>
        /// Returned finished has "Has exploded and burned out"
        /// </summary>
        public void Update(GameTime gameTime, out bool finished)
        {
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (m_Fuse > 0f)
            {
                m_Position.Y += (m_Speed * elapsedSeconds);
                m_TrailSystem.Update(gameTime);
                m_TrailEmitter.Update(gameTime, m_Position);

                m_Fuse -= elapsedSeconds;
                if (m_Fuse <= 0f) //Firework has exploded.
                {
                    //Create the explosion emitter
                    m_ExplodeEmitter = new ParticleEmitter(m_ExplodeSystem, 100, m_Position);
                    // Feeds the new emitter a single frame with five seconds elapsed at the
                    // rocket's final position, so the burst is emitted in this one call; this
                    // emitter is never updated again.
                    m_ExplodeEmitter.Update(new GameTime(gameTime.TotalGameTime, new TimeSpan(0, 0, 5), false), m_Position);

                    m_ExplodeSound.Play();
                }

            }
            else //boom, started burning out
            {
                // After the burst only the explosion system is advanced here; the trail emitter
                // gets no further updates.
                m_ExplodeSystem.Update(gameTime);
                m_ExplosionTime -= elapsedSeconds;
                if (m_ExplosionTime <= 0f)
                {
                    finished = true;
                    return;
                }
            }
            finished = false;
        }

        public void Draw()
        {
            // Orthographic 1280 by 720 projection using the shared camera's near and far planes.
            // Nothing is drawn in this method; the particle systems draw themselves as game
            // components.
            Matrix projection = Matrix.CreateOrthographic(1280, 720, HeightmapCollisionGame.Camera.NearPlaneDistance, HeightmapCollisionGame.Camera.FarPlaneDistance);
            m_TrailSystem.SetCamera(HeightmapCollisionGame.Camera.View, projection);
            m_ExplodeSystem.SetCamera(HeightmapCollisionGame.Camera.View, projection);
        }

        public void Destroy()
        {
            if (m_ExplodeEmitter != null)
            {
                m_ExplodeEmitter.Destroy();
            }
            else
            {
                // A rocket that has not burst yet has no explosion emitter to release its system.
                m_ExplodeSystem.Game.Components.Remove(m_ExplodeSystem);
                m_ExplodeSystem.Dispose();
            }
            if (m_TrailEmitter != null)
            {
                m_TrailEmitter.Destroy();
            }
        }
    }
}
