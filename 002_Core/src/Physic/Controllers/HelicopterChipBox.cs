/*
 * Turns a helicopter's control inputs into impulses on its JigLibX body once per Update, and also
 * damps the body's velocities directly. Update first gathers state (wrapped Euler angles, speed
 * ratios, cached orientation vectors and the wanted travel direction), then refreshes the water
 * factor, yaw targets, wanted and actual rotor axes and lift. After that, UpdateForces fills the
 * four output vectors and UpdateBrakes scales the body's velocities. The helpers share results
 * through private fields, so their call order matters: UpdateSpin reads rotor vectors left by the
 * previous frame's UpdateRotor, while the force helpers read values computed earlier in the same
 * Update. The outputs are then scaled by a cargo mass penalty and applied as linear and angular
 * impulses. Callers drive it through the object returned by Input, into which Update writes the
 * current angles and in which UpdateWind clears the wind timeout.
 */
using System;
using System.Linq;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using Microsoft.Xna.Framework;

using Core.Physic.PhysicObjects;
using Core.MathEx;

namespace Core.Physic.Controllers
{
    internal class HelicopterChipBox : ControllerChipBox
    {
        private PhysicHelicopter _physicObj;
        private HelicopterChipBoxInput _input;
        private ChipBoxOutput _output;

        /// <summary>
        /// Wanted rotor axis: UnitY tilted by the control pitch and roll and turned to the current
        /// heading, with positive pitch reduced at speed; it sets the lift share, the stabilizer
        /// target and the low-speed yaw target.
        /// </summary>
        private Vector3 _rotorWanted;
        /// <summary>
        /// Same tilt without the speed reduction; throttle-up lift and auto-sustentation forces
        /// push along this direction.
        /// </summary>
        private Vector3 _rotorEffectiveWanted;
        /// <summary>
        /// Actual rotor axis (the body's up vector), captured at the end of UpdateRotor, so
        /// UpdateSpin in the next Update reads the previous frame's value.
        /// </summary>
        private Vector3 _rotorNow;
        private Vector3 _orientationBack;
        private Vector3 _orientationUp;
        private Vector3 _vectorDirWanted;

        /// <summary>
        /// Dot of the wanted travel direction with the normalized velocity, 0 with no stick input;
        /// a negative value means moving against the stick, which triggers the stop brake in
        /// UpdateBrakes.
        /// </summary>
        private float _fDotDirWanted_Velocity;
        /// <summary>
        /// Yaw drive from the turn input set by UpdateSpin, or a constant 2 when one propeller is
        /// destroyed.
        /// </summary>
        private float _fRealRotorValue;
        /// <summary>
        /// Signed yaw error between the nose heading and its target heading, already scaled by
        /// UpdateSpin's multiply factor.
        /// </summary>
        private float _angleNose2Forward;
        private float _fSustentation;
        private float _fLinearSpeedSq;
        private float _fSpeed_XZ_Sq;
        /// <summary>
        /// Squared speed over squared MaxSpeed, capped at 1; many brakes and forces scale by it.
        /// </summary>
        private float _fFactorSpeed;
        /// <summary>
        /// Share of vertical lift removed while climbing, computed in UpdateRotor.
        /// </summary>
        private float _fStrengRotor;
        private float _fMassCargoPenalty;
        /// <summary>
        /// Immersion level in 0..1 kept across frames; it scales down throttle lift and enables
        /// UpdateWaterForces.
        /// </summary>
        private float _fWaterFactor;
        /// <summary>
        /// Wind countdown latched from Input.WindTimeout and decremented by UpdateWind.
        /// </summary>
        private float _fWindTimeOut;

        /// <summary>
        /// Fed by UpdateStabilizerForces each call with the actual rotor axis as the current value
        /// and the wanted axis as the target.
        /// </summary>
        private PIDVector3 _rotorPID;

        public HelicopterChipBox(PhysicHelicopter po)
        {
            _physicObj = po;
            _rotorPID = new PIDVector3(0.7f, 0.3f, 0.6f);
            _input = new HelicopterChipBoxInput();

            _output.ForceAngularBody = Vector3.Zero;
            _output.ForceAngularWorld = Vector3.Zero;
            _output.ForceBody = Vector3.Zero;
            _output.ForceWorld = Vector3.Zero;

            // Immersion and the wind countdown carry over between Update calls, so they must start
            // at zero here.
            _fWindTimeOut = 0;
            _fWaterFactor = 0;
        }

        /// <summary>
        /// Returns the live input object: callers set controls on it, while Update writes Angles
        /// back into it and UpdateWind clears WindTimeout.
        /// </summary>
        public HelicopterChipBoxInput Input
        {
            get { return _input; }
        }

