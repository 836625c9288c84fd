/*
 * Builds an immovable collision body from triangle geometry and registers its skin directly with
 * the JigLibX collision system. The geometry comes either from a model loaded through
 * PhysicManager, using its vertex and index buffers, or from a static mesh asset rotated by the
 * given orientation. Both paths fill a vertex list and a list of index triples. The data is then
 * turned into a JigLibX TriangleMesh and added to the skin with the material's three components.
 */
#region Using Directives

using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using JigLibX.Collision;
using JigLibX.Physics;

using Build.Assets.Logic;
using Build.Assets.Physic;

#endregion

namespace Core.Physic.PhysicObjects
{
  public class TriangleMeshObject : PhysicObject
  {
    /// <summary>
    /// Built once in the constructor and added to the skin.
    /// </summary>
    private JigLibX.Geometry.TriangleMesh triangleMesh;

    public TriangleMeshObject(int id, 
                              ArchetypePhysic.PhysicGroup iGroup, 
                              ArchetypePhysic.PhysicGroup iIgnoreGroup, 
                              string pathModel, 
                              Matrix orientation, 
                              Vector3 material)
      : base(id, iGroup, iIgnoreGroup, pathModel, false)
    {
      // In this path the vertices come from the model's own bone transforms; the orientation
      // argument is not applied.
      Model model = PhysicManager.Instance.LoadModel(pathModel);

      triangleMesh = new JigLibX.Geometry.TriangleMesh();

      List<Vector3> vertices = new List<Vector3>();
      List<JigLibX.Geometry.TriangleVertexIndices> indices = new List<JigLibX.Geometry.TriangleVertexIndices>();
      ExtractData(vertices, indices, model);
      // The mesh is created only after all parts have been appended to the shared lists.
      triangleMesh.CreateMesh(vertices, indices, 4, 1.0f);

      this.Skin.AddPrimitive(triangleMesh, new MaterialProperties(material.X, material.Y, material.Z));
      this.Body.CollisionSkin = Skin;
      // This body cannot move and is activated right away.
      Body.Immovable = true;
      this.Body.SetActive();
      JigLibX.Physics.PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.AddCollisionSkin(Skin);
    }
    
    public TriangleMeshObject(int id, 
                              ArchetypePhysic.PhysicGroup iGroup, 
                              ArchetypePhysic.PhysicGroup iIgnoreGroup, 
                              PhysicStaticMeshAsset smesh, 
                              Matrix orientation, 
                              Vector3 material)
      : base(id, iGroup, iIgnoreGroup, string.Empty, false)
    {
      triangleMesh = new JigLibX.Geometry.TriangleMesh();
      List<Vector3> vertices = new List<Vector3>();
      List<JigLibX.Geometry.TriangleVertexIndices> indices = new List<JigLibX.Geometry.TriangleVertexIndices>();
      // Here the vertices are transformed by orientation before the mesh is built.
      ExtractData(vertices, indices, smesh, orientation);
      triangleMesh.CreateMesh(vertices, indices, 4, 1.0f);
      Skin.AddPrimitive(triangleMesh, new MaterialProperties(material.X, material.Y, material.Z));
      Body.CollisionSkin = Skin;
      // Unlike the model path, this body may freeze, uses a deactivation time of 5, and is not
      // explicitly activated.
      Body.AllowFreezing = true;
      Body.SetDeactivationTime(5);
      Body.Immovable = true;
      // Both paths register the skin with the collision system directly.
      JigLibX.Physics.PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.AddCollisionSkin(Skin);
    }

    public void ExtractData(List<Vector3> vertices, 
                            List<JigLibX.Geometry.TriangleVertexIndices> indices, 
                            Model model)
    {
      // Absolute bone transforms place each mesh in model space through its parent bone.
      Matrix[] transforms = new Matrix[model.Bones.Count];
      model.CopyAbsoluteBoneTransformsTo(transforms);

      foreach (ModelMesh mesh in model.Meshes)
      {
        Matrix xform = transforms[mesh.ParentBone.Index];

        foreach (ModelMeshPart part in mesh.MeshParts)
        {
          // vertexBase is the vertex count before this part; adding it to the part's local indices
          // makes them address the shared list.
          int vertexBase = vertices.Count;
          Vector3[] finalVertices = new Vector3[part.NumVertices];
          // The position is the first element of each vertex, one vertex stride apart.
          int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
          part.VertexBuffer.GetData(part.VertexOffset * stride, finalVertices, 0, part.NumVertices, stride);

          for (int n = 0; n != finalVertices.Length; n++)
          {
            Vector3.Transform(ref finalVertices[n], ref xform, out finalVertices[n]);
          }

          vertices.AddRange(finalVertices);
          // Only 16-bit index buffers are read; a 32-bit buffer raises an exception after its
          // vertices have already been appended.
          if (part.IndexBuffer.IndexElementSize == IndexElementSize.ThirtyTwoBits)
          {
            throw new System.Exception(string.Format("Model uses 32-bit indices, which are not supported."));
          }

          short[] unpackedIndices = new short[part.PrimitiveCount * 3];
          // StartIndex is scaled by 2 because each 16-bit index takes two bytes.
          part.IndexBuffer.GetData(part.StartIndex * 2, unpackedIndices, 0,
            (part.PrimitiveCount * 3));

          JigLibX.Geometry.TriangleVertexIndices[] totIndices = new JigLibX.Geometry.TriangleVertexIndices[part.PrimitiveCount];

          for (int n = 0; n != totIndices.Length; n++)
          {
            // Each triangle's order is reversed: indices (0, 1, 2) with vertexBase 10 become I0 =
            // 12, I1 = 11 and I2 = 10.
            totIndices[n].I0 = unpackedIndices[n * 3 + 2] + vertexBase;
            totIndices[n].I1 = unpackedIndices[n * 3 + 1] + vertexBase;
            totIndices[n].I2 = unpackedIndices[n * 3 + 0] + vertexBase;
          }

          indices.AddRange(totIndices);
        }
      }
    }

    public void ExtractData(List<Vector3> vertices, 
                            List<JigLibX.Geometry.TriangleVertexIndices> indices, 
                            PhysicStaticMeshAsset smesh, 
                            Matrix orientation)
    {

      foreach (Vector3 vertex in smesh.VertexList)
      {
        vertices.Add(Vector3.Transform(vertex, orientation));
      }

      // Asset indices are copied as given, with no vertexBase offset and no reordering, so they
      // match only if the lists start empty.
      foreach (TriangleVertexIndicesAsset triangleVertexIndices in smesh.IndexList)
      {
        JigLibX.Geometry.TriangleVertexIndices triangleVertexIndex = new JigLibX.Geometry.TriangleVertexIndices(
          triangleVertexIndices.I0,
          triangleVertexIndices.I1,
          triangleVertexIndices.I2);
        indices.Add(triangleVertexIndex);
      }
    }

    public override void Update()
    {
      // Adds nothing beyond the base update.
      base.Update();
    }
  }
}
