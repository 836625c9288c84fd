/*
 * Builds vertex and index arrays for a cube made of six subdivided StripPlane faces, unit-sized
 * and centered at the origin before the caller's transform is applied. Each face is the same plane
 * rotated a quarter or half turn, pushed 0.5 out along its axis, then multiplied by t44. The index
 * builder offsets each face's indices by one face's vertex count times the face's slot. It
 * therefore relies on the vertex array using the same face order and equal face sizes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace Core.SceneGraph.Helpers
{
    class Cube
    {
        int m_xdiv = 1;
        int m_zdiv = 1;
        
        /// <summary>
        /// The second argument becomes the subdivision count along Z of each face plane.
        /// </summary>
        internal Cube(int xdiv, int zdiv)
        {
            // xdiv and zdiv go unchanged to every StripPlane, so all six faces have the same
            // vertex and index counts.
            m_xdiv = xdiv;
            m_zdiv = zdiv;
        }

        internal VertexTypePositionUnlightVertex[] CreateCubeVertex_PNT(Matrix t44)
        {
            // With XNA's row-vector matrices, Multiply(xform, t44) applies the face placement
            // first and t44 second. For example, CreateRotationX(PiOver2) maps (0, 1, 0) to (0, 0,
            // 1), turning the plane toward +Z.
            Matrix xform = Matrix.CreateRotationX(MathHelper.PiOver2);
            xform.Translation = new Vector3(0, 0, 0.5f);
            xform = Matrix.Multiply(xform, t44);
            var facePosZ = new StripPlane(m_xdiv, m_zdiv).CreatePlaneVertex_PNT(1.0f, 1.0f, xform);


            xform = Matrix.CreateRotationZ(-MathHelper.PiOver2);
            xform.Translation = new Vector3(0.5f, 0, 0);
            xform = Matrix.Multiply(xform, t44);
            var facePosX = new StripPlane(m_xdiv, m_zdiv).CreatePlaneVertex_PNT(1.0f, 1.0f, xform);

            xform = Matrix.CreateRotationZ(MathHelper.PiOver2);
            xform.Translation = new Vector3(-0.5f, 0, 0);
            xform = Matrix.Multiply(xform, t44);
            var faceNegX = new StripPlane(m_xdiv, m_zdiv).CreatePlaneVertex_PNT(1.0f, 1.0f, xform);

            xform = Matrix.CreateRotationX(-MathHelper.PiOver2);
            xform.Translation = new Vector3(0, 0, -0.5f);
            xform = Matrix.Multiply(xform, t44);
            var faceNegZ = new StripPlane(m_xdiv, m_zdiv).CreatePlaneVertex_PNT(1.0f, 1.0f, xform);

            // The +Y face is the plane unrotated, only lifted by 0.5; the other faces are
            // rotations of it.
            xform = Matrix.CreateTranslation(0, 0.5f, 0);
            xform = Matrix.Multiply(xform, t44);
            var facePosY = new StripPlane(m_xdiv, m_zdiv).CreatePlaneVertex_PNT(1.0f, 1.0f, xform);

            // A half turn about X maps (0, 1, 0) to (0, -1, 0), turning the plane to face down.
            xform = Matrix.CreateRotationX(-MathHelper.Pi);
            xform.Translation = new Vector3(0, -0.5f, 0);
            xform = Matrix.Multiply(xform, t44);
            var faceNegY = new StripPlane(m_xdiv, m_zdiv).CreatePlaneVertex_PNT(1.0f, 1.0f, xform);

            int srcLen = facePosZ.Length;
            // Faces are packed in the order facePosZ, faceNegZ, faceNegX, facePosX, facePosY,
            // faceNegY, not in the order they were built.
            var vertices = new VertexTypePositionUnlightVertex[srcLen * 6];
            facePosZ.CopyTo(vertices, 0);
            faceNegZ.CopyTo(vertices, srcLen);
            faceNegX.CopyTo(vertices, srcLen * 2);
            facePosX.CopyTo(vertices, srcLen * 3);
            facePosY.CopyTo(vertices, srcLen * 4);
            faceNegY.CopyTo(vertices, srcLen * 5);
            return vertices;
        }

        public ushort[] CreateCubeIndices_PNT()
        {
            var facePosZ = new StripPlane(m_xdiv, m_zdiv).CreateIndices_PNT();
            // One face's vertex count. For example, xdiv = zdiv = 2 gives 9, so faceNegZ indices
            // start at 9 and faceNegY indices at 45. With xdiv = zdiv = 104 each face has 11025
            // vertices, and the last face's indices would need values above 65535, which ushort
            // cannot hold.
            ushort offset = (ushort)((m_xdiv + 1) * (m_zdiv + 1));
            ushort numIndices = (ushort)facePosZ.Length;

            var faceNegZ = new StripPlane(m_xdiv, m_zdiv).CreateIndices_PNT();
            // Only faces after the first are shifted; facePosZ keeps indices starting at 0 because
            // it sits first in the vertex array.
            Helpers.VertexOperations.FixOffsetIndices(faceNegZ, offset);

            var faceNegX = new StripPlane(m_xdiv, m_zdiv).CreateIndices_PNT();
            Helpers.VertexOperations.FixOffsetIndices(faceNegX, (ushort)(offset * 2));

            var facePosX = new StripPlane(m_xdiv, m_zdiv).CreateIndices_PNT();
            Helpers.VertexOperations.FixOffsetIndices(facePosX, (ushort)(offset * 3));

            var facePosY = new StripPlane(m_xdiv, m_zdiv).CreateIndices_PNT();
            Helpers.VertexOperations.FixOffsetIndices(facePosY, (ushort)(offset * 4));

            var faceNegY = new StripPlane(m_xdiv, m_zdiv).CreateIndices_PNT();
            Helpers.VertexOperations.FixOffsetIndices(faceNegY, (ushort)(offset * 5));

            // Index blocks follow the same face order that CreateCubeVertex_PNT uses to pack
            // vertices.
            var indices = new ushort[numIndices * 6];
            facePosZ.CopyTo(indices, 0);
            faceNegZ.CopyTo(indices, numIndices);
            faceNegX.CopyTo(indices, numIndices * 2);
            facePosX.CopyTo(indices, numIndices * 3);
            facePosY.CopyTo(indices, numIndices * 4);
            faceNegY.CopyTo(indices, numIndices * 5);
            return indices;
        }
    }
}