        public void Update(float dt)
        {
            // Angles are wrapped to 0..2π so range checks such as the 3.14..2π pitch test in
            // UpdateThrottleUpForces compare consistent values.
            _physicObj.GetEulerAngles(ref _input.Angles);
            MathExtension.NormalizeRadian02Pi(ref _input.Angles);

            // Several helpers accumulate into the outputs with +=, so they must start from zero
            // every frame.
            _output.ForceWorld = Vector3.Zero;
            _output.ForceBody = Vector3.Zero;
            _output.ForceAngularWorld = Vector3.Zero;
            _output.ForceAngularBody = Vector3.Zero;

            _fLinearSpeedSq = _physicObj.Body.Velocity.LengthSquared();
            _fSpeed_XZ_Sq = new Vector3(_physicObj.Body.Velocity.X, 0, _physicObj.Body.Velocity.Z).LengthSquared();

            // Example: speed 20 with MaxSpeed 40 gives 400/1600 = 0.25; any speed at or above
            // MaxSpeed gives 1.
            _fFactorSpeed = _fLinearSpeedSq / (_input.MaxSpeed * _input.MaxSpeed);
            _fFactorSpeed = Math.Min(_fFactorSpeed, 1.0f);

            // MassCargo 0 gives 1.0 and MassCargo 1 gives 0.8, so a full load cuts every output
            // impulse by a fifth; the value is not clamped.
            _fMassCargoPenalty = 0.8f + 0.2f * (1 - _input.MassCargo);

            Matrix orientation = _physicObj.Body.Orientation;
            _orientationBack = orientation.Backward;
            _orientationUp = orientation.Up;

            _fDotDirWanted_Velocity = UpdateDirWanted(out _vectorDirWanted);

            // UpdateSpin runs before UpdateRotor and therefore uses last frame's rotor vectors,
            // while UpdateSustentation needs the _rotorWanted that UpdateRotor has just produced.
            UpdateWaterFactor(dt);
            UpdateSpin(dt);
            UpdateRotor(dt);
            UpdateSustentation();
            // Forces and brakes receive a constant 2.0 as their time step rather than the frame
            // dt, so their strength per call does not depend on frame rate.
            UpdateForces(2.0f);

            // Only the output impulses are penalized; the velocity scaling inside UpdateBrakes and
            // the water boost impulse are not.
            _output.ForceWorld *= _fMassCargoPenalty;
            _output.ForceBody *= _fMassCargoPenalty;
            _output.ForceAngularBody *= _fMassCargoPenalty;
            _output.ForceAngularWorld *= _fMassCargoPenalty;

            // Each output is applied only when its squared length exceeds 0.01.
            if (_output.ForceWorld.LengthSquared() > 0.01f)
                _physicObj.Body.ApplyWorldImpulse(_output.ForceWorld);

            if (_output.ForceBody.LengthSquared() > 0.01f)
                _physicObj.Body.ApplyBodyWorldImpulse(_output.ForceBody, Vector3.Zero);

            if (_output.ForceAngularBody.LengthSquared() > 0.01f)
                _physicObj.Body.ApplyBodyAngImpulse(_output.ForceAngularBody);

            if (_output.ForceAngularWorld.LengthSquared() > 0.01f)
                _physicObj.Body.ApplyWorldAngImpulse(_output.ForceAngularWorld);
        }

        /// <summary>
        /// Builds a world-space unit direction from the stick, where each axis counts only beyond a
        /// ±0.02 dead zone; positive Y input maps to +Z and positive X input to -X in body space.
        /// Example: Rotor (0.5, 0.5) gives (-1,0,1), normalized to about (-0.707,0,0.707), then
        /// rotated by the body transform.
        /// </summary>
        private float UpdateDirWanted(out Vector3 dirWanted)
        {
            Vector3 dirForward;
            if (_input.Rotor.Y > 0.02f)
                dirForward = Vector3.UnitZ;
            else if (_input.Rotor.Y < -0.02f)
                dirForward = -Vector3.UnitZ;
            else
                dirForward = Vector3.Zero;

            Vector3 dirSide;
            if (_input.Rotor.X > 0.02f)
                dirSide = -Vector3.UnitX;
            else if (_input.Rotor.X < -0.02f)
                dirSide = Vector3.UnitX;
            else
                dirSide = Vector3.Zero;

            dirWanted = dirForward + dirSide;

            float lengthSq = dirWanted.LengthSquared();
            if (lengthSq > 0.01f)
            {
                dirWanted.Normalize();
                _physicObj.GetXForm(out Matrix wm);
                // Translation is cleared so the transform only rotates the direction.
                wm.Translation = Vector3.Zero;
                Vector3.Transform(ref dirWanted, ref wm, out dirWanted);
            }

            // Velocity is normalized only when not tiny, so the result is a cosine in -1..1 while
            // moving and close to 0 when almost still.
            var velocity = _physicObj.Velocity;
            if (velocity.LengthSquared() > 0.01f)
                velocity.Normalize();

            Vector3.Dot(ref dirWanted, ref velocity, out float dot);

            return dot;
        }

        /// <summary>
        /// With dt at 1/60 the decelerator is 0.997, so depth 0.5 adds about 0.374 per call and
        /// reaches the clamp of 1 in three calls; leaving the water subtracts 0.997, which drops
        /// the factor from 1 to 0 within two calls.
        /// </summary>
        private void UpdateWaterFactor(float dt)
        {
            float frameRateFactor = System.Math.Max(0.002f, dt);
            const float Decelerate = 0.003f;
            const float TargetFrameRate = 0.016666f;
            const float StandarDecelerator = 1.0f;
            float decelerator = StandarDecelerator - Decelerate * (frameRateFactor / TargetFrameRate);

            if (_input.WaterDepth > 0.0f)
                _fWaterFactor += _input.WaterDepth * decelerator * 0.75f;
            else
                _fWaterFactor -= decelerator;

            _fWaterFactor = MathHelper.Clamp(_fWaterFactor, 0, 1);
        }

