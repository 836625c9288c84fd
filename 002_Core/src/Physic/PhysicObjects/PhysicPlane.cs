/*
 * Wraps a plane's rigid body, built on the multi-primitive base with dynamic floors, and lets a
 * PlaneController built from a PlaneMoveSensor act on it. The controller is created and registered
 * on request and can be reset later. Until a controller exists, a reset does nothing. Forward
 * thrust is a horizontal world force along the Y Euler angle.
 */
using System;
using static Build.Assets.Logic.ArchetypePhysic;
using Build.Assets.Physic;
using Core.Physic.Controllers;
using JigLibX.Collision;
using JigLibX.Physics;
using Microsoft.Xna.Framework;

namespace Core.Physic.PhysicObjects
{
    public class PhysicPlane : PhysicMultiObject
    {
        /// <summary>
        /// Structures define parameters
        /// </summary>
        public struct MainParams
        {
            public float Mass;
        };


        #region Functions

        /// <summary>
        /// Default constructor
        /// </summary>
        public PhysicPlane(int id,PhysicGroup iGroup, PhysicGroup iIgnoreGroup, PhysicAsset physicInfo, Matrix transform, Vector3 position)
            : base(id,iGroup, iIgnoreGroup, physicInfo, transform, position,true)
        {
            // Stores this plane as the body's external data, so code holding only the body can get
            // back to it.
            Body.ExternalData = this;
            Skin.callbackFn += OnCollision;
            _phController = null;
        }


        /// <summary>
        /// Gets or sets current plane parameters
        /// </summary>
        public MainParams PlaneParams
        {
            get { return _planeParams; }
            // The value is only stored; unlike the helicopter's parameters, assigning it does not
            // change the body's mass.
            set { _planeParams = value; }
        }

        public void ResetController()
        {
            if (_phController != null)
                _phController.Reset();
        }

        public void CreateController(PlaneMoveSensor _sensor)
        {
            // The new controller is kept for ResetController and registered with the physics
            // system at once.
            _phController = new PlaneController(this, _sensor);
            PhysicManager.Instance.PhysicSystem.AddController(_phController);
        }

        public void AddForward(float p)
        {
            Vector3 accel = Vector3.Zero;
            accel.Y = 0;
            accel.X = (float)System.Math.Sin(_angley);
            // Heading 0 pushes along +Z and heading pi/2 along +X. Multiplying by mass makes p act
            // as an acceleration.
            accel.Z = (float)System.Math.Cos(_angley);

            Body.AddWorldForce(accel * Body.Mass * p);
            Body.SetActive();
        }

        public Body GetBody()
        {
            return Body;
        }

        internal bool OnCollision(CollisionSkin skin0, CollisionSkin skin1)
        {
            // Distinct skins are reported as colliding; a skin tested against itself is not.
            if (skin0 != skin1)
            {
                return true;
            }
            return false;

        }

        #endregion

        #region Members
        PlaneController _phController;
        private MainParams _planeParams;
        #endregion
    }
}
