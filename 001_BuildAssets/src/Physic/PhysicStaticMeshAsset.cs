/*
 * Stores a static collision mesh as shared vertices plus triangles, each given by three vertex
 * indices, and reads both from compiled content. The mesh reader hands both lists to ReadObject,
 * which uses the registered reader for each element, including
 * TriangleVertexIndicesAssetContentReader for every index triple.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Physic
{
    /// <summary>
    /// A mutable struct, so calling Set on a copy, such as an element read from a List, changes
    /// only that copy. Write the element back to keep the change.
    /// </summary>
    public struct TriangleVertexIndicesAsset
    {
        public TriangleVertexIndicesAsset(int i0, int i1, int i2)
        {
            I0 = i0;
            I1 = i1;
            I2 = i2;
        }

        public void Set(int i0, int i1, int i2)
        {
            I0 = i0; I1 = i1; I2 = i2;
        }

        public int I0;
        public int I1;
        public int I2;
    }


    public class PhysicStaticMeshAsset
    {
        private string _name;
        /// <summary>
        /// Both lists start empty, but the content reader replaces them with the lists read from
        /// the stream.
        /// </summary>
        private List<Vector3> _vertexList = new List<Vector3>();
        private Vector3 _vMaterialParams;
        List<TriangleVertexIndicesAsset> _indexList = new List<TriangleVertexIndicesAsset>();
        public PhysicStaticMeshAsset()
        {
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public List<Vector3> VertexList
        {
            get { return _vertexList; }
            set { _vertexList = value; }
        }

        public List<TriangleVertexIndicesAsset> IndexList
        {
            get { return _indexList; }
            set { _indexList = value; }
        }

        public Vector3 MaterialParams
        {
            get { return _vMaterialParams; }
            set { _vMaterialParams = value; }
        }

    }

    public class TriangleVertexIndicesAssetContentReader : ContentTypeReader<TriangleVertexIndicesAsset>
    {
        protected override TriangleVertexIndicesAsset Read(ContentReader input, TriangleVertexIndicesAsset existingInstance)
        {
            // Reads three Int32 values in I0, I1, I2 order; existingInstance is ignored.
            return new TriangleVertexIndicesAsset()
            {
                I0 = input.ReadInt32(),
                I1 = input.ReadInt32(),
                I2 = input.ReadInt32()
            };
        }
    }

    public class PhysicStaticMeshAssetContentReader : ContentTypeReader<PhysicStaticMeshAsset>
    {
        protected override PhysicStaticMeshAsset Read(ContentReader input, PhysicStaticMeshAsset existingInstance)
        {
            // The order is name, vertex list, index list, then the material vector; a new mesh is
            // built on every call.
            PhysicStaticMeshAsset staticmesh = new PhysicStaticMeshAsset();
            staticmesh.Name = input.ReadString();
            staticmesh.VertexList = input.ReadObject<List<Vector3>>();
            staticmesh.IndexList = input.ReadObject<List<TriangleVertexIndicesAsset>>();
            staticmesh.MaterialParams = input.ReadVector3();
            return staticmesh;
        }
    }



}
