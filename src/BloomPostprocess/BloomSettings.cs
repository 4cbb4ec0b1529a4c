namespace BloomPostprocess
{
    /// <summary>
    /// How the bloom looks: what counts as bright, how far it spreads, and how the bloom and the
    /// scene are mixed back together.
    /// </summary>
    public class BloomSettings
    {
        public readonly string Name;

        /// <summary>
        /// Brightness (0 to 1) that a pixel must pass to bloom.
        /// </summary>
        public readonly float BloomThreshold;

        /// <summary>
        /// Spread of the blur, as the deviation of its Gaussian in half-size pixels.
        /// </summary>
        public readonly float BlurAmount;

        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public BloomSettings(string name, float bloomThreshold, float blurAmount,
                             float bloomIntensity, float baseIntensity,
                             float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// The visual styles the shop's key items pick: 0 Midnight, 1 Normal, 2 Neo.
        /// </summary>
        public static BloomSettings[] PresetSettings =
        {
            //                Name        Thresh  Blur  Bloom  Base  BloomSat  BaseSat
            new BloomSettings("Midnight", 0.2f,   3,    1.5f,  0.6f, 1,        0.2f),
            new BloomSettings("Normal",   0.5f,   2,    1,     1,    1,        1),
            new BloomSettings("Neo",      0.1f,   4,    2,     0.8f, 2,        1.2f),
        };
    }
}
