using Microsoft.Xna.Framework.Content;

using Build.Assets.Physic;

namespace Build.Assets.Grx
{
	public class ModelDataExtra
	{
		private SkinningData _skinning;
		private MaterialInfo _materialsInfo;
		private PhysicAsset _physicInfo;
		private Nulls _nulls;

		public ModelDataExtra(){}
		public ModelDataExtra(SkinningData skinning, MaterialInfo materialsInfo,
			PhysicAsset physicInfo, Nulls nulls)
		{
			_skinning = skinning;
			_materialsInfo = materialsInfo;
			_physicInfo = physicInfo;
			_nulls = nulls;
		}

		public SkinningData Skinning
		{ get { return _skinning; } }

		public MaterialInfo Materials
		{ get { return _materialsInfo; } }

		public PhysicAsset PhysicInfo
		{ get { return _physicInfo; } }

		public Nulls Nulls
		{ get { return _nulls; } }
	}

	public class ModelDataExtraReader : ContentTypeReader<ModelDataExtra>
	{
		protected override ModelDataExtra Read(ContentReader input, ModelDataExtra existingInstance)
		{
			SkinningData skinning = input.ReadObject<SkinningData>();
			MaterialInfo material = input.ReadObject<MaterialInfo>();
			PhysicAsset physicInfo = input.ReadObject<PhysicAsset>();
			Nulls nulls = input.ReadObject<Nulls>();


			return new ModelDataExtra(skinning, material, physicInfo, nulls);
		}
	}
}