        /// <summary>
        /// Scales the body's velocities directly instead of writing outputs, so these changes take
        /// effect before this frame's impulses are applied. Here dt is the fixed 2.0, so
        /// decelerator is 0.996 in simulation mode and 0.992 otherwise, and roll is 0.94.
        /// </summary>
        private void UpdateBrakes(float dt, float fInputThrottle)
        {
            var modo = GetAdjustModeFactor();


            // Deceletarion due air resistance
            float decelerator;
            if (_input.SimulationMode)
                decelerator = 1 - 0.002f * dt;
            else
                decelerator = 1 - 0.004f * dt;

            float roll = 1 - 0.03f * dt;

            const float RealMassFactor = 0.04f;

            // Outside landing mode, spin keeps 1 - 0.04*2 = 0.92 per call.
            if (!_input.LandingMode)
                _physicObj.Body.AngularVelocity *= 1.0f - RealMassFactor * dt;


            // At or near top speed for the current mode, all velocity is scaled by roll; rescue
            // lowers the threshold to 0.396 and cargo to 0.594.
            if (_fFactorSpeed >= 0.99f * modo)
                _physicObj.Body.Velocity *= roll;

            bool bDirecting = MathHelper.Distance(_input.Rotor.X, 0) > 0.02f || MathHelper.Distance(_input.Rotor.Y, 0) > 0.02f;

            // Vertical counter-braking applies when the throttle opposes a vertical speed beyond
            // 10: pushing down while climbing or up while falling.
            var vertical = (fInputThrottle < -0.1f && _physicObj.Body.Velocity.Y > 10f) || (fInputThrottle > 0.1f && _physicObj.Body.Velocity.Y < -10f);

            if (vertical)
            {
                if (_input.SimulationMode)
                    _physicObj.Body.Velocity *= new Vector3(1f, decelerator, 1f);
                else
                    _physicObj.Body.Velocity *= new Vector3(1f, decelerator - 0.01f, 1f);
            }

            // World speed limit
            if (Math.Abs(_physicObj.Body.Velocity.Y) > _input.MaxSpeed * 0.35f)
                _physicObj.Body.Velocity *= new Vector3(1.0f, roll - 0.05f / dt, 1.0f);

            // Drag grows with speed and fades with throttle: fRealMassFactor peaks at 0.01 with no
            // throttle and is 0 from |throttle| 0.5 upward, while the hook term adds
            // lift-dependent drag at low speed, scaled by the squared mode factor. Example:
            // throttle 0, full speed and no lift give 1.02*0.01 = 0.0102, so velocity keeps
            // 0.9898.
            float fMaxWeight = 1.02f;
            float fRealMassFactor = 0.01f * Math.Max(0, (0.5f - Math.Abs(fInputThrottle))) * 2.0f;
            float fDeceleratorFactor = fMaxWeight * _fFactorSpeed * _fFactorSpeed * fRealMassFactor;
            float fRealHookFactor = 0.003f * _fSustentation * (1 - _fFactorSpeed);
            float fRealDestacFactor = fDeceleratorFactor + fRealHookFactor * (modo * modo);


            float fFactorVelocity = 1 - fRealDestacFactor;

            float idleDampXZ = 1.0f;
            float idleDampY = 1.0f;


            // Idle damping of 0.992 applies only for horizontal speeds between about 0.71 and 20
            // with cargo, or about 15.8 without; horizontal axes damp when the stick is centered,
            // and the vertical axis when throttle is near zero.
            float maxSpeedSq;
            maxSpeedSq = _input.CarryCargo ? 400.0f : 250.0f;
            if (_fSpeed_XZ_Sq < maxSpeedSq)
            {
                if (_fSpeed_XZ_Sq > 0.05f * 10f)
                {


                    if (!bDirecting)
                        idleDampXZ = 0.992f;

                    if (MathHelper.Distance(fInputThrottle, 0) < 0.1f)
                        idleDampY = 0.992f;

                }
            }

            _physicObj.Body.Velocity *= new Vector3(fFactorVelocity * idleDampXZ, fFactorVelocity * idleDampY, fFactorVelocity * idleDampXZ);

            // Deceleration by weakness autonomy in speed
            if (_fSustentation < 0.6f)
            {
                // Loose autorecover ability
                if (_fLinearSpeedSq > 100)
                {
                    // With lift below 0.6 and speed above 10, horizontal speed also bleeds by the
                    // air decelerator.
                    _physicObj.Body.Velocity *= new Vector3(decelerator, 1.0f, decelerator);
                }
            }


            // The stop brake runs in cargo mode, or in arcade mode when speed squared is under 200
            // or the motion is clearly against the stick. Within that, it acts only when moving
            // against the wanted direction or when all controls are centered.
            if (_input.ModoCargo || (!_input.SimulationMode && (_fLinearSpeedSq < 200.0f || _fDotDirWanted_Velocity < -0.4f)))
            {
                // Avoid going far from STOP position when you release rotor
                if (_fDotDirWanted_Velocity < -0.01f || ((!bDirecting && MathHelper.Distance(fInputThrottle, 0) < 0.02f)))
                {
                    // Keeps 1 - max(0.01, 0.05*speed factor), which is 0.99 when slow and 0.95 at
                    // full speed; carrying cargo halves the loss, so 0.95 becomes 0.975, and
                    // rotation is slowed by the same amount.
                    float brake = 1 - Math.Max(0.01f, 0.01f * _fFactorSpeed * 5);
                    if (_input.CarryCargo)
                        brake += (1 - brake) * 0.50f;

                    Vector3 breakFactorVec = new Vector3(brake, brake, brake);

                    _physicObj.Body.Velocity *= breakFactorVec;
                    _physicObj.Body.AngularVelocity *= breakFactorVec;
                }
            }

            // While climbing with stick input, vertical speed is trimmed by up to 5 percent, and
            // at low speed the stick share is cut by up to 0.5. Example: full stick at speed
            // factor 0 gives 1.0 - 0.5 = 0.5 and keeps 0.975; from speed factor 0.25 up, full
            // stick keeps 0.95.
            if (_physicObj.Velocity.Y > 0)
            {
                const float RealVertFactor = 0.050f;

                float realFactorX = Math.Min(1.0f, Math.Max(Math.Abs(_input.Rotor.X),
                                                            (Math.Abs(_input.Rotor.Y))) * 1.5f);

                realFactorX = Math.Max(0, realFactorX - 0.5f * Math.Max(0, 1 - (_fFactorSpeed * 4)));

                Vector3 fVecSusFactor = new Vector3(1.0f, 1 - realFactorX * RealVertFactor, 1.0f);

                _physicObj.Body.Velocity *= fVecSusFactor;
            }
        }

