using System;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Build.Assets.Grx
{
    #region Enum Light
    /// <summary>
    /// Light enum definitions
    /// </summary>
    public enum LightType : int
    {
        Off = 0,
        Directional,
        Omni,
        Pop,
        Spot,
        Ambient
    }
    #endregion

	public class Light
	{
		[ContentSerializer]
		private LightType _type;
		[ContentSerializer]
		private String _name;
		[ContentSerializer]
		private Vector4 _color;
		[ContentSerializer]
		private Vector3 _position;
		[ContentSerializer]
		private Vector3 _direction;
		[ContentSerializer]
		private Vector2 _attenuation;
		[ContentSerializer]
		private Vector2 _attenuationSq;
		[ContentSerializer]
		private Vector2 _angles;
		[ContentSerializer]
		private bool _bShadow;

		public Light()
		{
		}

		public void Setup(LightType type, String name, Vector4 color, Vector3 position, Vector3 direction,
				Vector2 att, Vector2 angles, bool bShadow)
		{
			_type = type;
			_name = name;
			_color = color;
			_position = position;
			_direction = direction;
			_attenuation = att;
			_attenuationSq = att*att;
			_angles = angles;
			_bShadow = bShadow;
		}

		public LightType Type { get { return _type; } }
		public string Name { get { return _name; } }
		public Vector4 Color { get { return _color; } }
		public Vector3 Position { get { return _position; } }
		public Vector3 Orientation { get { return _direction;} }
		public Vector2 Attenuation { get { return _attenuation;} }
		public Vector2 AttenuationSq { get { return _attenuationSq;} }
		public Vector2 Angles { get { return _angles; } }
		public bool Shadow { get { return _bShadow; } } 

	}
}
