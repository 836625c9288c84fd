/*
 * Builds a sphere of radius 0.5 around the origin as a vertex array plus a ushort triangle index
 * list, with each vertex position transformed by a caller-supplied matrix. Vertices come as the
 * two poles, then the upper-hemisphere rings with each vertex followed by its mirror below y = 0,
 * then one shared equator ring. SphereIdx numbers vertices within one hemisphere, and the index
 * builder maps number k to slot 2k on top and 2k + 1 below, so both generators must keep this
 * order.
 */
using System;
using Microsoft.Xna.Framework;

namespace Core.SceneGraph.Helpers
{
    class Sphere
    {
        /// <summary>
        /// Segments per quarter arc from pole to equator; the only constructor overwrites this
        /// default.
        /// </summary>
        int m_nsegs = 10;

        internal Sphere( int nsegs )
        {
            m_nsegs = nsegs;
        }


        /// <summary>
        /// Ring i holds 4i vertices and starts after the pole and rings 1..i-1, at 1 + 2i(i-1). j
        /// wraps once in either direction, and ring 0 is the pole for any j. Example: ring 2, j = 8
        /// wraps to 0, giving 5.
        /// </summary>
        internal static ushort SphereIdx(int i, int j)
        {
            if (i == 0) return 0;
            if (j < 0) j += 4 * i;
            if (j >= 4 * i) j -= 4 * i;
            return (ushort)(1 + 2 * i * (i - 1) + j);
        }

        /// <summary>
        /// The normal is the unit direction of the untransformed position; t44 is applied to Pos
        /// only afterwards, so normals stay in the untransformed frame.
        /// </summary>
        private static VertexTypePositionUnlightVertex MakeNormal(VertexTypePositionUnlightVertex v)
        {
            VertexTypePositionUnlightVertex result = new VertexTypePositionUnlightVertex();
            result = v;

            Vector3 nn = v.Pos;
            nn.Normalize();
            result.Normal.X = nn.X;
            result.Normal.Y = nn.Y;
            result.Normal.Z = nn.Z;
            return result;
        }

        /// <summary>
        /// Maps normal X and Y through asin into 0..1; the top pole normal (0, 1, 0) gives UV (0.5,
        /// 1).
        /// </summary>
        private static void MakeSphereTextureCoor(Vector3 normal, ref Vector2 UV)
        {
            UV.X = (float)Math.Asin(normal.X) / (float)(Math.PI) + 0.5f;
            UV.Y = (float)Math.Asin(normal.Y) / (float)(Math.PI) + 0.5f;
        }
       
