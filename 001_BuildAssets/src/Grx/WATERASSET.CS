using System;

using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Grx
{
	/// <summary>
	/// Water Class Asset
	/// </summary>
	public class WaterAsset
	{
		public Single BumpHeight;
		public Microsoft.Xna.Framework.Vector2 TextureScale;
		public Microsoft.Xna.Framework.Vector2 BumpSpeed;

		public Single FresnelBias;
		public Single FresnelPower;
		public Single HDRMultiplier;
		public Microsoft.Xna.Framework.Color DeepWaterColor;
		public Microsoft.Xna.Framework.Color ShallowWaterColor;
		public Microsoft.Xna.Framework.Color ReflectionColor;
		public Single ReflectionAmount;
		public Single WaterAmount;
		public Single WaveAmplitude;
		public Single WaveFrequency;
	}

	/// <summary>
	/// WaterAsset model content reader class
	/// </summary>
	public class WaterAssetReader : ContentTypeReader<WaterAsset>
	{
		protected override WaterAsset Read(ContentReader input,
				WaterAsset existingInstance)
		{
			WaterAsset newAsset = new WaterAsset();
			newAsset.BumpHeight = input.ReadSingle();
			newAsset.TextureScale = input.ReadVector2();
			newAsset.BumpSpeed = input.ReadVector2();
			newAsset.FresnelBias = input.ReadSingle();
			newAsset.FresnelPower = input.ReadSingle();
			newAsset.HDRMultiplier = input.ReadSingle();
			newAsset.DeepWaterColor = new Microsoft.Xna.Framework.Color(input.ReadVector3());
			newAsset.ShallowWaterColor = new Microsoft.Xna.Framework.Color(input.ReadVector3());
			newAsset.ReflectionColor = new Microsoft.Xna.Framework.Color(input.ReadVector3());
			newAsset.ReflectionAmount = input.ReadSingle();
			newAsset.WaterAmount = input.ReadSingle();
			newAsset.WaveAmplitude = input.ReadSingle();
			newAsset.WaveFrequency = input.ReadSingle();
			return newAsset;
		}
	}
}
