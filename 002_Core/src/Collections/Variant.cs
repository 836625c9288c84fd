/*
 * Stores one value whose kind (bool, int, float, string, matrix, quaternion, 2D/3D/4D vector or
 * one of three texture kinds) is fixed by the constructor in _type. Each kind has its own field
 * rather than sharing one slot. Getters return their own field without looking at _type, so
 * reading another kind yields that field's default or whatever an earlier setter wrote there. Each
 * setter writes its field and raises the change flag. A consumer polls ValueAsChanged and sets it
 * back to false once it has applied the new value, and only the texture setter consults _type to
 * pick its field.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core.Collections
{
	public class Variant
	{
        /// <summary>
        /// Kind tag for the stored value; all twelve constructors assign a kind other than
        /// Undefined, which is only the field's default.
        /// </summary>
        private enum DataType
        {
            Undefined, // No set yet
            Boolean,
            Integer,
            Single,
            Quaternion,
            String,
            Matrix,
            Texture2D,
            Texture3D,
            TextureCube,
            Vector2,
            Vector3,
            Vector4,
        }

        /// <summary>
        /// Written only by the constructors; no SetValue overload changes it, so the kind stays
        /// fixed for the object's lifetime.
        /// </summary>
        private Variant.DataType _type;

        private bool _dataAsBoolean;
        private int _dataAsInteger;
        private float _dataAsSingle;
        private string _dataAsString;
        
		private Quaternion _dataAsQuaterion;
        private Matrix _dataAsMatrix;
		private Vector2 _dataAsVector2;
		private Vector3 _dataAsVector3;
		private Vector4 _dataAsVector4;
		
		private Texture2D _dataAsTexture2D;
		private Texture3D _dataAsTexture3D;
		private TextureCube _dataAsTextureCube;

		// Fast way to known changes
		// Apply for index, remove when you change value
		private bool _bValueAsChanged;
		
        public Variant(bool bValue)
        {
            _type = DataType.Boolean;
            _dataAsBoolean = bValue;
        }

        public Variant(int iValue)
        {
            _type = DataType.Integer;
            _dataAsInteger = iValue;
        }

        public Variant(float fValue)
        {
            _type = DataType.Single;
            _dataAsSingle = fValue;
        }

        /// <summary>
        /// The matrix arrives by ref, but assigning a struct copies it, so later edits to the
        /// caller's matrix don't reach the stored value; the Quaternion constructor behaves the
        /// same way.
        /// </summary>
        public Variant( ref Matrix mValue )
        {
            _type = DataType.Matrix;
            _dataAsMatrix = mValue;
        }
		
        public Variant( ref Quaternion qValue )
        {
            _type = DataType.Quaternion;
            _dataAsQuaterion = qValue;
        }
		
        public Variant(string sValue)
        {
            _type = DataType.String;
            _dataAsString = sValue;
        }

        public Variant( Texture2D text2d )
        {
            _type = DataType.Texture2D;
            _dataAsTexture2D = text2d;
        }

        public Variant( Texture3D text3d )
        {
            _type = DataType.Texture3D;
            _dataAsTexture3D = text3d;
        }

        public Variant( TextureCube textCube )
        {
            _type = DataType.TextureCube;
            _dataAsTextureCube = textCube;
        }

        public Variant( Vector2 v2 )
        {
            _type = DataType.Vector2;
            _dataAsVector2 = v2;
        }

        public Variant( Vector3 v3 )
        {
            _type = DataType.Vector3;
            _dataAsVector3 = v3;
        }

        public Variant( Vector4 v4 )
        {
            _type = DataType.Vector4;
            _dataAsVector4 = v4;
        }
        
        #region Get
        
        /// <summary>
        /// Every getter returns its own field unchecked: a Variant built from the int 5 returns
        /// false from GetValueBoolean and 0 from GetValueSingle instead of failing.
        /// </summary>
        public bool GetValueBoolean()
        {
			return _dataAsBoolean;
        }
           
		public int GetValueInt32()
        {
			return _dataAsInteger;
        }
		
		public Matrix GetValueMatrix()
        {
			return _dataAsMatrix;
        }
		
        public Quaternion GetValueQuaternion()
        {
			return _dataAsQuaterion;
        }
		
        public float GetValueSingle()
        {
			return _dataAsSingle;
        }
        
		public string GetValueString()
        {
			return _dataAsString;
        }
		
        public Texture2D GetValueTexture2D()
        {
			return _dataAsTexture2D;
        }

        public Texture3D GetValueTexture3D()
        {
			return _dataAsTexture3D;
        }
        public TextureCube GetValueTextureCube()
        {
			return _dataAsTextureCube;
        }

        public Vector2 GetValueVector2()
        {
			return _dataAsVector2;
        }

        public Vector3 GetValueVector3()
        {
			return _dataAsVector3;
        }

        public Vector4 GetValueVector4()
        {
			return _dataAsVector4;
        }
		#endregion
		
		#region Set
		/// <summary>
		/// Each SetValue overload writes only its own field and leaves _type alone, so the value
		/// shows up only through the matching getter.
		/// </summary>
		public void SetValue( bool value )
        {
			_dataAsBoolean = value;
			_bValueAsChanged = true;
        }

        public void SetValue( float value )
        {
			_dataAsSingle = value;
			_bValueAsChanged = true;
        }

        public void SetValue( int value )
        {
			_dataAsInteger = value;
			_bValueAsChanged = true;
        }

        public void SetValue( ref Matrix value )
        {
			_dataAsMatrix = value;
			_bValueAsChanged = true;
        }
		
        public void SetValue( ref Quaternion value )
        {
			_dataAsQuaterion = value;
			_bValueAsChanged = true;
        }
		
        public void SetValue( string value)
        {
			_dataAsString = value;
			_bValueAsChanged = true;
        }

        /// <summary>
        /// Routes the texture by the kind chosen at construction, and the as-cast yields null on a
        /// mismatch: passing a TextureCube to a Texture2D variant stores null. When _type is not a
        /// texture kind nothing is stored, yet the change flag is still raised.
        /// </summary>
        public void SetValue( Texture value)
        {
			if (_type == DataType.Texture2D)
			{
				_dataAsTexture2D = value as Texture2D;
			}
			else if (_type == DataType.Texture3D)
			{
				_dataAsTexture3D = value as Texture3D;
			}
			else if (_type == DataType.TextureCube)
			{
				_dataAsTextureCube = value as TextureCube;
			}
			_bValueAsChanged = true;
        }

        public void SetValue( Vector2 value )
        {
			_dataAsVector2 = value;
			_bValueAsChanged = true;
        }

        public void SetValue( Vector3 value )
        {
			_dataAsVector3 = value;
			_bValueAsChanged = true;
        }

        public void SetValue( Vector4 value )
        {
			_dataAsVector4 = value;
			_bValueAsChanged = true;
        }
		#endregion
		
		/// <summary>
		/// Starts false because no constructor sets it; any SetValue call makes it true, and it
		/// stays true until a caller assigns false.
		/// </summary>
		public bool ValueAsChanged
		{
			get { return _bValueAsChanged; }
			set { _bValueAsChanged = value; }
		}
    }
}
