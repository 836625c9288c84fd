using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

using Build.Assets.Geometry;

namespace Build.Assets.Physic
{
	/// <summary>
	/// PhysicPrimitiveListAsset  -  Asset representation
	/// </summary>
	public class PhysicPrimitiveListAsset
	{
		private List<PhysicPrimitiveAsset> _primitiveList;
		public PhysicPrimitiveListAsset() { }
		public PhysicPrimitiveListAsset(int numPrimitives)
		{
			_primitiveList = new List<PhysicPrimitiveAsset>(numPrimitives);
		}

		public List<PhysicPrimitiveAsset> PrimitiveList { get { return _primitiveList; } set { _primitiveList = value; } }

	}
}
