using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Grx
{
	public struct Joint
	{
		public String Name;
		public int IdxParent;
		public Quaternion ObjRotation;
		public Vector3 ObjPosition;
		public Quaternion LocalRotation;
		public Vector3 LocalPosition;
		public Matrix InvBindPose;
		public Joint(string name, int idx, Quaternion objRotation, Vector3 objPosition, Quaternion localRotation, Vector3 localPosition)
		{
			Name = name;
			IdxParent = idx;
			ObjRotation = objRotation;
			ObjPosition = objPosition;
			LocalRotation = localRotation;
			LocalPosition = localPosition;
			Matrix m = Matrix.CreateFromQuaternion(objRotation);
			m.Translation = objPosition;
			InvBindPose = Matrix.Invert(m);
		}
	}

	public class SkinningData
	{
		private System.Collections.Generic.List<Joint> _joints;
		
		public SkinningData() { }

		public SkinningData(System.Collections.Generic.List<Joint> joints)
		{
			_joints = joints;
		}

		public System.Collections.Generic.List<Joint> Joints { get { return _joints; }
				set { _joints = value; } }
	}

	public class SkinningDataReader : ContentTypeReader<SkinningData>
	{
		protected override SkinningData Read(ContentReader input,
				SkinningData existingInstance)
		{
			if (existingInstance != null)
			{
				existingInstance.Joints = input.ReadObject<System.Collections.Generic.List<Joint>>();
				return existingInstance;
			}
			else
			{
				System.Collections.Generic.List<Joint> joints = input.ReadObject<System.Collections.Generic.List<Joint>>();
				return new SkinningData(joints);
			}
		}
	}
}