        /// <summary>
        /// The lift share is the squared vertical part of the wanted rotor axis times
        /// EffectiveSuspend: a level axis gives all of EffectiveSuspend, and a 30 degree tilt gives
        /// cos² = 0.75 of it.
        /// </summary>
        private void UpdateSustentation()
        {
            // Wanted Fac Sus depends on _rotorWanted.
            _fSustentation = _rotorWanted.Y * _rotorWanted.Y;
            _fSustentation *= _input.EffectiveSuspend;
        }

        /// <summary>
        /// Chooses between ground pressure and the flight forces, then runs water forces when
        /// immersed and always runs the brakes last. Ground and throttle-up forces overwrite their
        /// output with =, UpdateSpinForces overwrites ForceAngularBody, UpdateLimitAltitude
        /// replaces Y parts, and the remaining helpers add with +=.
        /// </summary>
        private void UpdateForces(float dt)
        {
            var speedSq = _physicObj.Velocity.LengthSquared();

            // Update Dir module:
            float fRealThrottle = _input.Throttle;
            // With sensible touch the throttle is quartered and pulled down by 3 per unit the
            // rotor leans from vertical, with a floor of -1. Example: throttle 1 with up.Y 0.9
            // gives 0.25 - 0.3 = -0.05.
            if (_input.UpdateWithSensibleTouch)
            {
                fRealThrottle = Math.Max(-1, _input.Throttle * 0.25f - 3f * Math.Max(0, 1 - _rotorNow.Y));
            }

            // Ground mode needs contact, a nearly level body (up.Y above 0.9) and no positive
            // throttle.
            if (_input.TouchLand && _rotorNow.Y > 0.90f && fRealThrottle <= 0.01f)
            {
                UpdateInGroundForces(fRealThrottle, dt);
            }
            else
            {
                // Compute forces TRASLATION
                if (fRealThrottle != 0)
                    if (fRealThrottle > 0)
                        UpdateThrottleUpForces(fRealThrottle, dt);
                    else
                        if (!_input.TouchLand)
                            UpdateThrottleDownForces(fRealThrottle, dt);

                // Runs after the throttle forces, so its Y values replace theirs above the
                // ceiling.
                UpdateLimitAltitude();

                // Updata AUTO SUSTENTION FORCES
                if (!_input.UpdateWithSensibleTouch)
                    UpdateAutoSustentationForces(dt);

                // UPdate Auto Nose
                UpdateSpinForces(dt);

                if (!_input.UpdateWithSensibleTouch)
                    UpdateStabilizerForces(dt);

                UpdateWind(dt);
            }

            if (_fWaterFactor > 0)
                UpdateWaterForces(dt);
            // The brakes receive the adjusted throttle, so in sensible-touch mode tilting also
            // counts as throttle there.
            UpdateBrakes(dt, fRealThrottle);
        }

        private void UpdateLimitAltitude()
        {
            // Above MaxAltitude while still rising, both the body and world Y outputs are replaced
            // by a pull proportional to the overshoot and the mass. Example: 10 units over with
            // mass 100 gives -1 for each.
            if (_physicObj.Position.Y >= _input.MaxAltitude && _physicObj.Velocity.Y > 0)
            {
                _output.ForceBody.Y = (_physicObj.Position.Y - _input.MaxAltitude) * _physicObj.Body.Mass * -0.001f;
                _output.ForceWorld.Y = (_physicObj.Position.Y - _input.MaxAltitude) * _physicObj.Body.Mass * -0.001f;
            }
        }
        private void UpdateWind(float dt)
        {
            // A nonzero WindTimeout on the input is moved into the private countdown and cleared,
            // so one request starts one gust. The countdown drops by dt, which is the fixed 2.0,
            // before each push, so a timeout of 10 pushes in five calls.
            if (_input.WindTimeout != 0)
            {
                _fWindTimeOut = _input.WindTimeout;
                _input.WindTimeout = 0;
            }

            if (_fWindTimeOut > 0)
            {
                _fWindTimeOut -= dt;
                var fRealWindPower = _input.WindBody * _physicObj.Body.Mass * 2.5f;
                _output.ForceWorld += fRealWindPower;

                var fRealWindRotPower = _input.WindQueue * _physicObj.Body.Mass * 2.5f;
                _output.ForceAngularWorld += fRealWindRotPower;

            }
        }

