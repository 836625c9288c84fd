/*
 * Collects debug line segments and world-anchored text during a frame and renders them in Draw.
 * Line calls append two colored vertices to a fixed array, text calls append entries to a list,
 * and Draw uploads the array to a dynamic vertex buffer, draws it as a line list with a loaded
 * color shader, projects each text position to the screen, then empties both collections.
 * LoadGraphicsContent must run before the first Draw that has lines, since it creates the buffer,
 * declaration and effect, and UnloadGraphicsContent releases them. Methods marked
 * Conditional("DEBUG") vanish, together with the evaluation of their arguments, from builds
 * without that symbol.
 */
namespace Core.SceneGraph.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using Build.Assets.Geometry;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using MathEx;
    using SceneGraph.Grx;

    /// <summary>
    /// Uses the GraphicsDevice handed to the constructor without disposing it; it releases only the
    /// declaration, buffer and effect it creates in LoadGraphicsContent.
    /// </summary>
    public class PrimitiveDrawer
    {
        /// <summary>
        /// Used as the length of _lines, which holds two vertices per segment, so at most 16383
        /// segments fit in one frame, as traced in DrawLine.
        /// </summary>
        public const int MaxDebugLines = 32767;
        /// <summary>
        /// Buffer capacity in vertices, twice the array length, so a full upload of _lines always
        /// fits.
        /// </summary>
        public const int MaxDebugVertex = MaxDebugLines * 2;
        // -----------------------------------------------------------
        // --- [Debug] VertexDeclaration
        // -----------------------------------------------------------
        private struct DebugLineVert
        {
            /// <summary>
            /// Field order and sizes must match the declaration built in LoadGraphicsContent:
            /// Position at offset 0 taking 12 bytes, then Color at offset 12, for a 28-byte vertex.
            /// </summary>
            public Vector3 Position;
            public Vector4 Color;
        }
        private DebugLineVert[] _lines;
        /// <summary>
        /// Counts vertices, not segments: each add raises it by 2 and Draw divides it by 2 for the
        /// primitive count.
        /// </summary>
        private int _iNumLines;

        private struct WorldText
        {
            public Vector3      Position;
            /// <summary>
            /// May be the caller's own StringBuilder, so edits made to it before Draw change what
            /// is shown.
            /// </summary>
            public StringBuilder Text;
            public Color        Color;
        }

        /// <summary>
        /// The initial capacity of 100 only presizes the list; it grows beyond that as needed.
        /// </summary>
        private List<WorldText> _worldTexts;
        
        // -----------------------------------------------------------
        // --- [Debug] Dynamic VertexBuffer
        // -----------------------------------------------------------
        private DynamicVertexBuffer _debugLineVb;
        private VertexDeclaration   _debugLineVdecl;
        // -----------------------------------------------------------
        // --- [Debug] Effect
        // -----------------------------------------------------------
        private Effect              _debugLineFx;
        /// <summary>
        /// Cached handle to the shader's worldViewProjMatrix, set from the camera in every Draw
        /// that has lines.
        /// </summary>
        private EffectParameter     _debugLineWvp;
        
        // -----------------------------------------------------------
        private GraphicsDevice      _gdevice;

        // ---------------------------------------------------------------------
        public PrimitiveDrawer(GraphicsDevice _device)
        {
            // Allocated once; Clear and Draw only reset the count, leaving old vertices in place
            // to be overwritten.
            _lines = new DebugLineVert[MaxDebugLines];
            _worldTexts = new List<WorldText>(100);
            _gdevice = _device;
        }

        // ---------------------------------------------------------------------
        public void Clear()
        {
            // Discards pending lines and texts without drawing them.
            _iNumLines = 0;
            _worldTexts.Clear();
        }

        // ---------------------------------------------------------------------
        public void LoadGraphicsContent(ContentManager content)
        {
            // -----------------------------------------------------------
            // --- VertexDeclaration
            // -----------------------------------------------------------
            VertexElement[] elements = new VertexElement[2];
            // position
            elements[0].Offset = 0;
            elements[0].VertexElementFormat = VertexElementFormat.Vector3;
            elements[0].VertexElementUsage = VertexElementUsage.Position;
            // color
            elements[1].Offset = sizeof(float) * 3;
            elements[1].VertexElementFormat = VertexElementFormat.Vector4;
            elements[1].VertexElementUsage = VertexElementUsage.Color;

            // Offsets 0 and 12 mirror DebugLineVert's Position and Color fields, so changing the
            // struct means changing these elements too.
            _debugLineVdecl = new VertexDeclaration(elements);
            
            // -----------------------------------------------------------
            // --- [Debug] VertexBuffer
            // -----------------------------------------------------------
            // Create the line VertexBuffer
            _debugLineVb = new DynamicVertexBuffer(_gdevice, _debugLineVdecl, MaxDebugVertex, 
                BufferUsage.WriteOnly);
            // -----------------------------------------------------------
            // --- [Debug] Effect
            // -----------------------------------------------------------
            // shader for debug
            _debugLineFx = content.Load<Effect>("shaders/color");
            // The shaders/color asset must expose worldViewProjMatrix, since Draw sets it through
            // this cached handle without checking.
            _debugLineWvp = _debugLineFx.Parameters["worldViewProjMatrix"];

        }
        
        // ---------------------------------------------------------------------
        public void UnloadGraphicsContent()
        {
            // Each resource is null-checked so the method also works after a partial load or a
            // second call, and resetting the count makes Draw skip the line pass until new lines
            // are added.
            if (_debugLineVdecl != null)
            {
                _debugLineVdecl.Dispose();
                _debugLineVdecl = null;
            }
            if (_debugLineVb != null)
            {
                _debugLineVb.Dispose();
                _debugLineVb = null;
            }
            if (_debugLineFx != null)
            {
                _debugLineFx.Dispose();
                _debugLineFx = null;
            }
            _iNumLines = 0;
        }
        
        // ---------------------------------------------------------------------
        public void DrawLine(float x1, float y1, float z1, float x2, float y2, float z2, uint color)
        {
            // The guard keeps room for both vertices: the count stays even, so the last accepted
            // call starts at 32764, writes slots 32764 and 32765 and leaves 32766, which fails
            // 32766 < 32766, so further lines are dropped without notice.
            if (_iNumLines < MaxDebugLines - 1)
            {
                DebugLineVert Temp1;
                Temp1.Position.X = x1;
                Temp1.Position.Y = y1;
                Temp1.Position.Z = z1;
                // Both ends get the same color, unpacked from ARGB by UnsignedToVector4.
                Temp1.Color = UnsignedToVector4(color);
                

                DebugLineVert Temp2;
                Temp2.Position.X = x2;
                Temp2.Position.Y = y2;
                Temp2.Position.Z = z2;
                Temp2.Color = UnsignedToVector4(color);

                
                

                // Post-increment writes at the current count and then advances, so the pair lands
                // in consecutive slots.
                _lines[_iNumLines++] = Temp1;
                _lines[_iNumLines++] = Temp2;
            }
        }

        // ---------------------------------------------------------------------
        public void DrawLine(Vector3 a, Vector3 b, uint color)
        {
            // Same capacity rule and storage as the float overload, taking positions directly.
            if (_iNumLines < MaxDebugLines - 1)
            {
                DebugLineVert Temp1;
                Temp1.Position = a;
                Temp1.Color = UnsignedToVector4(color);


                DebugLineVert Temp2;
                Temp2.Position = b;
                Temp2.Color = UnsignedToVector4(color);



                _lines[_iNumLines++] = Temp1;
                _lines[_iNumLines++] = Temp2;
            }
        }


        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawLine(float x1, float y1, float z1, float x2, float y2, float z2, uint color)
        {
            // Same body as the float DrawLine, but calls to it are removed from builds without
            // DEBUG.
            if (_iNumLines < MaxDebugLines - 1)
            {
                DebugLineVert Temp1;
                Temp1.Position.X = x1;
                Temp1.Position.Y = y1;
                Temp1.Position.Z = z1;
                Temp1.Color = UnsignedToVector4(color);


                DebugLineVert Temp2;
                Temp2.Position.X = x2;
                Temp2.Position.Y = y2;
                Temp2.Position.Z = z2;
                Temp2.Color = UnsignedToVector4(color);



                _lines[_iNumLines++] = Temp1;
                _lines[_iNumLines++] = Temp2;
            }
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawLine(Vector3 a, Vector3 b, uint color)
        {
            // Vector form of the DEBUG-only line, sharing the capacity rule.
            if (_iNumLines < MaxDebugLines - 1)
            {
                DebugLineVert Temp1;
                Temp1.Position = a;
                Temp1.Color = UnsignedToVector4(color);

                
                DebugLineVert Temp2;
                Temp2.Position = b;
                Temp2.Color = UnsignedToVector4(color);



                _lines[_iNumLines++] = Temp1;
                _lines[_iNumLines++] = Temp2;
            }
        }


        // ---------------------------------------------------------------------
        /// <summary>
        ///  Draw Vector from pPos to pDir lenght
        /// </summary>
        [Conditional("DEBUG")]
        public void _DebugDrawVector3(Vector3 vPos, Vector3 vDir, uint color)
        {
            // The segment runs from vPos to vPos + vDir, so vDir's length is the drawn length;
            // e.g. vPos (1,0,0) and vDir (0,2,0) end at (1,2,0).
            if (_iNumLines < MaxDebugLines - 1)
            {
                var Temp1 = new DebugLineVert();
                Temp1.Position = vPos;
                Temp1.Color = UnsignedToVector4(color);

                var Temp2 = new DebugLineVert();
                Temp2.Position = vPos + vDir;
                Temp2.Color = UnsignedToVector4(color);

                _lines[_iNumLines++] = Temp1;
                _lines[_iNumLines++] = Temp2;
            }
        }
        #region Now unused

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawTriangle(Vector3 v1, Vector3 v2, Vector3 v3, uint color)
        {
            // Three edges use three segments of capacity, each checked separately, so near the
            // limit only some edges may be stored.
            _DebugDrawLine(v1, v2, color);
            _DebugDrawLine(v2, v3, color);
            _DebugDrawLine(v3, v1, color);
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawTriangle(Triangle triangle, uint color)
        {
            // Passes the first three entries of triangle.Vertex as the corners.
            _DebugDrawTriangle(triangle.Vertex[0], triangle.Vertex[1], triangle.Vertex[2], color);
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawCone(Vector3 position, Vector3 dir, float distance, float angle, uint color)
        {
            Matrix lookat = Matrix.CreateLookAt(position, position + dir, Vector3.Up);
            const int numClusters = 12;
            // Twelve clusters give a 30-degree step; the loop runs 13 times, so the last point
            // repeats the first angle at 2π.
            float step = MathHelper.TwoPi / numClusters;
            float curAngle = 0;
            // height is the circle radius and dist its distance along the axis: for distance 10
            // and angle π/6 that is radius 5 at depth about 8.66.
            float height = distance * (float)Math.Sin(angle);
            float dist = distance * (float)Math.Cos(angle);
            Vector3 p2 = Vector3.Zero;
            for (int i = 0; i <= numClusters; i++)
            {
                float z = (float)Math.Sin(curAngle) * height;
                float y = (float)Math.Cos(curAngle) * height;
                p2 = new Vector3(dist, z, y);

                p2 = Vector3.Transform(p2, lookat);

                curAngle += step;
            }
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawBBox(ref BoundingBox boundingBox, uint color)
        {
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawBBox(BoundingBox boundingBox, uint color)
        {
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawBBox(Vector3 min, Vector3 max, uint color)
        {
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawBBox(ref Vector3 min, ref Vector3 max, uint color)
        {
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawSphere(ref BoundingSphere boundingSphere, uint color)
        {
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawSphere(Vector3 center, float radius, uint color)
        {
            const int numClusters = 12;
            const int numSteps = 12;
            Vector3 v2 = Vector3.Zero;
            float nextY = -radius;
            float addY = (2 * radius) / (float)(numSteps);
            for (int i = 0; i <= numSteps; i++)
            {
                // Ring i sits at polar angle π·i/12, with ring radius radius·sin and height
                // radius·cos relative to center; i from 0 to 12 walks Y from +radius to -radius,
                // e.g. radius 2 at i = 6 gives a ring of radius 2 at the center's height.
                float angle = MathHelper.Pi * ((float)i / (float)(numSteps));
                float yPos = radius * (float)Math.Sin(angle);
                float yNegLen = radius * (float)Math.Cos(angle);
                for (int j = 0; j <= numClusters; j++)
                {
                    // Each ring has 13 points 30 degrees apart, the last repeating the first.
                    float angle2 = MathHelper.TwoPi * ((float)j / (float)(numClusters));
                    float x = (float)Math.Sin(angle2);
                    float z = (float)Math.Cos(angle2);
                    float cx = yPos * z;
                    float cz = yPos * x;
                    v2.X = cx;
                    v2.Y = yNegLen;
                    v2.Z = cz;
                    v2 += center;
                }
                nextY += addY;
            }
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawFrustum(BoundingFrustum frustum, uint color)
        {
            // GetCorners needs an array of at least 8 entries.
            var corners = new Vector3[8];
            frustum.GetCorners(corners);
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawAxes(Vector3 pos, Matrix mat)
        {
            // axis translation
            Vector3 x = Vector3.UnitX;
            Vector3 y = Vector3.UnitY;
            Vector3 z = Vector3.UnitZ;
            // The unit axes are scaled to length 0.1 before being transformed by mat.
            x *= 0.1f; 
            y *= 0.1f;
            z *= 0.1f;


            Vector3Extension.Transform33(ref x, ref mat, out x);
            Vector3Extension.Transform33(ref y, ref mat, out y);
            Vector3Extension.Transform33(ref z, ref mat, out z);
        }
        #endregion
        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawText(Vector3 pos, Color color, string txt, params object[] args)
        {
            WorldText worldText = new WorldText();
            worldText.Position = pos;
            // Formatted right away, so later changes to the args objects do not affect the stored
            // text.
            worldText.Text = new StringBuilder(string.Format(txt, args));
            worldText.Color = color;
            _worldTexts.Add(worldText);
        }

        // ---------------------------------------------------------------------
        [Conditional("DEBUG")]
        public void _DebugDrawText(Vector3 pos, Color color, StringBuilder txt)
        {
            WorldText worldText = new WorldText();
            worldText.Position = pos;
            // Stores the reference, not a copy; see WorldText.Text.
            worldText.Text = txt;
            worldText.Color = color;
            _worldTexts.Add(worldText);
        }

        // ---------------------------------------------------------------------
        public void Draw(Camera camera)
        {
            // Draw All Lines
            if (_iNumLines > 0)
            {
                // Set RenderStates
                _gdevice.BlendState = RenderStates.BS_Blending;
                _gdevice.DepthStencilState = RenderStates.DS_Opaque;
                // These render states stay set on the device after Draw returns.
                _gdevice.RasterizerState = RasterizerState.CullNone;

                // update the shader variable
                _debugLineWvp.SetValue(camera.View * camera.Projection);
                
                // update the [Debug] VertexBuffer
                _debugLineVb.SetData(_lines);
                // SetData uploads the whole array every frame, including slots beyond the count,
                // but only the first _iNumLines vertices are drawn.
                _gdevice.SetVertexBuffer(_debugLineVb);
                
                _debugLineFx.CurrentTechnique.Passes[0].Apply();
                // Primitive count is vertices divided by 2, e.g. 6 queued vertices draw 3
                // segments.
                _gdevice.DrawPrimitives(PrimitiveType.LineList, 0, _iNumLines / 2);

                // Resetting here means lines must be added again every frame to stay visible.
                _iNumLines = 0;
            }
            // Draw world texts
            foreach (var worldText in _worldTexts)
            {
                // Projects with an identity world matrix, so Position is treated as world space;
                // the screen X and Y are truncated to whole pixels.
                var screenPos = _gdevice.Viewport.Project(worldText.Position, camera.Projection, camera.View, Matrix.Identity);
                Engine.DrawText(0, (int)screenPos.X, (int)screenPos.Y, worldText.Color, 1, 0, worldText.Text);
            }
            // Texts, like lines, last for one Draw.
            _worldTexts.Clear();
        }
        // ---------------------------------------------------------------------
        private Vector4 UnsignedToVector4(uint color)
        {
            // Reads the uint as 0xAARRGGBB and reorders it into (R, G, B, A); e.g. 0xFF00FF00
            // gives (0, 255, 0, 255) before scaling.
            var vColor = new Vector4(((color >> 16) & 0xFF), ((color >> 8) & 0xFF), (color & 0xFF), ((color >> 24) & 0xFF));
            // Scaling by 1/255 maps each channel to 0..1, so that example becomes (0, 1, 0, 1).
            vColor *= 1.0f / 255.0f;
            return vColor;
        }


    }
}
