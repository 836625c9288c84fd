using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Grx
{
    public class MaterialInfo
    {   
        public const int Blending = 1;
        public const int NoZWrite = 2;
        public const int NoZTest = 4;
        public const int SaturateBlending = 8;  // OM enabled
        public const int TwoSided = 16;
        public const int Particles = 32;
        public const int DepthBias = 64;

        public const int NoBlending_ZWrite_ZTest = 0;
        public const int Blending_NoZWrite = Blending | NoZWrite;
        public const int SaturateBlending_NoZWrite_Blending = SaturateBlending | NoZWrite | Blending;
        public const int Particles_NoZWrite_NoSaturate = Particles | NoZWrite | Blending;  // With multiply texture, OM enabled
        public const int Particles_NonPremultiply = Particles;  // OM enabled
        public const int Particles_NoZWrite_Saturate = Particles | NoZWrite | SaturateBlending;

        public static bool Transparent(int mat) 
        { return ( (mat & (Blending | SaturateBlending)) != 0 ); }

        public List<int> MaterialHash = new List<int>();
        public List<int> DrawFlags = new List<int>();
    }

    public class MaterialInfoReader : ContentTypeReader<MaterialInfo>
    {
        protected override MaterialInfo Read(ContentReader input, MaterialInfo existingInstance)
        {
            if (existingInstance != null)
            {
                existingInstance.MaterialHash = input.ReadObject<List<int>>();
                existingInstance.DrawFlags = input.ReadObject<List<int>>();
                return existingInstance;
            }
            MaterialInfo asset = new MaterialInfo();
            asset.MaterialHash = input.ReadObject<List<int>>();
            asset.DrawFlags = input.ReadObject<List<int>>();
            return asset;
        }
    }
}
