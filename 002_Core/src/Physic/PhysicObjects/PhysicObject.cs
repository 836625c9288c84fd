/*
 * Wraps one JigLibX body and its collision skin with an id, two collision group numbers and a
 * per-frame list of contacts. The constructor creates the body and binds the skin to it;
 * subclasses add primitives, attach the skin and enable the body. SetMass then derives mass,
 * centre of mass and inertia from whatever primitives the skin holds. Contacts come in through
 * AddCollision and are dropped by the next Update, so readers must look at Collisions between
 * those two calls.
 */
using System;
using System.Collections.Generic;
using Build.Assets.Logic;
using Core.MathEx;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;

namespace Core.Physic.PhysicObjects
{
    /// <summary>
    /// Base of every physics object: one body with its collision skin, its collision groups and
    /// the contacts it had since the last update.
    /// </summary>
    public class PhysicObject
    {
        protected Body body;
        /// <summary>
        /// Created bound to body in the constructor; a subclass adds its primitives and assigns it
        /// to body.CollisionSkin.
        /// </summary>
        protected CollisionSkin collision;
        protected Vector3 scale;
        protected Matrix _xform;
        /// <summary>
        /// Euler angles of the body's orientation, refreshed only by Update.
        /// </summary>
        protected float _anglex, _angley, _anglez;

        private int _id;
        private int _group;
        private int _ignoreGroup;
        /// <summary>
        /// Set only by SetMass, in the skin's local frame; zero until then.
        /// </summary>
        private Vector3 _centerOfMass;
        private List<ObjectCollision> _collisions;

        /// <summary>
        /// The groups are stored as the ints of their enum values. The body is created here but is
        /// neither moved nor enabled; subclasses do that.
        /// </summary>
        public PhysicObject(int id, ArchetypePhysic.PhysicGroup iGroup, ArchetypePhysic.PhysicGroup iIgnoreGroup, string modelName, bool bDynamic)
        {
            _id = id;
            _group = (int)iGroup;
            _ignoreGroup = (int)iIgnoreGroup;
            _xform = Matrix.Identity;
            _collisions = new List<ObjectCollision>(8);
            scale = Vector3.One;

            body = new Body();
            collision = new CollisionSkin(body);
        }

        #region Properties

        public Body Body
        {
            get { return body; }
        }

        public CollisionSkin Skin
        {
            get { return collision; }
        }

        /// <summary>
        /// Set by BoxObject; nothing reads it back.
        /// </summary>
        public Vector3 Scale
        {
            set { scale = value; }
        }

        public Vector3 CoM
        {
            get { return _centerOfMass; }
        }

        public int Id
        {
            get { return _id; }
        }

        public int GroupCollision
        {
            get { return _group; }
        }

        public int IgnoreGroupCollision
        {
            get { return _ignoreGroup; }
        }

        public virtual bool ActiveCollision
        {
            get { return body.ActiveCollisions; }
            set { body.ActiveCollisions = value; }
        }

        public Vector3 Position
        {
            get { return body.Position; }
        }

        public Vector3 Velocity
        {
            get { return body.Velocity; }
        }

        /// <summary>
        /// The contacts since the last Update: from the physics step and from the water plane.
        /// </summary>
        public List<ObjectCollision> Collisions
        {
            get { return _collisions; }
        }

        #endregion

        #region Mass

