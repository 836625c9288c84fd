using System;

using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Grx
{
	/// <summary>
	/// Skydome Class Asset
	/// </summary>
	public class SkydomeAsset
	{
		public Single Radius;
		public Single Height;
		public Int32 Rings;
		public Int32 Segments;
		public String Texture1;
		public String Texture2;
	}

	/// <summary>
	/// SkydomeAsset model content reader class
	/// </summary>
	public class SkydomeAssetReader : ContentTypeReader<SkydomeAsset>
	{
		protected override SkydomeAsset Read(ContentReader input,
				SkydomeAsset existingInstance)
		{
			SkydomeAsset newAsset = new SkydomeAsset();
			newAsset.Radius = input.ReadSingle();
			newAsset.Height = input.ReadSingle();
			newAsset.Rings = input.ReadInt32();
			newAsset.Segments = input.ReadInt32();
			newAsset.Texture1 = input.ReadString();
			newAsset.Texture2 = input.ReadString();
			newAsset.Radius = Math.Max(newAsset.Radius, 0.00001f);
			newAsset.Height = Math.Max(newAsset.Height, 0.00001f);
			newAsset.Rings = Math.Max(newAsset.Rings, 2);
			newAsset.Segments = Math.Max(newAsset.Segments, 5);
			return newAsset;
		}
	}
}
