/*
 * Builds vertex and index arrays for a closed cylinder. Vertices come in pairs around the circle,
 * with even indices at height 0 and odd indices at height. The index builder relies on that layout
 * for a bottom fan, the side quads and a top fan.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core.SceneGraph.Helpers
{
    class Cylinder
    {
        int segments;
        float radius;
        float height;

        internal Cylinder(int segments, float radius, float height)
        {
            // At least three segments, so each cap fan has at least one triangle.
            this.segments = Math.Max(segments, 3);
            this.radius = radius;
            this.height = height;
        }

        internal VertexTypePositionUnlightVertex[] CreateCylinderVertex_PNT(Matrix xform)
        {
            int numVertices = segments + segments;

            VertexTypePositionUnlightVertex[] verts = new VertexTypePositionUnlightVertex[numVertices];

            float theta = 0;
            float dtheta = ((float)Math.PI * 2) / (segments);

            // polygon vertices
            for (int i = 0; i < segments * 2; i += 2)
            {
                Vector3 pos = new Vector3((float)Math.Sin(theta) * radius, 0f, (float)Math.Cos(theta) * radius);
                verts[i].Pos = Vector3.Transform(pos, xform);
                // The normal is the radial direction with no Y component, shared by the top and
                // bottom vertex of each pair.
                verts[i].Normal = Vector3.TransformNormal(pos, xform);
                verts[i].Normal.Normalize();
                verts[i].UV = Vector2.Zero;

                verts[i + 1].Pos.X = pos.X;
                verts[i + 1].Pos.Y = height;
                verts[i + 1].Pos.Z = pos.Z;

                verts[i + 1].Normal = Vector3.TransformNormal(pos, xform);
                verts[i + 1].Normal.Normalize();
                verts[i + 1].Pos = Vector3.Transform(verts[i + 1].Pos, xform);
                verts[i + 1].UV = Vector2.Zero;

                theta += dtheta;
            }

            return verts;
        }

        public ushort[] CreateCylinderIndices_PNT()
        {
            // numIndices counts triangles: two per side quad plus segments - 2 per cap. For 4
            // segments that is 8 + 4 = 12 triangles and 36 indices. Indices are 16-bit, so 2 *
            // segments must fit in a ushort.
            int numIndices = segments * 2 + 2 * (segments - 2);
            int numElements = numIndices * 3;

            ushort[] indices = new ushort[numElements];

            int idx = 0;

            ushort maxVertex = (ushort)(segments * 2);

            // Tapa de abajo
            ushort k = 2;
            for (int i = 0; i < segments - 2; i++)
            {
                indices[idx++] = 0;
                indices[idx++] = k;
                // Fans from vertex 0 over the even vertices; k + 2 stays below maxVertex, so the
                // modulo never wraps here.
                indices[idx++] = (ushort)((k + 2) % maxVertex);
                k += 2;
            }

            // external quad
            for (ushort i = 0; i < maxVertex; i += 2)
            {
                indices[idx++] = i;
                indices[idx++] = (ushort)(i + 1);
                // The modulo wraps the last quad back to vertices 0 and 1, closing the side.
                indices[idx++] = (ushort)((i + 2) % maxVertex);
                indices[idx++] = (ushort)(i + 1);
                indices[idx++] = (ushort)((i + 3) % maxVertex);
                indices[idx++] = (ushort)((i + 2) % maxVertex);
            }

            // Tapa de arriba
            k = 3;
            for (int i = 0; i < segments - 2; i++)
            {
                indices[idx++] = 1;
                // The outer vertices are listed in reverse order compared with the bottom fan, so
                // the top triangles face the opposite way.
                indices[idx++] = (ushort)((k + 2) % maxVertex);
                indices[idx++] = k;

                k += 2;
            }
            
            return indices;
        }
    }
}
