/*
 * Defines shared rendering enums: the states of a screen fade, bit flags that classify and
 * configure a render object, and material codes taken straight from the asset material constants.
 */
using System;

namespace Core.SceneGraph.Grx
{
    #region Enum Fade
    /// <summary>
    /// Estados del fundido de pantalla
    /// </summary>
    public enum FadeStatus : int
    {
        /// <summary>
        /// Only FadeColor has an explicit value; the others follow as 1, 2 and 3.
        /// </summary>
        FadeColor = 0,
        FadingIn,
        FadingOut,
        FadeBlack
    }
    #endregion

    #region Enum FlagsObject
    /// <summary>
    /// Flags permitidos para definir un objeto Render
    /// </summary>
    [Flags]
    public enum FlagsObject : int
    {
        None = 0,
        Visible = 1 << 0,
        Helper = 1 << 1,
        Standar = 1 << 2,
        Sky = 1 << 3,
        Water = 1 << 4,
        Static = 1 << 5,
        IconHelper = 1 << 6,
        PS = 1 << 7,
        ReceiveShadow = 1 << 8,
        CastShadow = 1 << 9,
        Reflection = 1 << 10,
        Refraction = 1 << 11,
        Glow = 1 << 12,
        /// <summary>
        /// Masks the bits that give an object's kind and leaves out Visible, Static, IconHelper,
        /// shadow, reflection and refraction, so flags &amp; TypeObjects keeps only the kind: 0x2 |
        /// 0x4 | 0x8 | 0x10 | 0x80 | 0x1000 = 0x109E.
        /// </summary>
        TypeObjects = Helper | Standar | Sky | Water | PS | Glow,
        /// <summary>
        /// int.MaxValue sets bits 0 through 30, which covers every flag above while leaving the
        /// sign bit clear.
        /// </summary>
        All = int.MaxValue
    };
    #endregion

    #region Enum MaterialFlags
    /// <summary>
    /// Material codes of Build.Assets.Grx.MaterialInfo as SetRenderState reads them.
    /// </summary>
    public enum MaterialFlags : int
    {
        Opaque = Build.Assets.Grx.MaterialInfo.NoBlending_ZWrite_ZTest,
        Solid = Build.Assets.Grx.MaterialInfo.Blending,
        Custom = Build.Assets.Grx.MaterialInfo.NoZWrite,
        Alpha = Build.Assets.Grx.MaterialInfo.Blending_NoZWrite,
        Add = Build.Assets.Grx.MaterialInfo.SaturateBlending_NoZWrite_Blending,
        AlphaMask = Build.Assets.Grx.MaterialInfo.Particles_NonPremultiply,
        AlphaSolid = Build.Assets.Grx.MaterialInfo.Particles_NoZWrite_NoSaturate,
        AddSolid = Build.Assets.Grx.MaterialInfo.Particles_NoZWrite_Saturate,
        SelfIlluminated = Build.Assets.Grx.MaterialInfo.TwoSided,
        Glossy = Build.Assets.Grx.MaterialInfo.DepthBias
    };
    #endregion
}
