/*
 * Builds one rigid body from the box, capsule, sphere and cylinder volumes of a physics asset,
 * with each cylinder made of two boxes. It then registers the asset's floors as dynamic or static.
 * Arrays of names, half-size offsets and sizes are filled in the order primitives join the skin,
 * so each array index matches the skin's primitive index. When the water plane is on, each Update
 * gives every primitive corner below Y = 0 an upward contact, then records linear and angular
 * speed. Names can be looked up to change one primitive's material.
 */
using System;
using System.Text;
using Build.Assets.Logic;
using static Build.Assets.Logic.ArchetypePhysic;
using Build.Assets.Physic;
using Core.Physic.Controllers;
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;

namespace Core.Physic.PhysicObjects
{
    public class PhysicMultiObject : PhysicObject 
    {
        public PhysicMultiObject(int id, PhysicGroup iGroup, PhysicGroup iIgnoreGroup, PhysicAsset primitives,
            Matrix transform, Vector3 position, bool bDynamic)
            : base(id, iGroup, iIgnoreGroup, string.Empty, true)
        {
            // Cylinders count twice because AddCylinder adds two boxes. Two boxes and one cylinder
            // give 4 slots, one for each skin primitive.
            int nCount = 0;
            foreach (PhysicPrimitiveAsset prim in primitives.Volumes)
            {
                if (prim.Type == PhysicPrimitiveAsset.Primitive.Cylinder)
                    nCount++;

                nCount++;
            }

            _offset = new Vector3[nCount];
            _physNames = new StringBuilder[nCount];
            _scales = new Vector3[nCount];

            ///
            /// init variables
            ///
            _speed = 0.0f;
            _angularSpeed = 0.0f;
            _bEnableWaterPlane = false;

            ///
            /// create the different primitves.
            ///
            Matrix local = Matrix.Identity;
            Vector3 offset = new Vector3(0, 0, 0);
            Vector3 scale = new Vector3(1, 1, 1);
            float length = 0, radius = 0, size = 0;
            int i = 0;
            foreach (PhysicPrimitiveAsset prim in primitives.Volumes)
            {

                Vector3 material = prim.MaterialParams;
                // Each of the three material values is clamped to the range 0 to 1.
                material.X = MathHelper.Clamp(prim.MaterialParams.X, 0, 1.0f);
                material.Y = MathHelper.Clamp(prim.MaterialParams.Y, 0, 1.0f);
                material.Z = MathHelper.Clamp(prim.MaterialParams.Z, 0, 1.0f);
                material.X = 0;
                switch (prim.Type)
                {
                case PhysicPrimitiveAsset.Primitive.Box:
                    prim.GetBox(out local, out scale);
                    // The primitive's translation becomes the offset and is cleared from the
                    // matrix, so the add helpers get only the rotation.
                    offset = local.Translation;
                    local.Translation = Vector3.Zero;
                    AddBox(local, offset, scale, material,prim.Name);
                    break;
                case PhysicPrimitiveAsset.Primitive.Capsule:
                    prim.GetCapsule(out local, out length, out radius);
                    offset = local.Translation;
                    local.Translation = Vector3.Zero;
                    // Capsule radius and length are reduced to 70 percent: radius 1 and length 4
                    // become 0.7 and 2.8.
                    AddCapsule(local, offset, radius * 0.7f, length * 0.7f, material,prim.Name);
                    break;
                case PhysicPrimitiveAsset.Primitive.Sphere:
                    prim.GetSphere(out local, out size);
                    offset = local.Translation;
                    local.Translation = Vector3.Zero;
                    AddSphere(local, offset, size, material,prim.Name);
                    break;
                case PhysicPrimitiveAsset.Primitive.Cylinder:
                    prim.GetCylinder(out local, out length, out radius);
                    offset = local.Translation;
                    local.Translation = Vector3.Zero;
                    AddCylinder(local, offset, radius, length, material,prim.Name);
                    break;
                }
                i++;
            }
            // The skin is attached to the body only after all primitives have been added.
            Body.CollisionSkin = Skin;

            // Init physics
            SetMass(1.0f, true);
            // Gravity is off for this body, so any weight or lift must come from forces applied
            // elsewhere.
            Body.ApplyGravity = false;

            //set a default transform
            Matrix transformProcess = transform;
            transformProcess.Translation = Vector3.Zero;
            // MoveTo gets the orientation with its translation cleared, and the position
            // separately.
            Body.MoveTo(position, transformProcess);
            Body.SetActivityThreshold(0.01f,0.01f);

            Body.EnableBody();

            // _xform keeps the starting orientation with the position put back, and static floors
            // are placed with it.
            _xform = transformProcess;
            _xform.Translation = position;

            // floors
            if (bDynamic)
            {
                // A dynamic object registers each floor on its own; a static one passes the whole
                // floor list with the starting transform.
                foreach (PhysicFloorAsset floor in primitives.Floors)
                {
                    PhysicManager.Instance.AddDynamicFloor(this, floor);
                }
            }
            else
            {
                PhysicManager.Instance.AddStaticFloors(this, primitives.Floors,_xform);
            }
        }

