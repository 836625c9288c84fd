/*
 * Holds helicopter control and state as public mutable fields with no behaviour of its own, read
 * and written directly by callers: rotor input, landing, cargo and rescue flags, wind vectors with
 * a timeout, throttle, turn, power adjustments and propeller damage values.
 */
using System;
using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Math;
using JigLibX.Geometry;
using Microsoft.Xna.Framework;


namespace Core.Physic.Controllers {
    internal class HelicopterChipBoxInput {
        public Vector2 Rotor;
        public bool LandingMode;
        public bool CanLanding;
        public bool TouchLand;
        public bool UpdateWithSensibleTouch;
        public bool CarryCargo, ModoRescue, ModoCargo;
        public Single WaterDepth;
        public Single MaxSpeed;
        public Single WindTimeout;
        public Single PropellerFrontDamage, PropellerBackDamage;
        
        public Vector3 WindBody, WindQueue;

        public bool HaveRotor;
        public Single EffectiveSuspend;
        public Single Throttle;
        public Single MaxAltitude;
        public Single AdjustPower;
        public Single AdjustVerticalPower;
        public Single SpinPower;
        public Single Turn;
        public Single MassCargo;
        public bool SensitiveRotor;

        public bool SimulationMode;
        public Vector3 Angles;

        /// <summary>
        /// Sets MaxSpeed and EffectiveSuspend to 1 and every other field it touches to zero, false
        /// or Vector3.Zero. HaveRotor, SensitiveRotor, UpdateWithSensibleTouch, SimulationMode,
        /// MaxAltitude, AdjustPower, AdjustVerticalPower, SpinPower and both propeller damage
        /// fields are not assigned here, so they keep the C# defaults of zero or false.
        /// </summary>
        public HelicopterChipBoxInput() {
            this.Rotor = Vector2.Zero;
            this.LandingMode = false;
            this.CanLanding = false;
            this.TouchLand = false;
            this.CarryCargo = false;
            this.ModoCargo = this.ModoRescue = false;
            this.MaxSpeed = 1.0f;
            this.WaterDepth = 0.0f;
            this.WindBody = this.WindQueue = Vector3.Zero;
            this.WindTimeout = 0;
            this.EffectiveSuspend = 1.0f;
            this.Angles = Vector3.Zero;
            this.Throttle = 0.0f;
            this.Turn = 0.0f;
            this.MassCargo = 0.0f;
        }
    }    
}
