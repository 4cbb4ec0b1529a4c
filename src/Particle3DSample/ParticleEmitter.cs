using System;
using Microsoft.Xna.Framework;

namespace Particle3DSample
{
    /// <summary>
    /// Feeds a particle system at a steady rate from a point that moves, spreading the particles
    /// of each frame along the path from the previous position.
    /// </summary>
    public class ParticleEmitter
    {
        ParticleSystem particleSystem;
        float timeBetweenParticles;
        Vector3 previousPosition;
        float timeLeftOver;

        public ParticleEmitter(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            timeBetweenParticles = 1.0f / particlesPerSecond;
            previousPosition = initialPosition;
        }

        /// <summary>
        /// Emits the particles due over the elapsed time, between the previous position and
        /// newPosition, carrying the emitter's velocity.
        /// </summary>
        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (elapsedTime > 0)
            {
                Vector3 velocity = (newPosition - previousPosition) / elapsedTime;
                float timeToSpend = timeLeftOver + elapsedTime;
                float currentTime = -timeLeftOver;

                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;
                    particleSystem.AddParticle(Vector3.Lerp(previousPosition, newPosition, currentTime / elapsedTime), velocity);
                }
                timeLeftOver = timeToSpend;
            }
            previousPosition = newPosition;
        }

        /// <summary>
        /// Takes the emitter's particle system out of the game's components and frees it.
        /// </summary>
        public void Destroy()
        {
            particleSystem.Game.Components.Remove(particleSystem);
            particleSystem.Dispose();
        }
    }
}
