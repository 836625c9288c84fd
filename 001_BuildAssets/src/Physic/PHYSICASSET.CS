using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;


namespace Build.Assets.Physic
{
	/// <summary>
	/// Main container of PhysicAsset
	/// </summary>
	public class PhysicAsset
	{
		private List<PhysicHeightMapAsset> _heightMaps;
		private List<PhysicFloorAsset> _floors;
		private List<PhysicPrimitiveAsset> _volumes;
		private List<PhysicStaticMeshAsset> _staticMeshes;
		
		public PhysicAsset()
		{
			_heightMaps = new List<PhysicHeightMapAsset>();
			_floors = new List<PhysicFloorAsset>();
			_volumes = new List<PhysicPrimitiveAsset>();
			_staticMeshes = new List<PhysicStaticMeshAsset>();
		}
		public List<PhysicHeightMapAsset> HeightMaps { get { return _heightMaps; } set { _heightMaps = value; } }
		public List<PhysicFloorAsset> Floors { get { return _floors; } set { _floors = value; } }
		public List<PhysicPrimitiveAsset> Volumes { get { return _volumes; } set { _volumes = value; } }
		public List<PhysicStaticMeshAsset> StaticMeshes { get { return _staticMeshes; } set { _staticMeshes = value; } }
	}

	/// <summary>
	/// ContentReader of PhysicAsset contained in Model container
	/// </summary>
	public class PhysicAssetContentReader : ContentTypeReader<PhysicAsset>
	{
		protected override PhysicAsset Read(ContentReader input, PhysicAsset existingInstance)
		{
			PhysicAsset asset = new PhysicAsset();
			asset.HeightMaps = input.ReadObject<List<PhysicHeightMapAsset>>();
			asset.Floors = input.ReadObject<List<PhysicFloorAsset>>();
			asset.Volumes = input.ReadObject<List<PhysicPrimitiveAsset>>();
			asset.StaticMeshes = input.ReadObject<List<PhysicStaticMeshAsset>>();
			return asset;
		}
	}
}
