using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Logic
{
	/// <summary>
	/// Theatre is Asset of the Map, represent the objects to be spawned dinamically
	/// In-game
	/// </summary>
	public class Theatre
	{
		private String _name;
		private List<TheatreObject> _objects;

		public Theatre()
		{
			_name = string.Empty;
			_objects = new List<TheatreObject>();
		}

		public Theatre(int objCount)
		{
			_name = string.Empty;
			_objects = new List<TheatreObject>(objCount);
		}

		public String Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public List<TheatreObject> Objects
		{
			get { return _objects; }
			set { _objects = value; }
		}
        
		/// <summary>
		/// Type the kind of object
		/// </summary>
		public enum TheatreObjectType
		{
			Unknow = 0,
			Prop = 1,
			Cargo = 2,
			Human = 3,
			Effect = 4
		}

		/// <summary>
		/// The appear specify, if every object is spawned, or is a random
		/// </summary>
		public enum TheatreObjectAppear
		{
			Fix = 0,
			Random = 1
		}

		public enum TheatreFlooring
		{
			Standing = 0,
			Falling = 1
		}
    
		/// <summary>
		/// Single TheatreObject
		/// </summary>
		public class TheatreObject
		{
			private String _name;
			private TheatreObjectType _type;
			private TheatreObjectAppear _appear;
			private TheatreFlooring _flooring;
			private List<String> _archetypes;
			private List<String> _cagetories;
			private Matrix _transform;

			public TheatreObject()
			{
				_name = "Unnamed";
				_type = TheatreObjectType.Unknow;
				_appear = TheatreObjectAppear.Random;
				_transform = Matrix.Identity;
				_archetypes = new List<string>();
				_cagetories = new List<string>();
				_flooring = TheatreFlooring.Falling;
			}

			public String Name
			{
				get { return _name; }
				set { _name = value; }
			}

			public TheatreObjectType Type
			{
				get { return _type; }
				set { _type = value; }
			}

			public TheatreObjectAppear Appear
			{
				get { return _appear; }
				set { _appear = value; }
			}

			public TheatreFlooring Flooring
			{
				get { return _flooring; }
				set { _flooring = value; }
			}

			public List<String> Archetypes
			{
				get { return _archetypes; }
				set { _archetypes = value; }
			}

			public List<String> Cagetories
			{
				get { return _cagetories; }
				set { _cagetories = value; }
			}

			public Matrix Transform
			{
				get { return _transform; }
				set { _transform = value; }
			}
		}

	}
}
