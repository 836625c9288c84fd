/*
 * Static helpers for merging vertex data. Mult transforms each vertex in place: positions take the
 * matrix's translation, while normals do not and are not renormalized. FixOffsetIndices adds one
 * base offset to every index so the indices can address vertices appended after earlier ones; in
 * an unchecked context, sums past 65535 wrap around.
 */
using System;

namespace Core.SceneGraph.Helpers
{
    class VertexOperations
    {
        public static void Mult(VertexTypePositionUnlightVertex[] points, Microsoft.Xna.Framework.Matrix m44)
        {
            Microsoft.Xna.Framework.Vector3 vPos = Microsoft.Xna.Framework.Vector3.Zero;
            for (int x = 0; x < points.Length; x ++)
            {
                vPos = points [x].Pos;
                vPos = Microsoft.Xna.Framework.Vector3.Transform(vPos, m44);
                points [x].Pos.X = vPos.X;
                points [x].Pos.Y = vPos.Y;
                points [x].Pos.Z = vPos.Z;

                vPos = new Microsoft.Xna.Framework.Vector3(points [x].Normal.X, points [x].Normal.Y, points [x].Normal.Z);
                vPos = Microsoft.Xna.Framework.Vector3.TransformNormal(vPos, m44);
                points [x].Normal.X = vPos.X;
                points [x].Normal.Y = vPos.Y;
                points [x].Normal.Z = vPos.Z;
            }
        }

        public static void FixOffsetIndices(UInt16 [] indices, UInt16 addOffset)
        {
            for (int i = 0; i < indices.Length; i ++)
                indices [i] += addOffset;
        }
    }
}