        /// <summary>
        /// Sets the mass, the centre of mass and the inertia from the skin's primitives. With
        /// MassTypeEnum.Mass the value is the total mass; with Density, mass per unit of volume.
        /// </summary>
        public void SetMass(PrimitiveProperties.MassDistributionEnum distribution, PrimitiveProperties.MassTypeEnum type, float value)
        {
            int count = collision.NumPrimitives;
            // Volumes and centres are gathered first so that each primitive later takes the share
            // of the mass that its volume has of the total.
            float[] volumes = new float[count];
            Vector3[] centers = new Vector3[count];
            float volume = 0.0f;
            Vector3 center = Vector3.Zero;

            for (int i = 0; i < count; i++)
            {
                // Primitives other than box, sphere or capsule get zero volume here, so they take
                // no mass and add nothing to the centre.
                GetVolume(collision.GetPrimitiveLocal(i), out volumes[i], out centers[i]);
                volume += volumes[i];
                center += centers[i] * volumes[i];
            }

            // With Density, one unit sphere (volume about 4.19) and value 2 give a mass of about
            // 8.38. With no primitives, or only zero-volume ones, Density gives 0 while Mass still
            // gives value.
            float mass = (type == PrimitiveProperties.MassTypeEnum.Mass) ? value : value * volume;
            // Without volume the centre stays at zero instead of being divided by zero.
            if (volume > 0.0f)
            {
                center /= volume;
            }

            // Each primitive's own tensor moved to the common centre of mass.
            Vector3 inertia = Vector3.Zero;
            // Skipped entirely when the volume is zero, so the inertia stays zero.
            for (int i = 0; i < count && volume > 0.0f; i++)
            {
                float m = mass * volumes[i] / volume;
                Matrix tensor = GetInertia(collision.GetPrimitiveLocal(i), m);
                Vector3 d = centers[i] - center;
                // Parallel-axis rule on the diagonal only: a primitive of mass 2 offset by (1,0,0)
                // adds 0 to X and 2 to both Y and Z, on top of its own tensor.
                inertia += new Vector3(tensor.M11 + m * (d.Y * d.Y + d.Z * d.Z),
                                       tensor.M22 + m * (d.X * d.X + d.Z * d.Z),
                                       tensor.M33 + m * (d.X * d.X + d.Y * d.Y));
            }

            _centerOfMass = center;
            body.Mass = mass;
            // A zero sum keeps the body's previous inertia, while mass and centre are still
            // replaced.
            if (inertia != Vector3.Zero)
            {
                body.SetBodyInertia(inertia.X, inertia.Y, inertia.Z);
            }
        }

        private static void GetVolume(Primitive prim, out float volume, out Vector3 center)
        {
            volume = 0.0f;
            // The centre starts at the primitive's local position, and a sphere's stays there.
            center = prim.Transform.Position;
            if (prim is Box)
            {
                Vector3 size = ((Box)prim).SideLengths;
                volume = size.X * size.Y * size.Z;
                // A box's centre is its position plus half its side lengths turned by its
                // orientation, so the position is one corner: sides (2,4,6) with no rotation put
                // the centre at +(1,2,3).
                center += Vector3.Transform(size * 0.5f, prim.Transform.Orientation);
            }
            else if (prim is Sphere)
            {
                float r = ((Sphere)prim).Radius;
                volume = (4.0f / 3.0f) * MathHelper.Pi * r * r * r;
            }
            else if (prim is Capsule)
            {
                Capsule capsule = (Capsule)prim;
                // Volume of a cylinder of the capsule's length plus one whole sphere made from its
                // two caps.
                volume = MathHelper.Pi * capsule.Radius * capsule.Radius * (capsule.Length + (4.0f / 3.0f) * capsule.Radius);
                // The capsule's position is one end of its axis; the centre lies half the length
                // along the orientation's Backward direction.
                center += prim.Transform.Orientation.Backward * (capsule.Length * 0.5f);
            }
        }

        private static Matrix GetInertia(Primitive prim, float mass)
        {
            if (prim is Box)
            {
                // The tensor is built from half extents, hence the halved side lengths.
                return MatrixExtension.CreateSolidCuboidInertiaTensor(mass, ((Box)prim).SideLengths * 0.5f);
            }
            if (prim is Sphere)
            {
                return MatrixExtension.CreateSolidSphereInertiaTensor(mass, ((Sphere)prim).Radius);
            }
            Capsule capsule = prim as Capsule;
            if (capsule != null)
            {
                // The capsule is treated as a solid cylinder whose length includes both caps.
                return MatrixExtension.CreateSolidCylinderInertiaTensor(mass, capsule.Length + 2 * capsule.Radius, capsule.Radius);
            }
            // Any other primitive has zero volume in GetVolume, so its mass share is zero and this
            // all-zero tensor adds nothing.
            return new Matrix();
        }