        public override void Clear()
        {
            // The floors are removed before the object itself, and both before the base class
            // clears its own state.
            PhysicManager.Instance.RemoveFloors(this);
            PhysicManager.Instance.RemoveObject(this);
            base.Clear();
        }

        /// <summary>
        /// Gets the speed.
        /// </summary>
        /// <value>The speed.</value>
        public float Speed
        {
            get { return _speed; }
        }


        /// <summary>
        /// Gets or sets the angularspeed.
        /// </summary>
        /// <value>The angular speed.</value>
        public float AngularSpeed
        {
            get { return _angularSpeed; }
            // A value set here lasts only until the next Update, which overwrites it from the
            // body.
            set { _angularSpeed = value; }
        }

        public void GetAngularVelocity(out Vector3 v)
        {
            // A missing body reads as zero angular velocity.
            if (body == null)
                v = Vector3.Zero;
            else
                v = body.AngularVelocity;
        }

        public bool EnableWaterPlane
        {
            get
            {
                return _bEnableWaterPlane;
            }
            set
            {
                _bEnableWaterPlane = value;
            }
        }

        public void SetMass(float mass, bool bDistribution)
        {
            // true treats mass as a density over the solid primitives; false treats it as the
            // total mass.
            SetMass(PrimitiveProperties.MassDistributionEnum.Solid, (bDistribution) ? PrimitiveProperties.MassTypeEnum.Density : PrimitiveProperties.MassTypeEnum.Mass, mass);
        }

        public int GetPrimitiveIndexByName(String name)
        {
            // Returns the first primitive whose stored name ends with the text, or -1. A
            // cylinder's two boxes share one name, so the first, unrotated box is found.
            for (int i = 0; i < _physNames.Length; i++)
            {
                if (_physNames[i].ToString().EndsWith(name))
                    return i;
            }
            return -1;
        }

        protected void SetMaterial(int idxPrimitive, float elasticity, float staticRoughness, float dynamicRoughness)
        {
            // idxPrimitive must be a valid skin index, such as one returned by
            // GetPrimitiveIndexByName. Only that primitive's material is replaced.
            Skin.SetMaterialProperties(idxPrimitive, new JigLibX.Collision.MaterialProperties(elasticity,staticRoughness,dynamicRoughness));
        }

        public override void Update()
        {
            base.Update();

            if (_bEnableWaterPlane)
            {
                for (int i = 0; i < _scales.Length; i++)
                {
                    // The world transform of primitive i applies its local rotation, then its
                    // local position plus the stored offset, then the body rotation and position.
                    Matrix axe = Skin.GetPrimitiveLocal(i).Transform.Orientation
                        * Matrix.CreateTranslation(Skin.GetPrimitiveLocal(i).Transform.Position + _offset[i])
                        * Body.Orientation
                        * Matrix.CreateTranslation(Body.Position);

                    // Cube corners from -1 to 1 are scaled by half the primitive size, giving the
                    // corners of a box of that size around its centre.
                    Vector3 scale = (_scales[i] * 0.5f);
                    for (int j = 0; j < _corners.Length; j++)
                    {
                        Vector3 pos = _corners[j] * scale;
                        pos = Vector3.Transform(pos, axe);

                        // A corner below the water plane at Y = 0 gets an upward contact as deep
                        // as it sank: a corner at Y = -0.3 gives depth 0.3.
                        if (pos.Y < 0)
                        {
                            AddCollision(null, ref pos, Vector3.Up, i, -1, -pos.Y,0.0f);
                        }
                    }
                }
            }

            // Both speeds are magnitudes: a velocity of (3,0,4) gives a speed of 5.
            _speed = Body.Velocity.Length();
            _angularSpeed = Body.AngularVelocity.Length();
        }

