/*
 * Builds a flat grid mesh over a unit square centred on the origin in the XZ plane, moved by a
 * matrix, plus a matching ushort index list with two triangles per cell. Both methods use the xdiv
 * and zdiv given to the constructor, which must be at least 1.
 */
using Microsoft.Xna.Framework;

namespace Core.SceneGraph.Helpers
{
    class StripPlane
    {
        private int m_xdiv;
        private int m_zdiv;

        internal StripPlane(int xdiv, int zdiv)
        {
            m_xdiv = xdiv;
            m_zdiv = zdiv;
        }

        internal VertexTypePositionUnlightVertex[] CreatePlaneVertex_PNT(float tilex, float tiley, Matrix m44)
        {
            // Vertices are stored row by row, z outer and x inner, so vertex (x, z) sits at index
            // z·(xdiv + 1) + x. The index list depends on this order.
            VertexTypePositionUnlightVertex[] vertices = new VertexTypePositionUnlightVertex[(m_xdiv + 1) * (m_zdiv + 1)];

            float fXoff = -0.5f;
            float fXIncr = 1.0f / m_xdiv;
            float fZoff = -0.5f;
            float fZincr = 1.0f / m_zdiv;

            float tu = 1.0f;
            float tv = 0.0f;

            // U starts at 1 and falls by tilex/xdiv per column, while V rises by tiley/zdiv per
            // row. The texture therefore repeats tilex times across and tiley times along, with U
            // running backwards.
            float du = (1.0f / m_xdiv) * tilex;
            float dv = (1.0f / m_zdiv) * tiley;

            int n = 0;
            for (int z = 0; z <= m_zdiv; z++)
            {
                for (int x = 0; x <= m_xdiv; x++)
                {
                    vertices[n].Pos.X = fXoff + fXIncr * (float)x;
                    vertices[n].Pos.Y = 0.0f;
                    vertices[n].Pos.Z = fZoff + fZincr * (float)z;
                    vertices[n].Pos = Vector3.Transform(vertices[n].Pos, m44);

                    vertices[n].Normal.X = 0.0f;
                    vertices[n].Normal.Y = 1.0f;
                    vertices[n].Normal.Z = 0.0f;
                    vertices[n].Normal = Vector3.TransformNormal(vertices[n].Normal, m44);

                    vertices[n].UV.X = tu - ((float)x * du);
                    vertices[n].UV.Y = tv + ((float)z * dv);
                    n++;
                }
            }

            return vertices;
        }

        /// <summary>
        /// Create indice buffer
        /// </summary>
        /// <returns>Indice buffer</returns>
        internal ushort[] CreateIndices_PNT()
        {
            // Example: xdiv 2 and zdiv 1 give 6 vertices, row width w = 3, and 12 indices:
            // (0,1,3), (3,1,4), (1,2,4), (4,2,5). The extra n++ after each row skips the row's
            // last vertex. Because indices are ushort, the vertex count must stay within 65536.
            ushort[] Indices = new ushort[m_xdiv * m_zdiv * 2 * 3];

            ushort n = 0;
            ushort w = (ushort)(m_xdiv + 1);
            int   i = 0;
            for (int z = 0; z < m_zdiv; z++)
            {
                for (int x = 0; x < m_xdiv; x++)
                {
                    Indices[i++] = n;
                    Indices[i++] = (ushort)(n + 1);
                    Indices[i++] = (ushort)(n + w);

                    Indices[i++] = (ushort)(n + w);
                    Indices[i++] = (ushort)(n + 1);
                    Indices[i++] = (ushort)(n + w + 1);

                    n++;
                }
                n++;

            }

            return Indices;
        }

       
    }

}
