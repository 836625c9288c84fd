/*
 * Stores one collision primitive (name, shape, transform, three generic distances and material
 * parameters) and reads it from compiled content. What the distances mean depends on the shape and
 * is fixed by the Get methods. The reader fills every field in one fixed stream order.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Build.Assets.Physic
{
    public class PhysicPrimitiveAsset
    {
        /// <summary>
        /// The shape is read from the stream as a cast Int32, so the writer's integers follow this
        /// order: None = 0 through Cylinder = 4.
        /// </summary>
        public enum Primitive
        {
            None,
            Box,
            Sphere,
            Capsule,
            Cylinder,
        };

        public PhysicPrimitiveAsset()
        {
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Primitive Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public Matrix Transform
        {
            get { return _xform; }
            set { _xform = value; }
        }

        public float Distance1
        {
            get { return _distance1; }
            set { _distance1 = value; }
        }

        public float Distance2
        {
            get { return _distance2; }
            set { _distance2 = value; }
        }

        public float Distance3
        {
            get { return _distance3; }
            set { _distance3 = value; }
        }

        /// <summary>
        /// Distance1 is the sphere radius; Distance2 and Distance3 are not used here.
        /// </summary>
        public void GetSphere(out Matrix transform, out float radius)
        {
            transform = _xform;
            radius = _distance1;
        }

        /// <summary>
        /// The three distances become the box's scale on X, Y and Z.
        /// </summary>
        public void GetBox(out Matrix transform, out Vector3 scale)
        {
            transform = _xform;
            scale = new Vector3(_distance1, _distance2, _distance3);
        }

        /// <summary>
        /// Capsule and cylinder read the same fields: Distance1 is the length and Distance2 is the
        /// radius. None of the Get methods checks Type, so the caller must pick the one that
        /// matches it.
        /// </summary>
        public void GetCapsule(out Matrix transform, out float lenght, out float radius)
        {
            transform = _xform;
            lenght = _distance1;
            radius = _distance2;
        }

        public void GetCylinder(out Matrix transform, out float lenght, out float radius)
        {
            transform = _xform;
            lenght = _distance1;
            radius = _distance2;
        }

        public Vector3 MaterialParams
        {
            get { return _vMaterialParams; }
            set { _vMaterialParams = value; }
        }

        private string _name;
        private Primitive _type;
        private Matrix _xform;
        private float _distance1;
        private float _distance2;
        private float _distance3;
        private Vector3 _vMaterialParams;
    }

    public class PhysicPrimitiveAssetContentReader : ContentTypeReader<PhysicPrimitiveAsset>
    {
        /// <summary>
        /// existingInstance is not used. The order is name, type, transform, three distances, then
        /// the material vector, and it must match the writer exactly.
        /// </summary>
        protected override PhysicPrimitiveAsset Read(ContentReader input, PhysicPrimitiveAsset existingInstance)
        {
            PhysicPrimitiveAsset prim = new PhysicPrimitiveAsset();
            prim.Name = input.ReadString();
            prim.Type = (PhysicPrimitiveAsset.Primitive)input.ReadInt32();
            prim.Transform = input.ReadMatrix();
            prim.Distance1 = input.ReadSingle();
            prim.Distance2 = input.ReadSingle();
            prim.Distance3 = input.ReadSingle();
            prim.MaterialParams = input.ReadVector3();
            return prim;
        }

    }
}