        private void UpdateWaterForces(float dt)
        {
            // Applies only below a sink point that moves from -2.5 at speed factor 0 up to 0 once
            // the speed factor reaches 0.03. Damping grows with depth times floatFactor and is
            // capped at 0.5, so at speed factor 0 there is none. Example: y -5 at speed factor
            // 0.03 gives deepness 5 and damping 0.1, so velocity keeps 0.9.
            bool enableBoostHeli = true;
            float floatFactor = (_fFactorSpeed) / 0.03f;
            float maxSinkPoint = Math.Min(0, -2.5f + 2.5f * floatFactor);

            if (_physicObj.Body.Position.Y < maxSinkPoint)
            {
                float deepness = -_physicObj.Body.Position.Y * floatFactor;
                float amortiguador = Math.Min(0.020f * deepness, 0.5f);
                if (Math.Abs(_physicObj.Body.Velocity.X) > 0 ||
                    Math.Abs(_physicObj.Body.Velocity.Z) > 0)
                    _physicObj.Body.Velocity *= (1 - amortiguador);

                if (Math.Abs(_physicObj.Body.AngularVelocity.X) > 0.1f ||
                    Math.Abs(_physicObj.Body.AngularVelocity.Y) > 0.1f ||
                    Math.Abs(_physicObj.Body.AngularVelocity.Z) > 0.1f)
                    _physicObj.Body.AngularVelocity *= (1 - amortiguador);

                // The upward push goes to the body at once rather than through the outputs, so the
                // cargo penalty does not scale it; with dt 2 it is 0.2 times the mass.
                if (enableBoostHeli && _physicObj.Body.Velocity.Y < 1)
                {
                    Vector3 upForce = Vector3.UnitY * _physicObj.Body.Mass * 0.1f * dt;
                    _physicObj.Body.ApplyBodyWorldImpulse(upForce, Vector3.Zero);
                }
            }
        }

        private void UpdateStabilizerForces(float dt)
        {
            // The stabilizer works only while both propellers are under half damage.
            bool haveRotor = (_input.PropellerFrontDamage < 0.5f) && (_input.PropellerBackDamage < 0.5f);

            //Stabilizer
            if (haveRotor)
            {
                _rotorPID.SetNowValue(_rotorNow);
                _rotorPID.SetWantedValue(_rotorWanted);
                _rotorPID.Update();
                _rotorPID.GetValue(out Vector3 vRot);

                vRot *= _physicObj.Body.Mass * dt * 0.85f;

                // The mapping (Z, 0, -X) equals UnitY crossed with the PID output, which turns a
                // tilt correction into torque about the horizontal axis perpendicular to it.
                _output.ForceAngularWorld += new Vector3(vRot.Z, 0, -vRot.X) * _input.AdjustPower;
            }
        }

        private void UpdateSpinForces(float dt)
        {
            // A body-space term turns the nose by _angleNose2Forward and replaces
            // ForceAngularBody. A world-space term from the turn input is added only while
            // horizontal speed squared is under 4225, and its spin power falls by 3 per unit of
            // speed factor.
            var modo = GetAdjustModeFactor();
            var fVecIn = Vector3.Zero;
            var fVecOut = Vector3.Zero;

            // ROT 2 angle spin
            if (_angleNose2Forward != 0)
            {
                fVecIn = Vector3.UnitY * _angleNose2Forward * _physicObj.Body.Mass * 0.7f * _input.AdjustPower * modo; ;
            }

            // AUTO SPIN FORCES
            if (_fRealRotorValue != 0)
            {
                Vector3 velocity = _physicObj.Body.Velocity;
                velocity.Y = 0;
                if (velocity.LengthSquared() < VelocitySqAtAutoNose)
                {
                    fVecOut = Vector3.UnitY * _fRealRotorValue * _physicObj.Body.Mass * _input.AdjustPower * Math.Max(0, _input.SpinPower - _fFactorSpeed * 3);
                }
            }

            // Reduce forces if cargoing , not apply angular consecuences.
            if (_input.CarryCargo)
            {
                // Cargo keeps 70 percent of both yaw terms.
                fVecIn *= 0.7f;
                fVecOut *= 0.7f;
            }

            _output.ForceAngularBody = dt * fVecIn;
            _output.ForceAngularWorld += dt * fVecOut;
        }

        private float GetAdjustModeFactor()
        {
            float modo;
            // Rescue takes precedence over cargo when both flags are set.
            if (_input.ModoRescue)
                modo = 0.4f;
            else if (_input.ModoCargo)
                modo = 0.6f;
            else
                modo = 1.0f;
            return modo;
        }

        private void UpdateInGroundForces(float fInputThrottle, float dt)
        {
            // Replaces the world output with a downward push that holds the body on the ground,
            // twice as strong in landing mode: with dt 2 and mass 100 that is -40 versus -20.
            if (_input.LandingMode)
                _output.ForceWorld =
                    Vector3.UnitY * _physicObj.Body.Mass * -0.2f * dt;
            else
                _output.ForceWorld =
                    Vector3.UnitY * _physicObj.Body.Mass * -0.1f * dt;
        }

