using System.Collections.Generic;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Build.Assets.Grx
{
	/// <summary>
	/// Queue of accessor collection, containing all Position Joints and Rotation joints
	/// </summary>
	public class BaseFrameSkel
	{
		private List<Quaternion> _rotateJoints;
		private List<Vector3> _positionJoints;

		public BaseFrameSkel(int count)
		{
			_rotateJoints = new List<Quaternion>(count);
			_positionJoints = new List<Vector3>(count);
		}


		public List<Quaternion> RotateJoints
		{
			get { return _rotateJoints; }
			set { _rotateJoints = value; }
		}

		public List<Vector3> PositionJoints
		{
			get { return _positionJoints; }
			set { _positionJoints = value; }
		}
		
	};
}
