/*
 * Drives a helicopter rigid body built on the multi-primitive base, with dynamic floors, and keeps
 * an optional hanging chain in step with it. Assigning the parameters sets the total mass and
 * rebuilds the chain. Position, matrix, collision and teardown calls reach the chain before the
 * body. Each Update first caches the pose and Euler angles. The forward and strafe helpers then
 * use that cached heading to push the body with world forces and wake it.
 */
using System;
using static Build.Assets.Logic.ArchetypePhysic;
using Build.Assets.Physic;
using Core.Physic.Controllers;
using Core.MathEx;
using JigLibX.Collision;
using JigLibX.Math;
using JigLibX.Physics;
using Microsoft.Xna.Framework;

namespace Core.Physic.PhysicObjects
{
    public class PhysicHelicopter : PhysicMultiObject
    {
        /// <summary>
        /// Structures define parameters
        /// </summary>
        public struct MainParams
        {
            /// <summary>
            /// Applied as the total mass, not a density, whenever the parameters are assigned.
            /// </summary>
            public float Mass;
            public float MaxSpeed;
            public int Capacity;
            public bool HaveRotor;
            public float PowerThrottle;
            public float AdjustPower;
            public float SpinPower;
            public float AdjustVerticalPower;
            public float MaxHeight;
            /// <summary>
            /// When true, assigning the parameters builds a new chain; when false, any existing
            /// chain is only removed.
            /// </summary>
            public bool HaveChain;
            /// <summary>
            /// Passed to CreateChain as its distance argument.
            /// </summary>
            public float ChainDistance;
        };


        #region Functions

        /// <summary>
        /// Default constructor
        /// </summary>
        public PhysicHelicopter(int id,PhysicGroup iGroup, PhysicGroup iIgnoreGroup, PhysicAsset physicInfo, Matrix transform, Vector3 position)
            : base(id,iGroup, iIgnoreGroup, physicInfo, transform, position,true)
        {
            // Stores this helicopter as the body's external data, so code holding only the body
            // can get back to it.
            Body.ExternalData = this;
            Body.ActiveCollisions = false;
            Skin.callbackFn += OnCollision;
            // An index stays -1 when no primitive name ends with the given text, and SetPropellers
            // then skips that propeller.
            _idxHelice1 = GetPrimitiveIndexByName("1Propeller");
            _idxHelice2 = GetPrimitiveIndexByName("2Propeller");
        }

        public override void Clear()
        {
            // The chain is unregistered and cleared before base.Clear removes this helicopter's
            // floors and the helicopter itself.
            if (_chain != null)
            {
                PhysicManager.Instance.RemoveObject(_chain);
                _chain.Clear();
                _chain = null;
            }
            base.Clear();
        }

        public MainParams HelicopterParams
        {
            get
            {
                return _helicopterParams;
            }
            set
            {
                _helicopterParams = value;

                // false selects a plain mass rather than a density, so Mass becomes the body's
                // total mass.
                SetMass(_helicopterParams.Mass, false);

                // A chain from earlier parameters goes first.
                if (_chain != null)
                {
                    PhysicManager.Instance.RemoveObject(_chain);
                    _chain.Clear();
                    _chain = null;
                }

                if (_helicopterParams.HaveChain)
                {
                    // The complement of the six listed groups, used as the chain's ignore mask.
                    PhysicGroup ignore =
                        ~(PhysicGroup.DroppedObject | PhysicGroup.Water| PhysicGroup.Character |PhysicGroup.Helicopter | PhysicGroup.StaticIgnore | PhysicGroup.PlayerObject);

                    // Each assignment with HaveChain set builds and registers a fresh chain of 7
                    // links at the current position, in place of the earlier one.
                    _chain = PhysicManager.Instance.CreateChain(7, PhysicGroup.HelicopterObject, ignore, this, value.ChainDistance, Position);
                    // Registering the chain makes it part of the simulation; Clear and the next
                    // assignment undo this.
                    PhysicManager.Instance.AddPhysicObject(_chain);
                }
            }
        }

        public HelicopterController CreateController(HelicopterMovements _physicController)
        {
            HelicopterController controller = new HelicopterController(this, _physicController);
            // The controller is registered with the physics system at once and also returned, so
            // the caller can keep or remove it.
            PhysicManager.Instance.PhysicSystem.AddController(controller);
            return controller;
        }

        public override bool ActiveCollision
        {
            get
            {
                return base.ActiveCollision;
            }
            set
            {
                // The chain follows the helicopter's collision switch, so both are turned on or
                // off together.
                if (_chain != null)
                    _chain.ActiveCollision = value;

                base.ActiveCollision = value;

            }
        }


        public override void Update()
        {
            // Caching the pose first means AddForward and AddStrafe use the heading read at the
            // start of the latest Update.
            UpdateParams();
            base.Update();
        }
        #endregion

        #region Members


        public ChainObject GetChain
        {
            get
            {
                return _chain;
            }
        }

        public void DropChain(bool bDrop)
        {
            if (_chain != null)
            {
                _chain.DropChain(bDrop);

                // When dropping, the chain is also moved to the helicopter's current position.
                if (bDrop)
                    _chain.SetPosition(Position);
            }
        }

