/*
 * Holds shared blend, depth-stencil and rasterizer state objects that draw code assigns to the
 * graphics device. BS_Blending gives classic alpha blending, result = src * srcAlpha + dst * (1 -
 * srcAlpha), so srcAlpha 0.25 over an old blue keeps 0.75 of the blue. The rasterizer states cover
 * every mix of three cull modes, solid or wireframe fill, and zero or a small negative depth bias.
 * RS_Array lists them in the order of the RasterizerType enum so an enum value can index the array
 * directly.
 */
namespace Core.SceneGraph.Grx
{
    using Microsoft.Xna.Framework.Graphics;

    public static class RenderStates
    {
        // BlendState Color operation
        public static BlendState BS_Blending = new BlendState()
        {
            ColorSourceBlend = Blend.SourceAlpha,
            AlphaSourceBlend = Blend.SourceAlpha,
            ColorDestinationBlend = Blend.InverseSourceAlpha,
            AlphaDestinationBlend = Blend.InverseSourceAlpha,
            ColorBlendFunction = BlendFunction.Add,
            AlphaBlendFunction = BlendFunction.Add,
        };

        /// <summary>
        /// Unlike BS_Blending, color keeps the destination at full weight and adds src * srcAlpha
        /// on top, so overlapping draws only brighten and can saturate at 1; alpha still blends
        /// with the inverse source alpha.
        /// </summary>
        public static BlendState BS_SaturateBlending = new BlendState()
        {
            ColorSourceBlend = Blend.SourceAlpha,
            AlphaSourceBlend = Blend.SourceAlpha,
            ColorDestinationBlend = Blend.One,
            AlphaDestinationBlend = Blend.InverseSourceAlpha,
            ColorBlendFunction = BlendFunction.Add,
            AlphaBlendFunction = BlendFunction.Add,
        };

        // DepthStencilState test operation
        public static DepthStencilState DS_Blending = new DepthStencilState()
        {
            DepthBufferEnable = true,
            DepthBufferWriteEnable = false,
            DepthBufferFunction = CompareFunction.Less
        };

        /// <summary>
        /// Unlike DS_Blending, which tests depth with Less but never writes it, this also writes
        /// depth, so blended geometry occludes what is drawn after it; the settings match
        /// DS_Opaque.
        /// </summary>
        public static DepthStencilState DS_Blending_ZWrite = new DepthStencilState()
        {
            DepthBufferEnable = true,
            DepthBufferWriteEnable = true,
            DepthBufferFunction = CompareFunction.Less
        };

        public static DepthStencilState DS_Opaque = new DepthStencilState()
        {
            DepthBufferEnable = true,
            DepthBufferWriteEnable = true,
            DepthBufferFunction = CompareFunction.Less
        };

        /// <summary>
        /// LessEqual lets a fragment at exactly the stored depth pass, so widget geometry drawn
        /// again at the same depth is not rejected.
        /// </summary>
        public static DepthStencilState WidgetsOpaqueDepthState = new DepthStencilState()
        {
            DepthBufferEnable = true,
            DepthBufferWriteEnable = true,
            DepthBufferFunction = CompareFunction.LessEqual,
        };

        /// <summary>
        /// Tests with LessEqual but leaves the depth buffer unchanged, so widgets behind a
        /// translucent one still draw.
        /// </summary>
        public static DepthStencilState WidgetsTraslucentDepthState = new DepthStencilState()
        {
            DepthBufferEnable = true,
            DepthBufferWriteEnable = false,
            DepthBufferFunction = CompareFunction.LessEqual,
        };

        /// <summary>
        /// Suffix None, CCF or CF names the culled winding: CCF discards counter-clockwise
        /// triangles, CF clockwise ones, None keeps both.
        /// </summary>
        public static RasterizerState RS_CullNone_Wired = new RasterizerState()
        {
            CullMode = CullMode.None,
            FillMode = FillMode.WireFrame,
            DepthBias = 0.0f
        };

        public static RasterizerState RS_CullNone_Solid = new RasterizerState()
        {
            CullMode = CullMode.None,
            FillMode = FillMode.Solid,
            DepthBias = 0.0f
        };

