// Stand-in for the JigLibX physics engine (no package registry serves it), written only from how
// this project calls it: rigid bodies, controllers, hinge joints and the world that steps them.
// A step runs the controllers, applies gravity, forces and torques, integrates, detects contacts,
// pushes penetrating bodies apart and removes their approaching velocity, then holds the joints.
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using JigLibX.Collision;

namespace JigLibX.Physics
{
    public class PhysicsSystem
    {
        public enum Solver { Normal }

        private static readonly Vector3 Gravity = new Vector3(0.0f, -9.8f, 0.0f);

        private List<Body> _bodies = new List<Body>();
        private List<Controller> _controllers = new List<Controller>();
        private List<CollisionInfo> _collisions = new List<CollisionInfo>();

        public PhysicsSystem()
        {
            CurrentPhysicsSystem = this;
        }

        public static PhysicsSystem CurrentPhysicsSystem { get; private set; }

        public CollisionSystem CollisionSystem { get; set; }
        public bool EnableFreezing { get; set; }
        public Solver SolverType { get; set; }
        public int NumCollisionIterations { get; set; }
        public int NumContactIterations { get; set; }
        public int NumPenetrationRelaxtionTimesteps { get; set; }

        /// <summary>
        /// The contacts found by the last step.
        /// </summary>
        public List<CollisionInfo> Collisions
        {
            get { return _collisions; }
        }

        public void AddController(Controller controller)
        {
            lock (_controllers)
            {
                if (!_controllers.Contains(controller))
                    _controllers.Add(controller);
                controller.Enabled = true;
            }
        }

        public bool RemoveController(Controller controller)
        {
            lock (_controllers)
            {
                controller.Enabled = false;
                return _controllers.Remove(controller);
            }
        }

        internal void AddBody(Body body)
        {
            lock (_bodies)
            {
                if (!_bodies.Contains(body))
                    _bodies.Add(body);
                body.Enabled = true;
            }
        }

        public bool RemoveBody(Body body)
        {
            lock (_bodies)
            {
                body.Enabled = false;
                return _bodies.Remove(body);
            }
        }

        /// <summary>
        /// One step of dt seconds. The timer and its two arrays only serve profiling: null is fine.
        /// </summary>
        public void Integrate(float dt, Stopwatch timer, string[] concepts, long[] times)
        {
            Controller[] controllers;
            Body[] bodies;
            lock (_controllers)
            {
                controllers = _controllers.ToArray();
            }
            lock (_bodies)
            {
                bodies = _bodies.ToArray();
            }

            foreach (Body body in bodies)
                body.OldAngVel = body.AngularVelocity;

            foreach (Controller controller in controllers)
            {
                if (controller.IsControllerEnabled && !(controller is HingeJoint))
                    controller.UpdateController(dt);
            }

            foreach (Body body in bodies)
            {
                if (body.Moves)
                    body.Integrate(dt, Gravity);
                body.ClearForces();
            }

            _collisions.Clear();
            if (CollisionSystem != null)
                CollisionSystem.DetectAllCollisions(_collisions);
            foreach (CollisionInfo info in _collisions)
                Resolve(info);

            foreach (Controller controller in controllers)
            {
                if (controller.IsControllerEnabled && controller is HingeJoint)
                    controller.UpdateController(dt);
            }
        }

        private static void Resolve(CollisionInfo info)
        {
            Body b0 = info.SkinInfo.Skin0.Owner;
            Body b1 = info.SkinInfo.Skin1.Owner;
            float w0 = b0.Moves ? 1.0f / b0.Mass : 0.0f;
            float w1 = b1.Moves ? 1.0f / b1.Mass : 0.0f;
            float w = w0 + w1;
            if (w <= 0.0f)
                return;

            Vector3 n = info.DirToBody0;
            float depth = info.PointInfo[0].Info.InitialPenetration;
            b0.Position += n * (depth * w0 / w);
            b1.Position -= n * (depth * w1 / w);

            float approach = Vector3.Dot(b0.Velocity - b1.Velocity, n);
            if (approach < 0.0f)
            {
                float e = 0.5f * (info.SkinInfo.Skin0.GetMaterialProperties(info.SkinInfo.IndexPrim0).Elasticity +
                                  info.SkinInfo.Skin1.GetMaterialProperties(info.SkinInfo.IndexPrim1).Elasticity);
                float impulse = -(1.0f + e) * approach / w;
                b0.Velocity += n * (impulse * w0);
                b1.Velocity -= n * (impulse * w1);
            }
        }
    }

