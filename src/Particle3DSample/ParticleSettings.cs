using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Particle3DSample
{
    /// <summary>
    /// How one particle system looks and moves. The content pipeline compiles this class too, to
    /// read Content/Particles/*.xml, and writes it for the game's own copy.
    /// </summary>
    [ContentSerializerRuntimeType("Particle3DSample.ParticleSettings, HeightmapCollision")]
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