        private void UpdateThrottleUpForces(float fInputThrottle, float dt)
        {
            Vector3 fVecIn;
            float fFactorSust = 1.0f;
            // Lift along the effective rotor axis is weakened by up to half at top speed and
            // scaled by throttle. Example: level, throttle 1, speed factor 0, no cargo, simulation
            // mode and adjust powers of 1 give 0.3*1000 = 300, then 300*0.5*dt 2 = 300 on Y.
            fVecIn = _rotorEffectiveWanted * (1 - _fFactorSpeed * 0.5f);
            fVecIn *= fInputThrottle * 0.3f;

            // Reduce partial sustentation when ascend to make it easy attempt
            // and rapid, whitout vel maintain para long times.
            if (_physicObj.Body.Velocity.Y > 0)
                fVecIn.Y *= (1.0f - _fStrengRotor);


            // Sim or arcade mode changes fator ascend...

            if (_input.CarryCargo)
            {
                // Cargo replaces the 1000 gain with 200 vertically and 400 (simulation) or 500
                // horizontally.
                float xzModifier;

                if (_input.SimulationMode)
                {
                    xzModifier = 400;
                    fVecIn *= new Vector3(xzModifier, 200, xzModifier);
                }
                else
                {
                    xzModifier = 500;
                    fVecIn *= new Vector3(xzModifier, 200, xzModifier);
                }
            }
            else
            {
                fVecIn *= 1000f;

                // Give more "nervios" to non simulation mode!
                if (!_input.SimulationMode)
                {
                    fVecIn = new Vector3(fVecIn.X * 2.5f, fVecIn.Y, fVecIn.Z * 2.5f);
                }
            }

            //  Reduce up force if water factor apply.
            fVecIn *= (1 - _fWaterFactor);

            var vecLat = Vector3.Zero;

            // Extra lift along body up applies when the stick is pulled back, the pitch angle lies
            // in 3.14..2π, and either cargo is carried or horizontal speed exceeds 50.
            if (_input.Rotor.Y < 0 && _input.Angles.X >= 3.14f && _input.Angles.X <= MathHelper.Pi * 2)
            {
                if (_input.CarryCargo || _fSpeed_XZ_Sq > 50.0f * 50.0f)
                {
                    const float LateralPowerFac = 6.0f;
                    Vector3 velocity = _physicObj.Velocity;
                    float velocityYaw = velocity.GetAngleY();
                    float dangle = velocityYaw.GetNearestDiffAngle02PI(_input.Angles.Y);

                    // |cos| of the heading difference is 1 when flying nose-first or tail-first
                    // and 0 when sliding sideways, so only lengthwise travel produces this lift.
                    float lateralPowerApply = (float)Math.Abs(Math.Cos(dangle));

                    float fastBoost = (_fSpeed_XZ_Sq * 0.85f).SqrtAprox();
                    vecLat = _orientationUp * fastBoost * LateralPowerFac * _input.AdjustVerticalPower * lateralPowerApply;

                    if (!_input.CarryCargo)
                    {
                        // Without cargo, the lift also grows with fastBoost and with how far the
                        // wanted rotor tilts from vertical, times 2.5.
                        const float reducher = 2.5f;
                        float localrot = (1.0f - _rotorWanted.Y) * reducher;
                        vecLat *= (fastBoost * 0.02f) * localrot;
                    }

                    fVecIn += vecLat;
                }
            }

            // Overwrites ForceBody from any earlier value this frame.
            _output.ForceBody = dt * (fVecIn * _input.AdjustPower * 0.5f * fFactorSust * (_input.AdjustVerticalPower));

            // Ya llega muy alto, dejalo caer poco a poco.
            if (_physicObj.Position.Y >= _input.MaxAltitude)
            {
                // At or above the ceiling no vertical lift is produced; UpdateLimitAltitude runs
                // next and may set a downward Y.
                _output.ForceBody.Y = 0;
                _output.ForceWorld.Y = 0;
            }
        }

        private void UpdateThrottleDownForces(float fInputThrottle, float dt)
        {
            Vector3 fVecIn;
            float vel = _physicObj.Body.Velocity.Y;
            // Throttle is negative here, so the push points down: throttle -1 with mass 100 gives
            // -35, which adds -70 with dt 2 and AdjustPower 1. It is halved with cargo while
            // vertical speed is between -5 and 0.5.
            fVecIn = Vector3.Up * _physicObj.Body.Mass * 0.5f * fInputThrottle * 0.7f;
            if (_input.CarryCargo && vel >= -5.0f && vel <= 0.5f)
            {
                fVecIn *= 0.5f;
            }

            _output.ForceWorld += dt * (fVecIn * (0.5f + _input.AdjustPower * 0.5f) * _input.AdjustVerticalPower);
        }

