/*
 * Builds a flat square grid of water vertices, uploads it to GPU vertex and index buffers, and
 * draws it with a water shader. The shader is fed reflection and refraction render targets, scene
 * light colours, per-call wave parameters and fog values. The constructor fixes the grid at 16 by
 * 16 with a large uniform scale. Upload must run before Draw, because Draw uses the effect and
 * buffers that Upload creates. Update accumulates elapsed milliseconds, which Draw passes to the
 * shader as its time value. EffectLightingParam only groups effect parameter handles and has no
 * behaviour of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Build.Assets;
using Build.Assets.Grx;
using Core.Collections;

namespace Core.SceneGraph.Grx.Data
{
    class Water
    {
        // Vertex Structure
        public struct VertexMultitextured
        {
            /// <summary>
            /// Layout is position (12 bytes), normal (12 bytes) and texture coordinate (8 bytes),
            /// giving the 32-byte stride and the offsets 0, 12 and 24 below.
            /// </summary>
            public Vector3 Position;
            public Vector3 Normal;
            public Vector2 TextureCoordinate;

            public static int SizeInBytes = 32;
            public static VertexElement[] VertexElements =
                new VertexElement[]
                {
                    new VertexElement(0, VertexElementFormat.Vector3,VertexElementUsage.Position, 0),
                    new VertexElement(12, VertexElementFormat.Vector3,VertexElementUsage.Normal, 0),
                    new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                };
        }

        private VertexBuffer vb;
        private IndexBuffer ib;

        private VertexMultitextured[] myVertices;

        /// <summary>
        /// These are grid vertex counts per side, not world sizes; the constructor overwrites both
        /// with TileMetric.
        /// </summary>
        private int myHeight = 128;
        private int myWidth = 128;
        private Vector3 myScale;

        private static readonly float TileMetric = 16;

        private Effect effect;
        private Vector3 basePosition;

        private string EnvAsset;

        private GraphicsDevice _gdevice;
        private string _assetpath;
        private float _totalTime;

        private BoundingBox _bbox;
        private BoundingSphere _bsphere;

        private VertexDeclaration _vdecl;

        public Water(string key, string environment, GraphicsDevice device)
        {
            _assetpath = key;
            _bsphere = new BoundingSphere();
            _bbox = new BoundingBox();
            _gdevice = device;
            _totalTime = 0;

            myWidth = (int)TileMetric;
            myHeight = (int)TileMetric;
            // The grid spans about 16 units, so scaling by 100000 stretches it to roughly 1.6
            // million units per side.
            myScale = Vector3.One * 100000;
            EnvAsset = environment;
        }
        public bool IsDisposed
        {
            // This reports true before Upload has run, as well as after Dispose.
            get { return vb == null || vb.IsDisposed; }
        }
        public void Dispose()
        {
            // Upload creates vb, ib and _vdecl together, so a non-null vb means the other two
            // exist as well.
            if (vb != null)
            {
                vb.Dispose();
                ib.Dispose();
                _vdecl.Dispose();
            }
        }
        public int NumVertices
        {
            get { return 0; }
        }
        public int NumFaces
        {
            get { return 0; }
        }
        public BoundingSphere BSphere
        {
            get { return _bsphere; }
        }
        public BoundingBox BBox
        {
            get { return _bbox; }
        }

        public void Upload(ContentManager content)
        {
            // With an empty key nothing is loaded or built, and effect and the buffers stay null.
            if (_assetpath.Length > 0)
            {
                effect = content.Load<Effect>("Shaders/Water/Water");
                Texture2D normalMap = content.Load<Texture2D>("art/water/waves2");

                effect.Parameters["tNormalMap"].SetValue(normalMap);

                // actual vertices.
                myVertices = new VertexMultitextured[myWidth * myHeight];

                Vector3[] positions = new Vector3[myWidth * myHeight];

                int vertexIdx = 0;

                // Vertices are centred on the origin: for 16 by 16 the centre is (8,0,8), so x and
                // z run from -8 to 7.
                Vector3 center = new Vector3(myWidth * 0.5f, 0, myHeight * 0.5f);

                for (int i = 0; i < myWidth; ++i)
                {
                    for (int j = 0; j < myHeight; ++j)
                    {
                       Vector3 vp = new Vector3(i, 0, j);
                       vp -= center;

                       myVertices[vertexIdx].Position = vp;
                       myVertices[vertexIdx].Normal = new Vector3(0, 1, 0);
                       // Coordinates advance by 1/16 per vertex, so for a 16 by 16 grid they run
                       // from 0 to 0.9375.
                       myVertices[vertexIdx].TextureCoordinate.X = i / TileMetric;
                       myVertices[vertexIdx].TextureCoordinate.Y = j / TileMetric;

                       // The sphere is built from scaled copies because Draw applies myScale in
                       // the world matrix. For 16 by 16 this gives -800000 to 700000 on x and z.
                       positions[vertexIdx] = (vp) * myScale;

                       vertexIdx++;
                    }
                }
                _bsphere = BoundingSphere.CreateFromPoints(positions);

                _vdecl = new VertexDeclaration(VertexMultitextured.VertexElements);

                // vertex buffer.
                this.vb = new VertexBuffer(_gdevice, _vdecl, myWidth * myHeight, BufferUsage.WriteOnly);
                // Vertex number k is i*myHeight + j, so each run of myHeight vertices shares one i
                // value.
                this.vb.SetData<VertexMultitextured>(myVertices);

                // index buffer
                short[] indices = new short[(myWidth - 1) * (myHeight - 1) * 6];

                // Each grid cell yields two triangles over the shared diagonal from (x,y) to
                // (x+1,y+1). A 16 by 16 grid gives 15*15*6 = 1350 indices. The indices address
                // vertex x + y*myWidth, which matches the vertex layout when width equals height,
                // as the constructor sets them. The sixteen-bit indices limit the grid to 32768
                // vertices.
                for (short x = 0; x < myWidth-1; ++x)
                {
                    for (short y = 0; y < myHeight-1; ++y)
                    {
                        indices[(x + y * (myWidth - 1)) * 6 + 0] = (short)((x + 1) + (y + 1) * myWidth);
                        indices[(x + y * (myWidth - 1)) * 6 + 1] = (short)((x + 1) + y * myWidth);
                        indices[(x + y * (myWidth - 1)) * 6 + 2] = (short)(x + y * myWidth);
                        indices[(x + y * (myWidth - 1)) * 6 + 3] = (short)((x + 1) + (y + 1) * myWidth);
                        indices[(x + y * (myWidth - 1)) * 6 + 4] = (short)(x + y * myWidth);
                        indices[(x + y * (myWidth - 1)) * 6 + 5] = (short)(x + (y + 1) * myWidth);
                    }
                }

                this.ib = new IndexBuffer(_gdevice, IndexElementSize.SixteenBits, (myWidth - 1) * (myHeight - 1) * 6, BufferUsage.WriteOnly);
                this.ib.SetData<short>(indices);
            }
        }

        public Vector3 Position
        {
            get
            {
                return basePosition;
            }
            set
            {
                basePosition = value;
            }
        }

        /// <summary>
        /// Draw recomputes its vertex and triangle counts from these values, while the buffers are
        /// sized once in Upload. Changes therefore need to happen before Upload.
        /// </summary>
        public int Height
        {
            get { return myHeight; }
            set { myHeight = value; }
        }

        public int Width
        {
            get { return myWidth; }
            set { myWidth = value; }
        }

        public void Draw(RenderDataContext context, ref WaterParams p, ref Matrix mat44, InstanceParams[] meshParams, int section)
        {
            // Scale is applied first, so the unit grid is enlarged in its own space before mat44
            // places it.
            Matrix world = Matrix.CreateScale(myScale) * mat44;

            // The fog values are read from slots 9 and 10 of this array. The array needs at least
            // 11 entries, or indexing throws.
            Variant[] v = meshParams[section].Parameters;

            // When a target is null, the effect keeps whatever texture was set on an earlier call.
            if (context._renderTarget0 != null)
            {
                effect.Parameters["t_reflection"].SetValue(context._renderTarget0);
            }
            if (context._renderTarget1 != null)
            {
                effect.Parameters["t_refraction"].SetValue(context._renderTarget1);
            }

            effect.Parameters["matWorldViewProj"].SetValue(world * context.ViewProjectionMatrix);
            effect.Parameters["matWorld"].SetValue(world);
            effect.Parameters["matWorldView"].SetValue(world * context.ViewMatrix);
            effect.Parameters["matViewI"].SetValue(context.ViewInvMatrix);

            effect.Parameters["fBumpHeight"].SetValue(p.BumpHeight);
            effect.Parameters["vTextureScale"].SetValue(p.TextureScale);
            effect.Parameters["vBumpSpeed"].SetValue(p.BumpSpeed);
            effect.Parameters["fFresnelBias"].SetValue(p.FresnelBias);
            effect.Parameters["fFresnelPower"].SetValue(p.FresnelPower);
            effect.Parameters["fHDRMultiplier"].SetValue(p.HDRMultiplier);
            effect.Parameters["vDeepColor"].SetValue(p.DeepWaterColor);

            // Light colour 1 drives the shallow tint and light colour 0 drives the reflection
            // tint, so MainLights.Colors needs at least two entries.
            effect.Parameters["vShallowColor"].SetValue(context.MainLights.Colors[1]);
            effect.Parameters["vReflectionColor"].SetValue(context.MainLights.Colors[0]);

            effect.Parameters["fReflectionAmount"].SetValue(p.ReflectionAmount);
            effect.Parameters["fWaterAmount"].SetValue(p.WaterAmount);
            effect.Parameters["fWaveAmp"].SetValue(p.WaveAmplitude);
            effect.Parameters["fWaveFreq"].SetValue(p.WaveFrequency);

            // Converts accumulated milliseconds to shader time: 100000 ms becomes 1.0.
            effect.Parameters["fTime"].SetValue(_totalTime * 0.00001f);

            // Apply Fog Pass properties if exists
            if ((v[9] != null) && (v[9].ValueAsChanged))
                effect.Parameters["FogNear"].SetValue(v[9].GetValueSingle());
            if ((v[10] != null) && (v[10].ValueAsChanged))
                effect.Parameters["FogFar"].SetValue(v[10].GetValueSingle());


            this._gdevice.SetVertexBuffer(vb);
            this._gdevice.Indices = ib;


            // Every pass redraws the whole grid: for 16 by 16 that is 256 vertices and 15*15*2 =
            // 450 triangles.
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {
                effect.CurrentTechnique.Passes[i].Apply();

                _gdevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, myWidth * myHeight, 0, (myWidth - 1) * (myHeight - 1) * 2);
            }
        }

        /// <summary>
        /// dtmsec is added as milliseconds. The total is never reset, so shader time keeps growing
        /// for the object's lifetime.
        /// </summary>
        public void Update(int dtmsec)
        {
            _totalTime += dtmsec;
        }
    }

    class EffectLightingParam
    {
        public EffectParameter _epView;
        public EffectParameter _epProjection;
        public EffectParameter _epWorldInverseTranspose;
        public EffectParameter _epWorldViewProjection;
        public EffectParameter _epWorld;
        public EffectParameter _epViewInverse;
        public EffectParameter _epBones;
        public EffectParameter _epAmbientLightColor;
        public EffectParameter _epClipPlane;

        public EffectParameter _epMaterialAmbientColor;
        public EffectParameter _epMaterialDiffuseColor;
        public EffectParameter _ept_diff;
        public EffectParameter _ept_lightmap;
        public EffectParameter _ept_normal;
        public EffectParameter _ept_spec;
        public EffectParameter _epAlpha;
        public EffectParameter _epSelfIllum;
        public EffectParameter _epFogBase;
        public EffectParameter _epFogNear;
        public EffectParameter _epFogFar;

        public EffectParameter _epLightColor1;
        public EffectParameter _epLightDirection1;
        public EffectParameter _epLightColor2;
        public EffectParameter _epLightDirection2;
        public EffectParameter _epSM0Matrix;
        public EffectParameter _epsm0;
        public EffectParameter _epLightViewProjection;
    }
}