        public static RasterizerState RS_CullCCF_Wired = new RasterizerState()
        {
            CullMode = CullMode.CullCounterClockwiseFace,
            FillMode = FillMode.WireFrame,
            DepthBias = 0.0f
        };

        public static RasterizerState RS_CullCCF_Solid = new RasterizerState()
        {
            CullMode = CullMode.CullCounterClockwiseFace,
            FillMode = FillMode.Solid,
            DepthBias = 0.0f
        };

        public static RasterizerState RS_CullCF_Wired = new RasterizerState()
        {
            CullMode = CullMode.CullClockwiseFace,
            FillMode = FillMode.WireFrame,
            DepthBias = 0.0f
        };

        public static RasterizerState RS_CullCF_Solid = new RasterizerState()
        {
            CullMode = CullMode.CullClockwiseFace,
            FillMode = FillMode.Solid,
            DepthBias = 0.0f
        };

        /// <summary>
        /// The -0.000002 bias shifts rasterized depth slightly toward the near plane, so these
        /// states can draw over coplanar geometry rendered with a zero-bias state.
        /// </summary>
        public static RasterizerState RS_CullNone_Wired_DepthBias = new RasterizerState()
        {
            CullMode = CullMode.None,
            FillMode = FillMode.WireFrame,
            DepthBias = -0.000002f
        };

        public static RasterizerState RS_CullNone_Solid_DepthBias = new RasterizerState()
        {
            CullMode = CullMode.None,
            FillMode = FillMode.Solid,
            DepthBias = -0.000002f
        };

        public static RasterizerState RS_CullCCF_Wired_DepthBias = new RasterizerState()
        {
            CullMode = CullMode.CullCounterClockwiseFace,
            FillMode = FillMode.WireFrame,
            DepthBias = -0.000002f
        };

        public static RasterizerState RS_CullCCF_Solid_DepthBias = new RasterizerState()
        {
            CullMode = CullMode.CullCounterClockwiseFace,
            FillMode = FillMode.Solid,
            DepthBias = -0.000002f
        };

        public static RasterizerState RS_CullCF_Wired_DepthBias = new RasterizerState()
        {
            CullMode = CullMode.CullClockwiseFace,
            FillMode = FillMode.WireFrame,
            DepthBias = -0.000002f
        };

        public static RasterizerState RS_CullCF_Solid_DepthBias = new RasterizerState()
        {
            CullMode = CullMode.CullClockwiseFace,
            FillMode = FillMode.Solid,
            DepthBias = -0.000002f
        };

        /// <summary>
        /// Order must match RasterizerType: each block of three is None, clockwise,
        /// counter-clockwise, and the blocks go solid, wired, solid with bias, wired with bias.
        /// Example: CullCCF_Wired is 5, and RS_Array[5] is RS_CullCCF_Wired.
        /// </summary>
        public static RasterizerState[] RS_Array = new RasterizerState[]
        {
            RS_CullNone_Solid, 
            RS_CullCF_Solid, 
            RS_CullCCF_Solid, 
            
            RS_CullNone_Wired,
            RS_CullCF_Wired,
            RS_CullCCF_Wired,

            RS_CullNone_Solid_DepthBias, 
            RS_CullCF_Solid_DepthBias, 
            RS_CullCCF_Solid_DepthBias,
            
            RS_CullNone_Wired_DepthBias, 
            RS_CullCF_Wired_DepthBias, 
            RS_CullCCF_Wired_DepthBias
        };

        /// <summary>
        /// Used as an index into RS_Array; Count equals 12, the array length, and is not itself a
        /// valid index.
        /// </summary>
        public enum RasterizerType
        {
            CullNone_Solid,
            CullCF_Solid, 
            CullCCF_Solid,

            CullNone_Wired,
            CullCF_Wired, 
            CullCCF_Wired,

            CullNone_Solid_DepthBias, 
            CullCF_Solid_DepthBias, 
            CullCCF_Solid_DepthBias,

            CullNone_Wired_DepthBias, 
            CullCF_Wired_DepthBias, 
            CullCCF_Wired_DepthBias,

            Count
        }
    }
}