        // Easy holdo... goes to mid air whitouth damage...
        private void UpdateAutoSustentationForces(float dt)
        {
            // Update auto sustentation values:
            if (_fSustentation < 1)
            {
                // Adds a hover-assist push while lift is below 1. powerFactor is 0.5 at zero
                // throttle, rises to 1 at full down throttle, and is 0.5*throttle going up.
                // Example: lift 0.8 at zero throttle gives 0.2*0.5 = 0.1, so 0.03 times the mass
                // before dt.
                float powerFactor;

                if (_input.Throttle <= 0)
                    powerFactor = 0.5f + 0.5f * -_input.Throttle;
                else
                    powerFactor = 0.5f * _input.Throttle;


                float fAutoSFactor = (1.0f - _fSustentation) * powerFactor;

                // Vector down have standard power...
                var fVec = Vector3.Down + _rotorEffectiveWanted * _fSustentation;

                // The direction blends straight down with the effective rotor axis weighted by
                // lift, and the push is skipped if the two nearly cancel.
                if (fVec.LengthSquared() > 0.01f)
                {
                    fVec.Normalize();
                    var fVecSust = fVec * _physicObj.Body.Mass * 0.3f * fAutoSFactor;

                    // Sensible ROTOR!
                    if (_input.SimulationMode && _input.Rotor.Y > 0)
                        fVecSust *= 2 - _fSustentation;

                    // Stabilize by rotor! , avoid oscilate damage...

                    fVecSust += new Vector3(_rotorNow.X, 0, _rotorNow.Z) * _physicObj.Body.Mass * 0.3f;

                    // Capacity to anticipate...
                    if (!_input.CarryCargo)
                    {
                        // In rescue or cargo mode without a load and below speed 15, the
                        // horizontal assist, including the tilt correction, is five times
                        // stronger.
                        if (_physicObj.Body.Velocity.LengthSquared() <= 15.0f * 15.0f)
                        {
                            if (_input.ModoRescue || _input.ModoCargo)
                            {
                                fVecSust.X *= 5;
                                fVecSust.Z *= 5;
                            }
                        }
                    }

                    Vector3 fForceSust = fVecSust * dt;
                    // In arcade mode with throttle centered, only the horizontal assist is kept.
                    if (!_input.SimulationMode && MathHelper.Distance(_input.Throttle, 0) < 0.02f)
                        fForceSust.Y = 0;

                    _output.ForceWorld += fForceSust;
                }
            }
        }