    public class Body
    {
        private Vector3 _force;
        private Vector3 _torque;
        private float _mass = 1.0f;
        private Vector3 _inertia = Vector3.One;
        private bool _active = true;

        public Body()
        {
            Orientation = Matrix.Identity;
            ApplyGravity = true;
            ActiveCollisions = true;
        }

        public CollisionSkin CollisionSkin { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Velocity { get; set; }
        public Vector3 AngularVelocity { get; set; }
        /// <summary>
        /// The angular velocity at the start of the last step.
        /// </summary>
        public Vector3 OldAngVel { get; internal set; }
        public bool ApplyGravity { get; set; }
        public bool Immovable { get; set; }
        public bool ActiveCollisions { get; set; }
        public bool AllowFreezing { get; set; }
        public object ExternalData { get; set; }

        /// <summary>
        /// Rotation only.
        /// </summary>
        public Matrix Orientation { get; set; }

        internal bool Enabled { get; set; }

        /// <summary>
        /// Whether steps move this body.
        /// </summary>
        internal bool Moves
        {
            get { return Enabled && _active && !Immovable; }
        }

        /// <summary>
        /// Setting the mass scales the inertia with it.
        /// </summary>
        public float Mass
        {
            get { return _mass; }
            set
            {
                _inertia *= value / _mass;
                _mass = value;
            }
        }

        /// <summary>
        /// The torque gathered for the next step.
        /// </summary>
        public Vector3 Torque
        {
            get { return _torque; }
            set { _torque = value; }
        }

        public void SetBodyInertia(float xx, float yy, float zz)
        {
            _inertia = new Vector3(xx, yy, zz);
        }

        public void MoveTo(Vector3 pos, Matrix orient)
        {
            orient.Translation = Vector3.Zero;
            Position = pos;
            Orientation = orient;
        }

        /// <summary>
        /// Registers the body and its skin with the current physics system.
        /// </summary>
        public void EnableBody()
        {
            PhysicsSystem.CurrentPhysicsSystem.AddBody(this);
            if (CollisionSkin != null)
                PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.AddCollisionSkin(CollisionSkin);
        }

        public void DisableBody()
        {
            PhysicsSystem.CurrentPhysicsSystem.RemoveBody(this);
            if (CollisionSkin != null)
                PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.RemoveCollisionSkin(CollisionSkin);
        }

        public bool IsActive
        {
            get { return _active; }
        }

        public void SetActive()
        {
            _active = true;
        }

        public void SetInactive()
        {
            _active = false;
        }

        /// <summary>
        /// Freezing is not simulated: bodies stay as SetActive/SetInactive leave them.
        /// </summary>
        public void SetActivityThreshold(float velocity, float angularVelocity)
        {
        }

        public void SetDeactivationTime(float seconds)
        {
        }

        public void AddWorldForce(Vector3 force)
        {
            _force += force;
        }

        public void AddBodyForce(Vector3 force)
        {
            _force += Vector3.Transform(force, Orientation);
        }

        public void AddWorldTorque(Vector3 torque)
        {
            _torque += torque;
        }

        public void AddBodyTorque(Vector3 torque)
        {
            _torque += Vector3.Transform(torque, Orientation);
        }

        public void ClearForces()
        {
            _force = Vector3.Zero;
            _torque = Vector3.Zero;
        }

        public void ApplyWorldImpulse(Vector3 impulse)
        {
            Velocity += impulse / _mass;
        }

        /// <summary>
        /// An impulse at a world point away from the centre of mass also turns the body.
        /// </summary>
        public void ApplyWorldImpulse(Vector3 impulse, Vector3 point)
        {
            Velocity += impulse / _mass;
            ApplyWorldAngImpulse(Vector3.Cross(point - Position, impulse));
        }

        /// <summary>
        /// The same with the point given as an offset from the centre of mass.
        /// </summary>
        public void ApplyBodyWorldImpulse(Vector3 impulse, Vector3 offset)
        {
            ApplyWorldImpulse(impulse, Position + offset);
        }

        public void ApplyBodyImpulse(Vector3 impulse)
        {
            ApplyWorldImpulse(Vector3.Transform(impulse, Orientation));
        }

        public void ApplyWorldAngImpulse(Vector3 angImpulse)
        {
            AngularVelocity += ToWorldInvInertia(angImpulse);
        }

        public void ApplyBodyAngImpulse(Vector3 angImpulse)
        {
            ApplyWorldAngImpulse(Vector3.Transform(angImpulse, Orientation));
        }

        /// <summary>
        /// The world inverse inertia applied to a world vector.
        /// </summary>
        private Vector3 ToWorldInvInertia(Vector3 v)
        {
            Vector3 local = Vector3.Transform(v, Matrix.Transpose(Orientation)) / _inertia;
            return Vector3.Transform(local, Orientation);
        }

        internal void Integrate(float dt, Vector3 gravity)
        {
            if (ApplyGravity)
                Velocity += gravity * dt;
            Velocity += _force * (dt / _mass);
            AngularVelocity += ToWorldInvInertia(_torque) * dt;

            Position += Velocity * dt;
            float angle = AngularVelocity.Length() * dt;
            if (angle > 0.0f)
            {
                Matrix turned = Orientation * Matrix.CreateFromAxisAngle(Vector3.Normalize(AngularVelocity), angle);
                // Kept orthonormal through a unit quaternion.
                Orientation = Matrix.CreateFromQuaternion(Quaternion.Normalize(Quaternion.CreateFromRotationMatrix(turned)));
            }
        }
    }

