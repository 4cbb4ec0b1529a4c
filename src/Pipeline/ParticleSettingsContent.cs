using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace HeightmapCollision.Pipeline
{
    /// <summary>
    /// The particle settings as the XML importer reads them; written reflectively for the game's
    /// Particle3DSample.ParticleSettings, whose fields these match in name and order.
    /// </summary>
    [ContentSerializerRuntimeType("Particle3DSample.ParticleSettings, HeightmapCollision")]
    public class ParticleSettingsContent
    {
        public string TextureName;
        public int MaxParticles;
        public float Duration;
        public float DurationRandomness;
        public float EmitterVelocitySensitivity;
        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity;
        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;
        public Vector3 Gravity;
        public float EndVelocity;
        public Color MinColor;
        public Color MaxColor;
        public float MinStartSize;
        public float MaxStartSize;
        public float MinEndSize;
        public float MaxEndSize;
    }
}