        internal VertexTypePositionUnlightVertex[] CreateSphereVertex_PNT(Matrix t44)
        {
            VertexTypePositionUnlightVertex[] vertices = null;
            // With fewer than two segments, null is returned here and from
            // CreateSphereIndices_PNT.
            if (m_nsegs > 1)
            {
                // 2 poles, plus 4i vertices per ring i = 1..n-1 in both halves, plus 4n on the
                // equator, gives 4n² + 2, e.g. 18 for n = 2. Indices are ushort, so n must stay at
                // or below 127.
                int numVertices = 4 * m_nsegs * m_nsegs + 2;
                vertices = new VertexTypePositionUnlightVertex[numVertices];

                int pos = 0;
                vertices[pos].Pos.X = 0;
                vertices[pos].Pos.Y = 0.5f;
                vertices[pos].Pos.Z = 0;
                vertices[pos] = MakeNormal(vertices[pos]);
                vertices[pos].Pos = Vector3.Transform(vertices[pos].Pos, t44);
                MakeSphereTextureCoor(vertices[pos].Normal, ref vertices[pos].UV);
                pos++;

                vertices[pos].Pos.X = 0;
                vertices[pos].Pos.Y = -0.5f;
                vertices[pos].Pos.Z = 0;
                vertices[pos] = MakeNormal(vertices[pos]);
                vertices[pos].Pos = Vector3.Transform(vertices[pos].Pos, t44);
                MakeSphereTextureCoor(vertices[pos].Normal, ref vertices[pos].UV);
                pos++;

                for (int i = 1; i < m_nsegs; i++)
                {
                    // Ring i sits at polar angle (π/2)·i/n from +Y; for n = 2, i = 1, its height
                    // and radius are both about 0.354.
                    float angle = 0.5f * ((float)Math.PI) * i / m_nsegs;
                    float z = (float)Math.Sin(angle);
                    float y = (float)Math.Cos(angle);
                    z *= 0.5f;
                    y *= 0.5f;
                    for (int j = 0; j < 4 * i; j++)
                    {
                        angle = 0.5f * ((float)Math.PI) * j / i;
                        float s = (float)Math.Sin(angle);
                        float c = (float)Math.Cos(angle);
                        float x = z * c;
                        float yn = y;
                        float zn = z * s;
                        vertices[pos].Pos.X = x;
                        vertices[pos].Pos.Y = yn;
                        vertices[pos].Pos.Z = zn;
                        vertices[pos] = MakeNormal(vertices[pos]);
                        vertices[pos].Pos = Vector3.Transform(vertices[pos].Pos, t44);
                       
                        MakeSphereTextureCoor(vertices[pos].Normal, ref vertices[pos].UV);
                        pos++;

                        vertices[pos].Pos.X = x;
                        vertices[pos].Pos.Y = -yn;
                        vertices[pos].Pos.Z = zn;
                        vertices[pos] = MakeNormal(vertices[pos]);
                        vertices[pos].Pos = Vector3.Transform(vertices[pos].Pos, t44);

                        MakeSphereTextureCoor(vertices[pos].Normal, ref vertices[pos].UV);
                        pos++;
                    }
                }
                for (int i = 0; i < 4 * m_nsegs; i++)
                {

                    // The equator takes 4n steps around the full circle and is stored once, since
                    // both halves share y = 0.
                    float angle = 0.5f * ((float)Math.PI) * i / m_nsegs;
                    float z = (float)Math.Sin(angle);
			        float y = (float)Math.Cos(angle);
			        float x = 0.5f*y;
			        float zn = 0.5f*z;
                    vertices[pos].Pos.X = x;
                    vertices[pos].Pos.Y = 0;
                    vertices[pos].Pos.Z = zn;
                    vertices[pos] = MakeNormal(vertices[pos]);
                    vertices[pos].Pos = Vector3.Transform(vertices[pos].Pos, t44);
                    MakeSphereTextureCoor(vertices[pos].Normal, ref vertices[pos].UV);
                    pos++;
                }


            }
            return vertices;
        }
        internal ushort[] CreateSphereIndices_PNT()
        {
            ushort[] arrayIndex = null;
            if (m_nsegs > 1)
            {
               

                int numIndices = 3 * 2 * 4 * m_nsegs * (m_nsegs + 1);
                arrayIndex = new ushort[numIndices];
                int pos = 0;
                // baseIdx advances 2 per ring vertex pair, so after the ring loop it is the slot
                // of the first equator vertex, 2 + 4n(n-1), e.g. 10 for n = 2.
                int baseIdx = 2;
                for (int seg = 1; seg < m_nsegs; seg++)
                {
                    for (int j = 0; j < 4 * seg; j++)
                    {
                        baseIdx += 2;
                        int sby_idx = j % seg;
                        int quadrant = j / seg;
                        // k_own is the matching vertex on inner ring seg-1. For seg = 2, j = 3:
                        // quadrant 1, offset 1, k_own = 2, at angle π, beside j = 3 (3π/4) and j =
                        // 4 (π).
                        int k_own = (seg - 1) * quadrant + sby_idx;
                       
                        arrayIndex[pos++] = (ushort)(2 * SphereIdx(seg, j));
                        arrayIndex[pos++] = (ushort)(2 * SphereIdx(seg, j + 1));
                        arrayIndex[pos++] = (ushort)(2 * SphereIdx(seg - 1, k_own));
                        // The lower copy swaps the first two corners so the mirrored triangle
                        // keeps the same winding sense.
                        arrayIndex[pos++] = (ushort)(1 + 2 * SphereIdx(seg, j + 1));
                        arrayIndex[pos++] = (ushort)(1 + 2 * SphereIdx(seg, j));
                        arrayIndex[pos++] = (ushort)(1 + 2 * SphereIdx(seg - 1, k_own));
                        // Past offset 0, a second triangle to inner vertex k_own - 1 fills the
                        // gap; at offset 0 the vertices align and one triangle suffices.
                        if (sby_idx > 0)
                        {
                            arrayIndex[pos++] = (ushort)(2 * SphereIdx(seg, j));
                            arrayIndex[pos++] = (ushort)(2 * SphereIdx(seg - 1, k_own));
                            arrayIndex[pos++] = (ushort)(2 * SphereIdx(seg - 1, k_own - 1));
                            arrayIndex[pos++] = (ushort)(1 + 2 * SphereIdx(seg - 1, k_own));
                            arrayIndex[pos++] = (ushort)(1 + 2 * SphereIdx(seg, j));
                            arrayIndex[pos++] = (ushort)(1 + 2 * SphereIdx(seg - 1, k_own - 1));
                        }
                    }
                }

               
                // Equator vertices have no mirrored copies, so they are addressed from baseIdx and
                // j + 1 wraps by hand.
                for (int j = 0; j < 4 * m_nsegs; j++)
                {
                    int sby_idx = j % m_nsegs;
                    int quadrant = j / m_nsegs;
                    int k_own = (m_nsegs - 1) * quadrant + sby_idx;
                    int jp1 = j + 1;
                    if (jp1 == 4 * m_nsegs) jp1 = 0;
                    arrayIndex[pos++] = (ushort)(baseIdx + j);
                    arrayIndex[pos++] = (ushort)(baseIdx + jp1);
                    arrayIndex[pos++] = (ushort)(2 * SphereIdx(m_nsegs - 1, k_own));

                    arrayIndex[pos++] = (ushort)(baseIdx + jp1);
                    arrayIndex[pos++] = (ushort)(baseIdx + j);
                    arrayIndex[pos++] = (ushort)(1 + 2 * SphereIdx(m_nsegs - 1, k_own));
                    if (sby_idx > 0)
                    {
                        arrayIndex[pos++] = (ushort)(baseIdx + j);
                        arrayIndex[pos++] = (ushort)(2 * SphereIdx(m_nsegs - 1, k_own));
                        arrayIndex[pos++] = (ushort)(2 * SphereIdx(m_nsegs - 1, k_own - 1));
                        arrayIndex[pos++] = (ushort)(1 + 2 * SphereIdx(m_nsegs - 1, k_own));
                        arrayIndex[pos++] = (ushort)(baseIdx + j);
                        arrayIndex[pos++] = (ushort)(1 + 2 * SphereIdx(m_nsegs - 1, k_own - 1));
                    }
                }



            }
            return arrayIndex;
        }

    }
}