    public abstract class Controller
    {
        public abstract void UpdateController(float dt);

        public virtual void Reset()
        {
        }

        internal bool Enabled { get; set; }

        public bool IsControllerEnabled
        {
            get { return Enabled; }
        }

        /// <summary>
        /// Registers the controller with the current physics system.
        /// </summary>
        public void EnableController()
        {
            PhysicsSystem.CurrentPhysicsSystem.AddController(this);
        }

        public void DisableController()
        {
            PhysicsSystem.CurrentPhysicsSystem.RemoveController(this);
        }
    }

    /// <summary>
    /// Keeps a point of body 1 at an anchor fixed to body 0 (hinge axis, angle limits and damping
    /// are not simulated). It acts at the end of each step while both controller and hinge are
    /// enabled.
    /// </summary>
    public class HingeJoint : Controller
    {
        private Body _body0, _body1;
        private Vector3 _posRel0, _posRel1;
        private bool _hingeEnabled;

        /// <summary>
        /// hingePosRel0 is the anchor relative to body 0; body 1 is held where it is now
        /// relative to that anchor.
        /// </summary>
        public void Initialise(Body body0, Body body1, Vector3 hingeAxis, Vector3 hingePosRel0, float hingeHalfWidth,
            float hingeFwdAngle, float hingeBckAngle, float sidewaysSlack, float damping, bool limited, float friction0, float friction1)
        {
            _body0 = body0;
            _body1 = body1;
            _posRel0 = hingePosRel0;
            Vector3 anchor = body0.Position + Vector3.Transform(hingePosRel0, body0.Orientation);
            _posRel1 = Vector3.Transform(anchor - body1.Position, Matrix.Transpose(body1.Orientation));
        }

        public void EnableHinge()
        {
            _hingeEnabled = true;
        }

        public void DisableHinge()
        {
            _hingeEnabled = false;
        }

        public bool HingeEnabled
        {
            get { return _hingeEnabled; }
        }

        /// <summary>
        /// Lets the two bodies go for good.
        /// </summary>
        public void Break()
        {
            _hingeEnabled = false;
            _body0 = _body1 = null;
        }

        /// <summary>
        /// The anchor already carries the parent's motion to body 1.
        /// </summary>
        public void SetParentVelocity(Vector3 velocity)
        {
        }

        public override void UpdateController(float dt)
        {
            if (!_hingeEnabled || _body0 == null)
                return;

            _body0.SetActive();
            _body1.SetActive();
            float w0 = _body0.Moves ? 1.0f / _body0.Mass : 0.0f;
            float w1 = _body1.Moves ? 1.0f / _body1.Mass : 0.0f;
            if (w0 + w1 <= 0.0f || dt <= 0.0f)
                return;

            Vector3 error = _body0.Position + Vector3.Transform(_posRel0, _body0.Orientation)
                          - _body1.Position - Vector3.Transform(_posRel1, _body1.Orientation);
            Vector3 move0 = -error * (w0 / (w0 + w1));
            Vector3 move1 = error * (w1 / (w0 + w1));
            _body0.Position += move0;
            _body1.Position += move1;
            _body0.Velocity += move0 / dt;
            _body1.Velocity += move1 / dt;
        }
    }
}
