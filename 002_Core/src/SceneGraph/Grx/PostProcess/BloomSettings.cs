namespace Core.SceneGraph.Grx.PostProcess
{
    /// <summary>
    /// Parameters of the bloom passes; PresetSettings holds the presets BloomComponent blends
    /// and cycles through.
    /// </summary>
    public class BloomSettings
    {
        /// <summary>
        /// Brightness (0 to 1) a pixel must pass to take part in the bloom.
        /// </summary>
        public float BloomThreshold;
        /// <summary>
        /// Standard deviation of the gaussian blur.
        /// </summary>
        public float BlurAmount;
        public float BloomIntensity;
        public float BaseIntensity;
        public float BloomSaturation;
        public float BaseSaturation;

        public BloomSettings() {}

        public BloomSettings(float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        public static BloomSettings[] PresetSettings =
        {
            new BloomSettings(0.3f, 4.0f, 1.0f, 1.0f, 1.0f, 1.0f),
            new BloomSettings(0.0f, 3.0f, 1.0f, 1.0f, 1.0f, 1.0f),
            new BloomSettings(0.5f, 8.0f, 2.0f, 1.0f, 0.0f, 1.0f),
            new BloomSettings(0.25f, 2.0f, 1.5f, 1.0f, 2.0f, 0.5f),
            new BloomSettings(1.0f, 1.0f, 0.0f, 1.0f, 1.0f, 1.0f),
        };

        /// <summary>
        /// Sets every field to the linear blend of a and b by t (0 gives a, 1 gives b).
        /// </summary>
        public void InterpolateFrom(BloomSettings a, BloomSettings b, float t)
        {
            BloomThreshold = a.BloomThreshold + (b.BloomThreshold - a.BloomThreshold) * t;
            BlurAmount = a.BlurAmount + (b.BlurAmount - a.BlurAmount) * t;
            BloomIntensity = a.BloomIntensity + (b.BloomIntensity - a.BloomIntensity) * t;
            BaseIntensity = a.BaseIntensity + (b.BaseIntensity - a.BaseIntensity) * t;
            BloomSaturation = a.BloomSaturation + (b.BloomSaturation - a.BloomSaturation) * t;
            BaseSaturation = a.BaseSaturation + (b.BaseSaturation - a.BaseSaturation) * t;
        }

        public void CopyFrom(BloomSettings a)
        {
            InterpolateFrom(a, a, 0.0f);
        }
    }
}
