/*
 * Draws a textured glow as one camera-facing quad. Upload must run first. It loads the settings,
 * builds a four-vertex patch with a two-triangle index buffer, and loads a private copy of the
 * glow effect bound to the settings' texture. Draw orients the quad with the inverse view matrix,
 * scales it by Scale, the settings' size and a distance factor, and passes the scene's depth
 * target to the shader.
 */
using System;
using System.Collections.Generic;
using Build.Assets.Grx;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Core.SceneGraph.Grx.Glow
{
    class GlowPoint
    {
        private GraphicsDevice _gdevice;
        private string _settingsName;
        private GlowSettings _settings;
        private Effect _glowEffect;
        private GlowVertex[] _patch;
        private DynamicVertexBuffer _vertexBuffer;
        private IndexBuffer _indexBuffer;
        private Vector3 _position;
        private float _fScale;

        public GlowPoint(GraphicsDevice gdevice, string settingsName)
        {
            _settingsName = settingsName;
            _gdevice = gdevice;
        }

        public GlowSettings Settings
        {
            get { return _settings; }
        }

        public void Upload(ContentManager content)
        {
            // The settings must load before LoadGlowEffect, which reads the texture name from
            // them.
            _settings = content.Load<GlowSettings>(_settingsName);

            // A unit square in the XY plane from -1 to 1; the scaling in Draw sets its real size.
            _patch = new GlowVertex[4];
            _patch[0].Position = new Vector3(1f, -1f, 0f);
            _patch[0].UV = new Vector2(0f, 0f);
            _patch[1].Position = new Vector3(-1f, -1f, 0f);
            _patch[1].UV = new Vector2(0f, 1f);
            _patch[2].Position = new Vector3(-1f, 1f, 0f);
            _patch[2].UV = new Vector2(1f, 1f);
            _patch[3].Position = new Vector3(1f, 1f, 0f);
            _patch[3].UV = new Vector2(1f, 0f);

            LoadGlowEffect(content);

            _vertexBuffer = new DynamicVertexBuffer(_gdevice, GlowVertex.VertexDeclaration, 4, BufferUsage.WriteOnly);

            ushort[] indices = new ushort[6];
            int quad = 0;
            // The two triangles 0-1-2 and 2-3-0 cover the quad; quad stays 0, so the offsets add
            // nothing.
            indices[quad * 6] = (ushort)(quad * 4);
            indices[quad * 6 + 1] = (ushort)(quad * 4 + 1);
            indices[quad * 6 + 2] = (ushort)(quad * 4 + 2);
            indices[quad * 6 + 3] = (ushort)(quad * 4 + 2);
            indices[quad * 6 + 4] = (ushort)(quad * 4 + 3);
            indices[quad * 6 + 5] = (ushort)(quad * 4);

            _indexBuffer = new IndexBuffer(_gdevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            _indexBuffer.SetData<ushort>(indices);

            CommitToVertexBuffer();
        }

        public bool IsDisposed
        {
            get { return _vertexBuffer.IsDisposed; }
        }

        internal Vector3 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        internal float Scale
        {
            get { return _fScale; }
            set { _fScale = value; }
        }

        public void Dispose()
        {
            _patch = null;
            _indexBuffer.Dispose();
            _indexBuffer = null;
            _vertexBuffer.Dispose();
            _vertexBuffer = null;
            _glowEffect.Dispose();
            _glowEffect = null;
        }

        protected void LoadContent()
        {
        }

        private void LoadGlowEffect(ContentManager content)
        {
            Effect effect = content.Load<Effect>("shaders\\glows\\gloweffect");
            // Cloning gives this glow its own parameter values, so setting its texture and
            // matrices leaves the loaded effect unchanged.
            _glowEffect = effect.Clone();

            EffectParameterCollection parameters = _glowEffect.Parameters;
            Texture2D texture = content.Load<Texture2D>(_settings.TextureName);
            parameters["t_diff"].SetValue(texture);
        }

        internal void Update(int dtmsec)
        {
        }

        internal void Draw(RenderDataContext context, int idxSection)
        {
            if (_vertexBuffer != null)
            {
                if (_vertexBuffer.IsContentLost)
                {
                    // Refills the dynamic buffer whenever the device has discarded its contents.
                    _vertexBuffer.SetData<GlowVertex>(_patch);
                }

                // The inverse view's rotation turns the quad to face the camera, and its
                // translation is the camera position used for the distance.
                Matrix world = context.ViewInvMatrix;

                // Escala segun la distancia a la camara
                float distanceScale;
                float distance = Vector3.Distance(_position, world.Translation);
                // The factor is continuous at every boundary. Under 20 it fades to zero, from 20
                // to 200 it rises from 0.1 to 1, it reaches 1.65 at 850, and it fades to 0 at
                // 1000. For example, 100 gives 0.5, 500 gives 1.3, and 925 gives 1.725 × 0.5 =
                // 0.8625.
                if (distance > 200f)
                {
                    if (distance > 850f)
                    {
                        if (distance < 1000f)
                        {
                            distanceScale = (1f + (distance - 200f) * 0.001f) * ((1000f - distance) / 150f);
                        }
                        else
                        {
                            distanceScale = 0f;
                        }
                    }
                    else
                    {
                        distanceScale = 1f + (distance - 200f) * 0.001f;
                    }
                }
                else if (distance < 20f)
                {
                    distanceScale = (1f - (200f - distance) * 0.005f) * distance / 20f;
                }
                else
                {
                    distanceScale = 1f - (200f - distance) * 0.005f;
                }

                world *= Matrix.CreateScale(_fScale * distanceScale * _settings.Size);
                // The translation is set after scaling because the multiply also scaled the
                // inherited camera translation.
                world.Translation = _position;

                _glowEffect.Parameters["t_depth"].SetValue(context._renderTarget0);
                _glowEffect.Parameters["World"].SetValue(world);
                _glowEffect.Parameters["View"].SetValue(context.ViewMatrix);
                _glowEffect.Parameters["Projection"].SetValue(context.ProjectionMatrix);

                _gdevice.SetVertexBuffer(_vertexBuffer);
                _gdevice.Indices = _indexBuffer;

                foreach (EffectPass pass in _glowEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    _gdevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4, 0, 2);
                }
            }
        }

        private void CommitToVertexBuffer()
        {
            int vertexStride = GlowVertex.SizeInBytes;
            _vertexBuffer.SetData<GlowVertex>(0, _patch, 0, _patch.Length, vertexStride, SetDataOptions.NoOverwrite);
        }

        public void SetCamera(ref Matrix view, ref Matrix projection)
        {
        }

        internal void PutSectionIndex(int myIdx, List<int> _opaqueOrders, List<int> _opaqueMaterialInfo, List<int> _transOrders, List<int> _transMaterialInfo)
        {
            // Always listed as transparent with material info 3.
            _transOrders.Add(myIdx);
            _transMaterialInfo.Add(3);
        }
    }
}