        #endregion

        #region Collisions

        public void AddIgnoreSkin(PhysicObject other)
        {
            // Adds and removes lock the list itself, so they cannot interleave with other code
            // that locks the same list.
            lock (collision.IgnoreSkins)
            {
                collision.IgnoreSkins.Add(other.Skin);
            }
        }

        public void RemoveIgnoreSkin(PhysicObject other)
        {
            lock (collision.IgnoreSkins)
            {
                collision.IgnoreSkins.Remove(other.Skin);
            }
        }

        /// <summary>
        /// Records a contact as seen from this object; other is null for the water plane.
        /// </summary>
        public void AddCollision(PhysicObject other, ref Vector3 pos, Vector3 normal, int myPrimitive, int otherPrimitive, float waterDepth, float maxSolidPenetration)
        {
            ObjectCollision col = new ObjectCollision();
            col.ObjectCollide = other;
            col.MyPrimitiveIdx = myPrimitive;
            col.OtherPrimitiveIdx = otherPrimitive;
            // False when other is null, as it is for the water plane.
            col.OtherIsHeightMap = other is HeightmapObject;
            col.WaterDepth = waterDepth;
            col.MaxSolidPenetration = maxSolidPenetration;
            // Both velocities are taken at the time of the call, not when the contact is later
            // read.
            col.Speed = body.Velocity;
            col.OtherSpeed = (other != null) ? other.Body.Velocity : Vector3.Zero;
            col.Normal = normal;
            col.CollisionPosition = pos;
            _collisions.Add(col);
        }

        #endregion

        #region Transform

        public virtual void SetPosition(Vector3 pos)
        {
            body.MoveTo(pos, body.Orientation);
        }

        public virtual void SetPosition(ref Vector3 pos)
        {
            body.MoveTo(pos, body.Orientation);
        }

        public virtual void SetMatrix(ref Matrix mat44)
        {
            body.MoveTo(mat44.Translation, mat44);
        }

        public void GetXForm(out Matrix mat44)
        {
            mat44 = body.Orientation;
            mat44.Translation = body.Position;
        }

        public void GetEulerAngles(ref Vector3 angles)
        {
            body.Orientation.GetEulerAngles(out angles.X, out angles.Y, out angles.Z);
        }

        /// <summary>
        /// Joins this object to the given body with the hinge, at this object's centre.
        /// </summary>
        public void JointTo(HingeJoint hinge, Body parent, bool bLimited)
        {
            // The pivot is this body's position relative to the parent, turned into the parent's
            // frame by the transposed orientation: a parent at the origin with no rotation and
            // this body at (2,0,0) give (2,0,0). The hinge axis is Backward.
            hinge.Initialise(parent, body, Vector3.Backward, Vector3.Transform(body.Position - parent.Position, Matrix.Transpose(parent.Orientation)), 0.1f, 1.0f, 1.0f, 0.1f, 0.0f, bLimited, 1.0f, 1.0f);
        }

        #endregion

        /// <summary>
        /// Takes the body and its skin out of the physics system.
        /// </summary>
        public virtual void Clear()
        {
            // The skin leaves the collision system before the body is removed.
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.RemoveCollisionSkin(collision);
            PhysicsSystem.CurrentPhysicsSystem.RemoveBody(body);
        }

        /// <summary>
        /// Called once a frame on the main thread: drops last frame's contacts and refreshes the
        /// Euler angles.
        /// </summary>
        public virtual void Update()
        {
            // Clearing first means Collisions only ever holds contacts added after this call.
            _collisions.Clear();
            body.Orientation.GetEulerAngles(out _anglex, out _angley, out _anglez);
        }
    }
}
