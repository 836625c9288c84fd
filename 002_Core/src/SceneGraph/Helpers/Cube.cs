using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace Core.SceneGraph.Helpers
{
    /// <summary>
    /// Builds a unit cube centred on the origin out of six subdivided StripPlane faces, with
    /// vertices and indices produced by separate calls that must agree on face order.
    /// </summary>
    class Cube
    {
        int m_xdiv = 1;
        int m_zdiv = 1;
        
        /// <summary>
        /// The second argument becomes the subdivision count along Z of each face plane, despite
        /// its name.
        /// </summary>
        internal Cube(int xdiv, int ydiv)
        {
            m_xdiv = xdiv;
            m_zdiv = ydiv;
        }

        /// <summary>
        /// Each face is a 1x1 plane rotated into place, pushed out half a unit along its normal,
        /// then transformed by t44, so t44 positions the whole cube.
        /// </summary>
        internal VertexTypePositionUnlightVertex[] CreateCubeVertex_PNT(Matrix t44)
        {
            Matrix xform = Matrix.CreateRotationX(MathHelper.PiOver2);
            xform.Translation = new Vector3(0, 0, 0.5f);
            // The face placement is applied first and t44 second, so scaling in t44 also scales
            // the half-unit offset and the cube stays closed.
            xform = Matrix.Multiply(xform, t44);
            StripPlane i = new StripPlane(m_xdiv, m_zdiv);
            var t2a = i.CreatePlaneVertex_PNT(1.0f, 1.0f, xform);


            xform = Matrix.CreateRotationZ(-MathHelper.PiOver2);
            xform.Translation = new Vector3(0.5f, 0, 0);
            xform = Matrix.Multiply(xform, t44);
            StripPlane j = new StripPlane(m_xdiv, m_zdiv);
            var t1a = j.CreatePlaneVertex_PNT(1.0f, 1.0f, xform);

            xform = Matrix.CreateRotationZ(MathHelper.PiOver2);
            xform.Translation = new Vector3(-0.5f, 0, 0);
            xform = Matrix.Multiply(xform, t44);
            StripPlane h = new StripPlane(m_xdiv, m_zdiv);
            var t3a = h.CreatePlaneVertex_PNT(1.0f, 1.0f, xform);

            xform = Matrix.CreateRotationX(-MathHelper.PiOver2);
            xform.Translation = new Vector3(0, 0, -0.5f);
            xform = Matrix.Multiply(xform, t44);
            StripPlane g = new StripPlane(m_xdiv, m_zdiv);
            var t4a = g.CreatePlaneVertex_PNT(1.0f, 1.0f, xform);

            xform = Matrix.CreateTranslation(0, 0.5f, 0);
            xform = Matrix.Multiply(xform, t44);
            StripPlane k = new StripPlane(m_xdiv, m_zdiv);
            var t5a = k.CreatePlaneVertex_PNT(1.0f, 1.0f, xform);

            // A half turn about X flips the plane so the bottom face points down instead of up.
            xform = Matrix.CreateRotationX(-MathHelper.Pi);
            xform.Translation = new Vector3(0, -0.5f, 0);
            xform = Matrix.Multiply(xform, t44);
            StripPlane l = new StripPlane(m_xdiv, m_zdiv);
            var t6a = l.CreatePlaneVertex_PNT(1.0f, 1.0f, xform);

            // All six planes share the same divisions, so every face has the same vertex count as
            // the first one.
            int srcLen = t2a.Length;
            // Faces are packed in the order t2a, t4a, t3a, t1a, t5a, t6a, not in the order they
            // were built.
            var t7a = new VertexTypePositionUnlightVertex[srcLen * 6];
            t2a.CopyTo(t7a, 0);
            t4a.CopyTo(t7a, srcLen);
            t3a.CopyTo(t7a, srcLen * 2);
            t1a.CopyTo(t7a, srcLen * 3);
            t5a.CopyTo(t7a, srcLen * 4);
            t6a.CopyTo(t7a, srcLen * 5);
            return t7a;
        }

        /// <summary>
        /// Every face gets the same index pattern, shifted by one face's vertex count for each face
        /// before it in the vertex array.
        /// </summary>
        public ushort[] CreateCubeIndices_PNT()
        {
            StripPlane a = new StripPlane(m_xdiv, m_zdiv);
            var t2a = a.CreateIndices_PNT();
            // Vertices per face, for example 2x3 divisions give 3*4 = 12, so the second face's
            // indices start at 12. The ushort casts wrap silently once six faces exceed 65535
            // vertices.
            ushort offset = (ushort)((m_xdiv + 1) * (m_zdiv + 1));
            ushort numIndices = (ushort)t2a.Length;

            StripPlane b = new StripPlane(m_xdiv, m_zdiv);
            var t1a = b.CreateIndices_PNT();
            Helpers.VertexOperations.FixOffsetIndices(t1a, offset);

            StripPlane c = new StripPlane(m_xdiv, m_zdiv);
            var t3a = c.CreateIndices_PNT();
            Helpers.VertexOperations.FixOffsetIndices(t3a, (ushort)(offset * 2));

            StripPlane d = new StripPlane(m_xdiv, m_zdiv);
            var t4a = d.CreateIndices_PNT();
            Helpers.VertexOperations.FixOffsetIndices(t4a, (ushort)(offset * 3));

            StripPlane e = new StripPlane(m_xdiv, m_zdiv);
            var t5a = e.CreateIndices_PNT();
            Helpers.VertexOperations.FixOffsetIndices(t5a, (ushort)(offset * 4));

            StripPlane f = new StripPlane(m_xdiv, m_zdiv);
            var t6a = f.CreateIndices_PNT();
            Helpers.VertexOperations.FixOffsetIndices(t6a, (ushort)(offset * 5));

            var t7a = new ushort[numIndices * 6];
            t2a.CopyTo(t7a, 0);
            t1a.CopyTo(t7a, numIndices);
            t3a.CopyTo(t7a, numIndices * 2);
            t4a.CopyTo(t7a, numIndices * 3);
            t5a.CopyTo(t7a, numIndices * 4);
            t6a.CopyTo(t7a, numIndices * 5);
            return t7a;
        }
    }
}
