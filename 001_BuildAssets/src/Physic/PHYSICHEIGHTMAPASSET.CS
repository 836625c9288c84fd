using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;


namespace Build.Assets.Physic
{
	/// <summary>
	/// Container of Asset of Height map 
	/// </summary>
	public class PhysicHeightMapAsset
	{
		private float[] _heights;
		private int _width;
		private int _height;
		private Vector2 _scale;
		private Vector3 _position;
		private BoundingBox _boundingBox;
		private String _name;

		public PhysicHeightMapAsset(string name)
		{
			_name = name;
		}

		public PhysicHeightMapAsset(string name, int width, int height, float[] heights)
		{
			_name = name;
			AllocHeights(width, height);
			for (int i = 0; i < width * height; ++i)
			{
				_heights[i] = heights[i];
			}
		}

		public void AllocHeights(int width, int height)
		{
			_width = width;
			_height = height;
			_heights = new float[width * height];
		}

		public string Name { get { return _name; } set { _name = value; } }
		public int Width { get { return _width; } set { _width = value; } }
		public int Height { get { return _height; } set { _height = value; } }
		public float[] Heights { get { return _heights; } set { _heights = value; } }
		public Vector2 Scale { get { return _scale; } set { _scale = value; } }
		public Vector3 Position { get { return _position; } set { _position = value; } }
		
		/// <summary>
		/// Returns bounding box of heigh map not centered
		/// for centered set Position of inverse
		/// </summary>
		public BoundingBox BoundingBox { get { return _boundingBox; } set { _boundingBox = value; } }
	}

	/// <summary>
	/// ContentReader of STandar PhysicAsset
	/// </summary>
	public class PhysicHeightMapAssetContentReader : ContentTypeReader<PhysicHeightMapAsset>
	{
		protected override PhysicHeightMapAsset Read(ContentReader input, PhysicHeightMapAsset existingInstance)
		{
			String name = input.ReadString();
			PhysicHeightMapAsset m = new PhysicHeightMapAsset(name);
			m.Width = input.ReadInt32();
			m.Height = input.ReadInt32(); 
			m.Position = input.ReadVector3();
			m.Scale = input.ReadVector2();
			m.BoundingBox = input.ReadObject<BoundingBox>();
			m.Heights = input.ReadObject<float[]>();
			return m;
		}
	}
}
