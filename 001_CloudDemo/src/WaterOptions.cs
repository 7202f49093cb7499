using Microsoft.Xna.Framework;

namespace CloudDemo
{
    /// <summary>
    /// The water's size and look. Width and Height count vertices a side, CellSpacing apart;
    /// WaveMapScale is how often the wave map repeats across the water.
    /// </summary>
    public class WaterOptions
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public float CellSpacing { get; set; }
        public float WaveMapScale { get; set; }
        public Vector4 WaterColor { get; set; }
        public Vector4 SunColor { get; set; }
        public Vector3 SunDirection { get; set; }
        public float SunFactor { get; set; }
        public float SunPower { get; set; }
    }
}
