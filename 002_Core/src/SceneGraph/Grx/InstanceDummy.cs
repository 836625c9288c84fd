/*
 * A scene instance with no geometry. It has zero bounds, reports no vertices, faces or meshes,
 * draws nothing and never reports being disposed. It fails every frustum and ray test and answers
 * only plane tests, which use the model bounding sphere.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core.SceneGraph.Grx
{
	// For physic storage.
	class InstanceDummy : Instance
	{
		/// <summary>
		/// Created with the Helper flag, named "dummy" and given zero sections.
		/// </summary>
		internal InstanceDummy (int id) : base (id, FlagsObject.Helper)
		{
			boundingBox.Max = Vector3.Zero;
			boundingBox.Min = Vector3.Zero;

			_name = "dummy";

			_numSections = 0;
		}

		public override bool IsDisposed
		{
			get
			{
				return false;
			}
		}


		#region Update

		internal override void Update(int dtmsec)
		{
		}

		#endregion


		#region Stats

		internal override void GetStats(out int numVertices, out int numFaces)
		{
			numVertices = 0;
			numFaces = 0;
		}

		#endregion


		#region Mesh Params

		public override int GetIdxMesh(string name)
		{
			return -1;
		}

		public override int GetMeshCount()
		{
			return 0;
		}

		#endregion


		#region Render

		internal override void PutSectionIndex(int myIdx, List<int> _opaqueOrders, List<int> _opaqueMaterialInfo, List<int> _transOrders, List<int> _transMaterialInfo)
		{
		}

		internal override void Draw(RenderDataContext context)
		{
		}

		internal override void DrawOpaque(RenderDataContext context)
		{
		}

		internal override void Draw(RenderDataContext context, int idxSection)
		{
		}

        internal override void DrawWithMeshParams(RenderDataContext context, InstanceParams[] meshParams)
        {
        }

		#endregion


		#region Test

		/// <summary>
		/// Always counts as outside a frustum and is never hit by a ray.
		/// </summary>
		internal override bool Test(ref BoundingFrustum frustrum)
		{
			return false;
		}

		internal override float? Test(ref Ray ray)
		{
			return null;
		}

        internal override PlaneIntersectionType Test(ref Plane plane)
		{
			// The plane is moved into the instance's local space with the inverse of _xformUpdate,
			// then tested against the box that encloses boundingSphereModel.
			Matrix invMatrix = Matrix.Invert(_xformUpdate);
			Plane t;
			Plane.Transform(ref plane, ref invMatrix, out t);
			return BoundingBox.CreateFromSphere(boundingSphereModel).Intersects(t);
		}

		internal override PlaneIntersectionType Test(Plane[] planes)
		{
			Matrix invMatrix = Matrix.Invert(_xformUpdate);
			for (int x = 0; x < planes.Length; x ++)
			{
				Plane t;
				Plane.Transform(ref planes[x], ref invMatrix, out t);
                PlaneIntersectionType ret = BoundingBox.CreateFromSphere(boundingSphereModel).Intersects(t);
                // The first plane with the box entirely behind it decides the result; otherwise
                // Front is returned, even when some plane cut the box.
                if (ret == PlaneIntersectionType.Back)
                    return PlaneIntersectionType.Back;
			}

            return PlaneIntersectionType.Front;
		}

		#endregion

	}
}
