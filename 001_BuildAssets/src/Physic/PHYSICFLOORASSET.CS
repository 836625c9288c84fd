using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using Build.Assets.Geometry;

namespace Build.Assets.Physic
{
	/// <summary>
	/// Floor asset contain list of triangles
	/// </summary>
	public class PhysicFloorAsset
	{
		private List<Triangle> _floorTriangles;
		private BoundingBox _bounds;
		public PhysicFloorAsset() {}
		public PhysicFloorAsset(int numTriangles, BoundingBox bounds)
		{
			_floorTriangles = new List<Triangle>();
			_bounds = bounds;
		}
		public List<Triangle> FloorTriangles { get { return _floorTriangles; } set { _floorTriangles = value; } }
		public BoundingBox Bounds { get { return _bounds; } set { _bounds = value; } }
		
	}

	/// <summary>
	/// Reader class of PhysicFloorAsset
	/// </summary>
	public class PhysicFloorAssetContentReader : ContentTypeReader<PhysicFloorAsset>
	{
		protected override PhysicFloorAsset Read(ContentReader input, PhysicFloorAsset existingInstance)
		{
			PhysicFloorAsset f = new PhysicFloorAsset();
			f.FloorTriangles = input.ReadObject<List<Triangle>>();
			f.Bounds = input.ReadObject<BoundingBox>();
			return f;

		}
	}
}