        public void SetPropellers(float rpmFront, float rpmBack)
        {

            if (_idxHelice1 != -1)
            {
                float e, sr, dr;
                GetPropellerParams(rpmFront, out e, out sr, out dr);
                SetMaterial(_idxHelice1, e, sr, dr);
            }

            if (_idxHelice2 != -1)
            {
                float e, sr, dr;
                GetPropellerParams(rpmBack, out e, out sr, out dr);
                SetMaterial(_idxHelice2, e, sr, dr);
            }
        }

        private void GetRotorParams(int rpm, out float e, out float sr, out float dr)
        {
            e = 0.001f * rpm;
            sr = 0.5f;
            dr = 0.5f;
        }

        private void GetPropellerParams(float rpm, out float e, out float sr, out float dr)
        {
            // Elasticity grows linearly with rpm: 250 rpm gives 0.25 and 1000 rpm gives 1.0. Both
            // roughness values stay at 0.5.
            e = 0.001f * rpm;
            sr = 0.5f;
            dr = 0.5f;
        }

        public override void SetPosition(Vector3 pos)
        {
            // The chain is shifted by the helicopter's displacement, so their offset is kept.
            // Moving from (0,10,0) to (5,10,0) takes a chain at (0,4,0) to (5,4,0).
            Vector3 delt = pos - Position;
            if (_chain != null)
                _chain.SetPosition(_chain.Position + delt);

            base.SetPosition(pos);
        }

        public override void SetPosition(ref Vector3 pos)
        {
            // This overload sends the chain to pos itself rather than shifting it by the
            // displacement.
            if (_chain != null)
                _chain.SetPosition(ref pos);

            base.SetPosition(ref pos);
        }

        public override void SetMatrix(ref Matrix mat44)
        {
            // Only the translation reaches the chain; the chain's orientation is left as it is.
            if (_chain != null)
                _chain.SetPosition(mat44.Translation);

            base.SetMatrix(ref mat44);
        }

        internal void UpdateParams()
        {
            Matrix xform;
            // Forward, position and up come from one transform. The Euler angles come from the
            // body orientation, and the Y angle serves as the heading in AddForward and AddStrafe.
            GetXForm(out xform);
            _orientation = xform.Forward;
            _position = xform.Translation;
            _up = xform.Up;

            Body.Orientation.GetEulerAngles(out _anglex, out _angley, out _anglez);
        }

        internal void AddTurnAngle(float p, bool bWorld)
        {
            // The torque about Y is twenty times p, about world or body axes: p = 0.5 gives a
            // torque of 10.
            Vector3 torque = new Vector3(0, p * 20f, 0);
            if (bWorld)
                Body.AddWorldTorque(torque);
            else
                Body.AddBodyTorque(torque);

            // Marks the body active, so an inactive body takes part in the simulation again.
            Body.SetActive();
        }

        internal void Lift(float p, bool bWorld)
        {
            // Scaling by mass makes p act as an acceleration. For example, p = 9.8 on a body of
            // mass 2 gives an upward force of 19.6.
            Vector3 accel = Vector3.UnitY * Body.Mass * p;

            if (bWorld)
                Body.AddWorldForce(accel);
            else
                Body.AddBodyForce(accel);
            Body.SetActive();
        }

        internal void AddForward(float p)
        {
            Vector3 accel = Vector3.Zero;
            accel.Y = 0;
            // Heading 0 gives the direction (0,0,1) and heading pi/2 gives (1,0,0). The force
            // stays horizontal and is scaled by mass, so p acts as an acceleration.
            accel.X = (float)System.Math.Sin(_angley);
            accel.Z = (float)System.Math.Cos(_angley);

            Body.AddWorldForce(accel * Body.Mass * p);
            Body.SetActive();
        }

        internal void AddStrafe(float p)
        {
            Vector3 accel = Vector3.Zero;
            accel.Y = 0;
            // The direction is the forward direction turned a quarter turn: heading 0 gives
            // (-1,0,0) and heading pi/2 gives (0,0,1).
            accel.X = -(float)System.Math.Cos(_angley);
            accel.Z = (float)System.Math.Sin(_angley);

            Body.AddWorldForce(accel * Body.Mass * p);
            Body.SetActive();
        }

        internal bool OnCollision(CollisionSkin skin0, CollisionSkin skin1)
        {
            // Any pair of distinct skins is reported as colliding; only a skin tested against
            // itself returns false.
            if (skin0 != skin1)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Members
        private MainParams _helicopterParams;

        /// <summary>
        /// These three are refreshed from the body transform by UpdateParams on each Update.
        /// </summary>
        private Vector3 _position;
        private Vector3 _orientation;
        private Vector3 _up;

        /// <summary>
        /// Skin indices of the front and back propeller primitives, or -1 when the asset has none
        /// with that name.
        /// </summary>
        private int _idxHelice1, _idxHelice2;
        /// <summary>
        /// Null when there is no chain; every member that forwards to the chain checks this first.
        /// </summary>
        private ChainObject _chain;

        #endregion
    }
}