        /// <summary>
        /// Put the head on auto follow mode.
        /// </summary>
        /// <param name="dt">delta time</param>
        private void UpdateSpin(float dt)
        {
            // Current forward.
            Vector3 vecCur = _physicObj.Body.Velocity;
            vecCur.Y = 0;
            float speedXZSq = vecCur.LengthSquared();

            _fRealRotorValue = 0;

            vecCur.Normalize();

            // Go forward nose.
            Vector3 fobeV = _orientationBack;
            fobeV.Y = 0;
            fobeV.Normalize();

            // Both angles are signed headings from +Z in radians, negative when the X component is
            // negative; velocity along +X gives π/2.
            float vecTarget = (float)System.Math.Acos(Vector3.Dot(vecCur, Vector3.UnitZ));
            if (vecCur.X < 0)
                vecTarget *= -1;

            float vecFobe = (float)System.Math.Acos(Vector3.Dot(fobeV, Vector3.UnitZ));
            if (fobeV.X < 0)
                vecFobe *= -1;

            // A sensitive rotor lowers the auto-nose speed threshold from 4225 to 600.
            bool bSense = _input.SensitiveRotor && speedXZSq > VelocityLowSqAtAutoNose;

            // Check if there's speed enough to go auto mode
            if (speedXZSq > VelocitySqAtAutoNose || bSense)
            {
                // When fast enough, the yaw error is the nearest difference between the heading of
                // the flattened backward vector and the travel heading.
                _angleNose2Forward = vecFobe.GetNearestDiffAngle02PI(vecTarget);
            }
            else
            {
                // In low speed, get angle desired.
                Vector2 vn = new Vector2(_rotorWanted.X, _rotorWanted.Z);
                if (vn.LengthSquared() > 0)
                {
                    float wantedYaw = _rotorWanted.GetAngleY();

                    const float Ref = 0.2f;

                    // When slow, the target is the heading of the wanted rotor tilt, limited to
                    // ±0.2 rad.
                    _angleNose2Forward = vecFobe.GetNearestDiffAngle02PI(wantedYaw);
                    _angleNose2Forward = MathHelper.Clamp(_angleNose2Forward, -Ref, Ref);
                }
                else
                {
                    // No angle to desired: no auto spin...
                    _angleNose2Forward = 0;
                }
            }

            float multiplyFactor;
            // Below the auto-nose threshold, the error counts only with positive throttle and
            // horizontal speed squared above 600, scaled by throttle; otherwise it is zeroed, so
            // under 600 the low-speed target has no effect.
            if (speedXZSq <= VelocitySqAtAutoNose && !bSense)
            {
                if (_input.Throttle > 0 && speedXZSq > VelocityLowSqAtAutoNose)
                    multiplyFactor = _input.Throttle;
                else
                    multiplyFactor = 0;
            }
            else
                multiplyFactor = 1;

            _angleNose2Forward *= multiplyFactor;

            // Turn authority fades linearly with the speed factor and reaches 0 at top speed.
            _fRealRotorValue = _input.Turn * (1 - _fFactorSpeed);

            // When the back propeller is destroyed and the front is not, or the front is
            // destroyed, the back is not and there is no rotor, yaw is forced to a constant 2
            // regardless of input.
            if ((_input.PropellerBackDamage >= 1.0f && _input.PropellerFrontDamage < 1.0f) ||
                (_input.PropellerFrontDamage >= 1.0f && _input.PropellerBackDamage < 1.0f && !_input.HaveRotor))
            {
                _fRealRotorValue = 2;
            }
            else
            {
                // Otherwise, a rotor tilted past up.Y 0.5 (last frame's value) loses yaw in
                // proportion to its tilt, and loses all yaw when upside down.
                if (_rotorNow.Y < 0.5f)
                    _fRealRotorValue *= Math.Max(0, _rotorNow.Y);
            }
        }
        private void UpdateRotor(float dt)
        {
            float pitch, pitchWanted;
            Vector2 pitchYaw;

            // Arcade mode scales stick input to 85 percent.
            if (_input.SimulationMode)
                pitchYaw = _input.Rotor;
            else
                pitchYaw = _input.Rotor * 0.85f;

            if (_input.ModoRescue || _input.ModoCargo)
            {
                if (_input.CarryCargo)
                {
                    // With cargo, tilt is limited by horizontal speed at 0.02 per unit, clamped to
                    // 0.15..0.35, and roll gets 1.6 times that. Example: speed 10 gives 0.2, so
                    // full stick gives roll 0.32 and pitch 0.2; this branch reads the raw Rotor,
                    // not the arcade-scaled value.
                    float velMod = _fSpeed_XZ_Sq.SqrtAprox();

                    const float PercentageEngineEffect = 0.35f;

                    float maxAlteration = Math.Max(0.15f, Math.Min(PercentageEngineEffect, 0.02f * velMod));

                    pitch = _input.Rotor.X * maxAlteration * 1.6f;
                    pitchWanted = _input.Rotor.Y * maxAlteration;
                }
                else
                {
                    // Without a load, rescue and cargo modes tilt at most 0.15.
                    pitch = pitchYaw.X * 0.15f;
                    pitchWanted = pitchYaw.Y * 0.15f;
                }
            }
            else
            {
                if (_input.SensitiveRotor)
                {
                    pitch = pitchYaw.X;
                    pitchWanted = pitchYaw.Y;
                }
                else
                {
                    // Cubing keeps the sign and softens small input: 0.5 becomes 0.125, while full
                    // stick stays 1.
                    pitch = pitchYaw.X * pitchYaw.X * pitchYaw.X;
                    pitchWanted = pitchYaw.Y * pitchYaw.Y * pitchYaw.Y;
                }
            }


            // srcPitch and srcAux keep the uncurved stick values and are used only for the
            // auxiliary clamp and _fStrengRotor.
            float srcPitch, srcAux;
            srcPitch = pitchYaw.X;
            srcAux = pitchYaw.Y;


            // Sustentation injuries...
            pitch *= _input.EffectiveSuspend;
            pitchWanted *= _input.EffectiveSuspend;
            srcPitch *= _input.EffectiveSuspend;
            srcAux *= _input.EffectiveSuspend;

            float auxNoseFactor;
            var v = _physicObj.Body.Velocity;
            v.Y = 0;

            // Above the auto-nose speed, the turn input times the speed factor is subtracted from
            // the roll angle.
            if (v.LengthSquared() > VelocitySqAtAutoNose)
                auxNoseFactor = _input.Turn * (_fFactorSpeed);
            else
                auxNoseFactor = 0;

            float clampedPitch = MathHelper.Clamp(pitch - auxNoseFactor, -1, 1);
            float clampedAuxPitch = MathHelper.Clamp(srcPitch - auxNoseFactor, -1, 1);

            // Rotor matrix wanted_.
            _rotorEffectiveWanted = Vector3.UnitY;
            // Pitch comes from pitchWanted and roll from clampedPitch, then the result is turned
            // by the current heading, giving the world-space thrust direction.
            Matrix rotMat = Matrix.CreateFromYawPitchRoll(0, pitchWanted, clampedPitch);
            Matrix headingMat = Matrix.CreateRotationY(_input.Angles.Y);
            rotMat *= headingMat;
            Vector3.Transform(ref _rotorEffectiveWanted, ref rotMat, out _rotorEffectiveWanted);

            // Wanted. this value is not used to real forces...
            float fSpeedFactorPitch;
            // For _rotorWanted, positive pitchWanted is cut to between 0.2 and 1 of itself as
            // speed rises (1 at standstill, 0.2 at top speed), while negative pitch is kept whole.
            if (pitchWanted < 0)
                fSpeedFactorPitch = 1;
            else
                fSpeedFactorPitch = 0.2f + 0.8f * (1 - _fFactorSpeed);

            _rotorWanted = Vector3.UnitY;
            rotMat = Matrix.CreateFromYawPitchRoll(0, pitchWanted * fSpeedFactorPitch, clampedPitch);
            rotMat *= headingMat;
            Vector3.Transform(ref _rotorWanted, ref rotMat, out _rotorWanted);

            // Reduce when going up for not speed up at the end of path.
            if (pitchWanted < 0)
            {
                // Negative pitch gives at least 0.5 of the stick share, halved, times the speed
                // factor, so 0.25..0.5 at top speed. Otherwise it is the stick share times the
                // speed factor, so full stick at top speed removes all climbing lift.
                _fStrengRotor = Math.Max(0.5f, Math.Max(Math.Abs(clampedAuxPitch), Math.Abs(srcAux))) * 0.5f * _fFactorSpeed;
            }
            else
            {
                _fStrengRotor = Math.Max(Math.Abs(clampedAuxPitch), Math.Abs(srcAux)) * _fFactorSpeed;
            }

            // Captured last, so UpdateSpin in the next Update sees this frame's up vector.
            _rotorNow = _orientationUp;
        }

        /// <summary>
        /// 4225 is 65 squared and 600 about 24.5 squared; both are compared against horizontal
        /// speed squared.
        /// </summary>
        private static readonly float VelocitySqAtAutoNose = 4225f;
        private static readonly float VelocityLowSqAtAutoNose = 600f;
    }

}
