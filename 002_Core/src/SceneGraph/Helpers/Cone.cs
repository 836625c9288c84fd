/*
 * Builds the vertices and triangle indices of a cone with its apex at (0, height, 0) and a ring of
 * segments base points of the given radius at y = 0, all transformed by a matrix. The vertex array
 * holds the apex first and then the ring, and the index list relies on that layout.
 */
using Microsoft.Xna.Framework;
using System;

namespace Core.SceneGraph.Helpers
{
    internal class Cone
    {
        private int segments;
        private float radius;
        private float height;

        internal Cone(int segments, float radius, float height)
        {
            // Fewer than three segments would not enclose a base, so at least three are used.
            this.segments = Math.Max(segments, 3);
            this.radius = radius;
            this.height = height;
        }

        internal VertexTypePositionUnlightVertex[] CreateConeVertex_PNT(Matrix xform)
        {
            int numvertex =  1 + segments;
            VertexTypePositionUnlightVertex[] vertex = new VertexTypePositionUnlightVertex[numvertex];
            float curang = 0;
            float angincr =  MathHelper.TwoPi / segments;

            vertex[0].Pos = Vector3.Transform(new Vector3(0, height, 0), xform);
            vertex[0].Normal = Vector3.TransformNormal(new Vector3(0, 1, 0), xform);
            vertex[0].UV = Vector2.Zero;

            for (int i = 1; i <= segments; i++)
            {
                Vector3 pos = new Vector3((float)Math.Sin(curang) * radius, 0, (float)Math.Cos(curang) * radius);
                vertex[i].Pos = Vector3.Transform(pos, xform);
                // Ring normals point straight out from the axis, ignoring the slope, and are
                // normalized after the transform; the apex normal is not normalized.
                vertex[i].Normal = Vector3.TransformNormal(pos, xform);
                vertex[i].Normal.Normalize();
                vertex[i].UV = Vector2.Zero;
                curang += angincr;
            }
            return vertex;
        }

        /// <summary>
        /// Each side triangle joins the apex with two neighbouring ring vertices, and the last one
        /// wraps back to vertex 1. The base is a fan from vertex 1. With 4 segments there are 4
        /// side and 2 base triangles, 18 indices in all, and the base triangles are (1,2,3) and
        /// (1,3,4).
        /// </summary>
        public ushort[] CreateConeIndices_PNT()
        {
            // Numero caras body cono
            int numBody = segments;
            // Numero caras base
            int numBase = segments - 2;
            // Calculamos el tamaño del vector del buffer
            int ind = 3 * (numBody + numBase);
            // Creamos el vector
            ushort[] indices = new ushort[ind];

            // Calculamos los indices de las caras
            int j = 0;
            for (ushort i = 0; i < numBody; i++)
            {
                indices[j++] = 0;/// vertex cono
                indices[j++] = (ushort)(1 + ((i + 1) % segments));
                indices[j++] = (ushort)(1 + (i));
            }
            // Calculamos los indices de las caras de la base
            for (ushort i = 0; i < numBase; i++)
            {
                indices[j++] = 1;
                indices[j++] = (ushort)(i + 2);
                indices[j++] = (ushort)((i + 3) % (segments + 1));
            }

            return indices;
        }
    }
}
