/*
 * Holds one scene light's type, placement, colour, attenuation, cone angles and shadow flag. It
 * starts as a white omni light at the origin pointing along +Y, and Set overwrites every field
 * from a light asset, mapping the asset's light type onto this class's own enum.
 */
using Microsoft.Xna.Framework;
using System.Diagnostics;

namespace Core.SceneGraph.Scene
{
    public class Light
	{
		/// <summary>
		/// Set never produces Disable; only assigning Type can give it.
		/// </summary>
		public enum LightType
		{
			Disable,
			Directional,
			Omni,
			Spot
		}

        LightType _type;
        Vector3 _position;
        Vector3 _orientation;
        Vector4 _color;
        Vector2 _attenuation;
        Vector2 _angles;
        bool _bShadow;

        public Light()
        {
            _type = LightType.Omni;
            _position = Vector3.Zero;
            _color = Microsoft.Xna.Framework.Color.White.ToVector4();
            _orientation = Vector3.UnitY;
            _angles = Vector2.Zero;
            _attenuation = Vector2.Zero;
            _bShadow = false;
        }
 
        public void Set(Build.Assets.Grx.Light light)
		{
            // Asset types not listed here leave the previous type in place.
            switch(light.Type)
			{
				case Build.Assets.Grx.LightType.Directional:
					_type = LightType.Directional;
					break;
				case Build.Assets.Grx.LightType.Omni:
					_type = LightType.Omni;
					break;
				case Build.Assets.Grx.LightType.Spot:
					_type = LightType.Spot;
					break;
			}
			_position = light.Position;
			// Alpha is forced to 1 whatever the asset colour holds.
			_color = new Vector4(light.Color.X, light.Color.Y, light.Color.Z, 1f);
			_orientation = light.Orientation;
			_attenuation = light.Attenuation;
			_angles = light.Angles;
			_bShadow = light.Shadow;
		}

        public LightType Type
        {
            set{_type = value;}
            get { return _type; }
        }

        public Vector3 Position
        {
            set{_position = value;}
            get { return _position; }
        }

        public Vector3 Orientation
        {
            set{_orientation = value;}
            get { return _orientation; }
        }

        public Vector4 Color
        {
            set{_color = value;}
            get { return _color; }
        }

        public Vector2 Attenuation
        {
            set{_attenuation = value;}
            get { return _attenuation; }
        }

        public Vector2 Angles
        {
            set{_angles = value;}
            get { return _angles; }
        }

        public bool Shadow
        {
            set{_bShadow = value;}
            get { return _bShadow; }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method only take effect in builds
        /// that define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public void _DebugDraw()
        {
            // Packs the colour as 0xRRGGBB by scaling each channel to 0–255 and truncating, e.g.
            // (1, 0.5, 0) gives 255, 127, 0, so 0xFF7F00.
            uint color = ((uint)(ushort)(_color.X * 255.0f) << 16) | ((uint)(ushort)(_color.Y * 255.0f) << 8) | (uint)(ushort)(_color.Z * 255.0f);
            switch (_type)
            {
                case LightType.Directional:
                    Vector3 vEnd = Orientation * 10000000.0f;
                    break;
                case LightType.Omni:
                case LightType.Spot:
                    break;
            }
        }

    }
}
