/*
 * Models the player's ship as a multi-part physics body. The constructor links the body back to
 * this object, keeps the asset's first floor as the deck, and hooks a collision filter onto the
 * skin. CreateController attaches a ShipController to the shared physics system. Assigning
 * ShipParams applies the mass to the body, and AddForward pushes the ship along its current
 * heading.
 */
using System;
using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Math;
using JigLibX.Geometry;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Build.Assets.Logic;
using Build.Assets.Physic;
using Core.Physic.Controllers;
using PhysicFloorAssetList = System.Collections.Generic.List<Build.Assets.Physic.PhysicFloorAsset>;


namespace Core.Physic.PhysicObjects
{			
	/// <summary>
	/// класс игрока
	/// </summary>
    public class ShipObject : PhysicMultiObject
    {
        #region enums
        /// <summary>
        /// Only Mass reaches the body, through the ShipParams setter; MaxSpeed is just stored here.
        /// </summary>
        public struct MainParams
        {
            public float Mass;
            public float MaxSpeed;

        }
        #endregion

        #region fields
        private PhysicFloorAsset _floor;
        private MainParams _params;
        #endregion

        #region constructor

        public ShipObject(
            int id,
            Build.Assets.Logic.ArchetypePhysic.PhysicGroup iGroup,
            Build.Assets.Logic.ArchetypePhysic.PhysicGroup iIgnoreGroup,
            PhysicAsset physicInfo,
            Matrix transform,
            Vector3 position) : base(id, iGroup, iIgnoreGroup, physicInfo, transform, position, true)
        {
            // Code that finds this body through the physics system can read ExternalData to get
            // back to the ShipObject that owns it.
            Body.ExternalData = this; // делаем контекст физического тела
            
            // If the asset lists no floors, _floor stays null and Floor returns null.
            PhysicFloorAssetList list = physicInfo.Floors;
            // The ship's deck: its first floor.
            if (list.Count > 0)
                _floor = list[0];
            // The ship's skin is wired to OnCollision as soon as the ship is built.
            Skin.callbackFn += new CollisionCallbackFn(OnCollision);
        }
 
        public ShipController CreateController(ShipMovements _sensor)
        {
            ShipController controller = new ShipController(this, _sensor);
            // The controller is added to the shared physics system as well as returned to the
            // caller.
            PhysicManager.Instance.PhysicSystem.AddController(controller);
            return controller;
        }

        #endregion

        #region props
        /// <summary>
        /// параметры игрока
        /// </summary>
        public MainParams ShipParams
        {
            get
            {
                return _params;
            }
            set
            {
                _params = value;
                // The setter is the only path that changes the mass. Because MainParams is a
                // struct, editing a field of the value that was read does not call SetMass; assign
                // the whole struct back.
                SetMass (_params.Mass, false);
            }
        }
		/// <summary>
		/// пол
		/// </summary>
        public PhysicFloorAsset Floor { get { return _floor; } }
        #endregion

        #region public
        /// <summary>
        /// продвижение вперёд
        /// </summary>
        /// <param name="p"></param>
        public void AddForward(float p)
        {
            Vector3 dir = Vector3.Zero;
            dir.Y = 0;
            // Heading 0 gives dir (0, 0, 1), and heading π/2 gives (1, 0, 0). The vector always
            // has length 1.
            dir.X = (float)System.Math.Sin(_angley);
            dir.Z = (float)System.Math.Cos(_angley);
            // The force is scaled by mass, so the acceleration equals p whatever the ship weighs.
            Body.AddWorldForce(dir * Body.Mass * p);
            // Marks the body active so the push takes effect even if the body had gone to rest.
            Body.SetActive();
        }

        public Body GetBody()
        {
            return Body;
        }


        #endregion

        #region CollisionHandle
        internal bool OnCollision(
            CollisionSkin skin0,
            CollisionSkin skin1)
        {
            // Returns false only when a skin is paired with itself; any two different skins return
            // true.
            if (skin0 != skin1) return true;
            return false;
        }
        #endregion
    }
}
