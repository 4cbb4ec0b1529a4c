using Microsoft.Xna.Framework;

namespace Particle3DSample
{
    /// <summary>
    /// How one particle system looks and moves. Loaded from content (Content/Particles/*.xml
    /// through the pipeline's ParticleSettingsContent, whose fields match these in order).
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName;
        public int MaxParticles;
        /// <summary>
        /// Seconds a particle lives; DurationRandomness shortens some lives by up to that share.
        /// </summary>
        public float Duration;
        public float DurationRandomness;
        /// <summary>
        /// Share of the emitter's own velocity that a new particle inherits.
        /// </summary>
        public float EmitterVelocitySensitivity;
        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity;
        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;
        public Vector3 Gravity;
        /// <summary>
        /// Speed at the end of a particle's life, as a share of its starting speed.
        /// </summary>
        public float EndVelocity;
        public Color MinColor;
        public Color MaxColor;
        public float MinStartSize;
        public float MaxStartSize;
        public float MinEndSize;
        public float MaxEndSize;
    }
}
