using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Build.Assets.Grx;

namespace Build.Assets.Nemesis
{
	/// <summary>
	/// Asset representation class, with Zone and Instance classes as part of the asset
	/// </summary>
	public class AssetMap2
	{
		public List<Zone> groupZones;
		private Light _lightKey;
		private	Light _lightFill;
		private List<Light> _lights;

		public AssetMap2()
		{
			groupZones = new List<Zone >();
			_lightFill = new Light();
			_lightKey =  new Light();
		}
		public AssetMap2( int numGroupZones )
		{
			groupZones = new List<Zone>( numGroupZones );
			_lightFill = new Light();
			_lightKey =  new Light();
		}

		public List<Zone> GroupZones
		{
			get { return groupZones; }
			set { groupZones = value; }
		}

		public Light LightKey
		{
			get { return _lightKey; }
			set { _lightKey = value; }
		}

		public Light LightFill
		{
			get { return _lightFill; }
			set { _lightFill = value; }
		}

		public List<Light> Lights
		{
			get { return _lights; }
			set { _lights = value; }
		}



		/// <summary>
		/// Zone class represent unit of map tree and have list of zone and list of instance
		/// </summary>
		public class Zone
		{
			public String Name;
			public List<Zone> zones =  new List<Zone>();
			public List<Instance> instances = new List<Instance>();

			public Zone()
			{ }

			public Zone( String name, int numzones, int numinstances )
			{
				Name = name;
				zones = new List<Zone>(numzones);
				instances = new List<Instance>(numinstances);
			}

			public List<Zone> Zones
			{ get { return zones; } }

			public List<Instance> Instances
			{ get { return instances; } }

		}

		public class Instance
		{
			public String Name;		// name of instance
			public Matrix XForm;			// pose of instance
			public Vector3 Scale;			// scale of instance
			public Model AssetModel;	// instance asset object
			public List<AffectLight> Lights;

			public class AffectLight
			{
				private string _name;
				private List<int[]> _lightsIndexSection;

				public string Name
				{ get { return _name; } set { _name = value; } }

				public List<int[]> LightsIndexSection
				{ get { return _lightsIndexSection; } set { _lightsIndexSection = value; } }
			}
		}

	}

	public class AssetMap2ContentReader : ContentTypeReader<AssetMap2>
	{
		protected override AssetMap2 Read(ContentReader input, AssetMap2 existingInstance)
		{
			int numgroups = input.ReadInt32();

			AssetMap2 f = new AssetMap2(numgroups);
			f.LightFill = input.ReadObject<Light>();
			f.LightKey = input.ReadObject<Light>();
			f.Lights = input.ReadObject<List<Light>>();

			for (int i = 0; i < numgroups; i++)
			{
				AssetMap2.Zone newZone = new AssetMap2.Zone();
				f.GroupZones.Add(newZone);
				ReadZone(f, input, newZone);
			}
			return f;
		}

		private void ReadZone(AssetMap2 asset, ContentReader input, AssetMap2.Zone zone)
		{
			// REad header
			String name = input.ReadString();
			int numzones = input.ReadInt32();
			int numinstances = input.ReadInt32();

			// read all zones
			for (int i = 0; i < numzones; i++)
			{
				AssetMap2.Zone newZone = new AssetMap2.Zone();
				zone.Zones.Add(newZone);
				ReadZone(asset, input, newZone);
			}

			// read all instances
			for (int i = 0; i < numinstances; i++)
			{
				AssetMap2.Instance newInstance = new AssetMap2.Instance();
				zone.Instances.Add(newInstance);
				ReadInstance(asset, input, newInstance);
			}
		}

		// Read object instance
		private void ReadInstance(AssetMap2 asset, ContentReader input, AssetMap2.Instance instance)
		{

			instance.Name = input.ReadString();

			instance.XForm = input.ReadMatrix();
			instance.Scale = input.ReadVector3();

			instance.Lights = input.ReadObject<List<AssetMap2.Instance.AffectLight>>();

		}


	}
}