        private void AddSphere(Matrix xform, Vector3 pos, float radius, Vector3 material, String name)
        {
            Sphere sphere = new Sphere(pos, radius);
            _physNames[Skin.NumPrimitives] = new StringBuilder(GetPhysName(name));
            _offset[Skin.NumPrimitives] = scale * 0.5f;
            _scales[Skin.NumPrimitives] = scale;
            collision.AddPrimitive(sphere, new JigLibX.Collision.MaterialProperties(material.X, material.Y, material.Z));
        }

        private void AddCapsule(Matrix xform, Vector3 pos, float radius, float length, Vector3 material,String name)
        {
            // The capsule's start point lies half a unit back along the rotated X axis from pos.
            Vector3 rpos = Vector3.Transform(new Vector3(-0.5f, 0, 0), xform) + pos;
            Capsule capsule = new Capsule(rpos, xform, radius, length);
            _physNames[Skin.NumPrimitives] = new StringBuilder(GetPhysName(name));
            _offset[Skin.NumPrimitives] = new Vector3(0.5f, 0.0f, 0f);
            _scales[Skin.NumPrimitives] = scale;
            collision.AddPrimitive(capsule, new JigLibX.Collision.MaterialProperties(material.X, material.Y, material.Z));
        }

        private void AddCylinder(Matrix xform, Vector3 pos, float radius, float length, Vector3 material, String name)
        {
            // Both boxes are radius by radius in cross section and length long. Together with the
            // rotated copy they give an eight-sided cross section.
            Vector3 scale = new Vector3(radius,radius,length);
            AddBox(xform, pos, scale, material, name);

            // The second box is the first turned 45 degrees about the length axis.
            scale = new Vector3(radius, radius, length);
            AddBox(Matrix.CreateRotationZ(MathHelper.PiOver4) * xform, pos, scale, material, name);
        }

        private void AddBox(Matrix xform, Vector3 pos, Vector3 scale, Vector3 material, String name)
        {

            // The box is placed by its corner, so half the size, rotated, is subtracted to centre it
            // on pos; a size of (2,2,2) at the origin starts at (-1,-1,-1).
            Vector3 half = Vector3.Transform(scale * 0.5f, xform);
            Vector3 rpos = pos - half;
            Box box = new Box(rpos, xform, scale);
            // Storing at the skin's current primitive count, before AddPrimitive adds the box,
            // keeps the name, offset and size at the box's own index.
            _physNames[Skin.NumPrimitives] = new StringBuilder(GetPhysName(name));
            // The offset is the same rotated half size, moving the corner-based primitive position
            // back to its centre for the water test.
            _offset[Skin.NumPrimitives] = half;
            _scales[Skin.NumPrimitives] = scale;
            Skin.AddPrimitive(box, new JigLibX.Collision.MaterialProperties(material.X, material.Y, material.Z));
        }

        public void CreateController(Controller controller)
        {
            // Registers the controller with the shared physics system; RemoveController undoes
            // this.
            PhysicManager.Instance.PhysicSystem.AddController(controller);
        }

        public void RemoveController(Controller controller)
        {
            PhysicManager.Instance.PhysicSystem.RemoveController(controller);
        }

        private String GetPhysName(string name)
        {
            // Keeps the text after the last underscore, so "Heli_Body_1Propeller" becomes
            // "1Propeller". A name with no underscore is kept whole.
            if (name.Contains("_"))
                return name.Substring(name.LastIndexOf('_')+1);
            else
                return name;
        }

        private float _speed;
        private float _angularSpeed;
        private bool _bEnableWaterPlane;
        private StringBuilder[] _physNames;
        private Vector3[] _scales;
        private Vector3[] _offset;

        /// <summary>
        /// The eight corners of a cube from -1 to 1, scaled for each primitive by half its size in
        /// the water test.
        /// </summary>
        static Vector3[] _corners = new Vector3[]{
            new Vector3(-1,-1,-1),
            new Vector3(-1,-1, 1),
            new Vector3(1,-1,-1),
            new Vector3(1,-1, 1),

            new Vector3(-1, 1,-1),
            new Vector3(-1, 1, 1),
            new Vector3(1,1,-1),
            new Vector3(1,1, 1)
        };
    }
}
