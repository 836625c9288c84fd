/*
 * Drives a JigLibX helicopter body each physics step from the values held by a HelicopterMovements
 * object. In GTA4 mode UpdateController copies the movement state into a HelicopterChipBox input
 * and lets the chip box update. Other modes run UpdateOld, which clears the accumulated
 * _controllerData, damps spin, applies input pushes through UpdateMotion and Estabilisher, caps
 * height, applies the accumulated forces and adds a downward pull. After the chosen path,
 * propeller revolutions are passed to the helicopter. ControllerHelp holds static helpers that
 * read a PhysicInput snapshot and accumulate forces and friction factors into a PhysicOutput,
 * which ApplyOutputs then turns into impulses and velocity scaling on a Body.
 */
using System;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using JigLibX.Collision;
using Core.Physic.Controllers;

using Microsoft.Xna.Framework;
using Core.MathEx;

namespace Core.Physic.Controllers
{
    /// <summary>
    /// Controles del helicóptero
    /// </summary>
    public class HelicopterController : Controller
    {
        /// <summary>
        /// Input source read on every update. It is passed in by the caller, so its values can
        /// change between updates without this class knowing.
        /// </summary>
        HelicopterMovements _movements;
        PhysicObjects.PhysicHelicopter _physHeli;
        HelicopterChipBox _chipBox;
        /// <summary>
        /// Struct reused by the old path. UpdateOld zeroes its four vectors, LimitHeight may write
        /// ForceWorld.Y, and ApplyForces adds all four to the body.
        /// </summary>
        ChipBoxOutput _controllerData;

        /// <summary>
        /// Controlador
        /// </summary>
        /// <param name="physHeli">Helicoptero</param>
        /// <param name="movements">Entradas</param>
        public HelicopterController(PhysicObjects.PhysicHelicopter physHeli, HelicopterMovements movements)
        {
            _movements = movements;
            _physHeli  = physHeli;
            // With engine gravity off, the only vertical pull on the body is what the controller
            // code adds itself, such as the downward forces in UpdateOld.
            _physHeli.Body.ApplyGravity = false;
            // The chip box works on the same helicopter. Its Input is refilled from _movements on
            // every GTA4 update.
            _chipBox = new HelicopterChipBox(_physHeli);
        }

        public override void Reset()
        {
        }

        /// <summary>
        /// The controller type is checked on every call, so switching ControllerActive changes the
        /// physics path on the next update.
        /// </summary>
        public override void UpdateController(float dt)
        {
            if (_physHeli != null)
            {
                // Every Input field is assigned before _chipBox.Update(dt), so that update sees
                // this frame's values rather than those left from the previous frame.
                if (_movements.ControllerActive == HelicopterMovements.ControllerType.GTA4)
                {
                    _chipBox.Input.LandingMode = _movements.LandingMode;
                    _chipBox.Input.CanLanding = _movements.CanLanding;
                    _chipBox.Input.TouchLand = _movements.TouchLand;
                    _chipBox.Input.UpdateWithSensibleTouch = _movements.UpdateWithSensibleTouch;
                    _chipBox.Input.CarryCargo = _movements.CarryCargo;
                    _chipBox.Input.WindTimeout = _movements.WindTime;
                    _chipBox.Input.WindBody = _movements.WindBody;
                    _chipBox.Input.WindQueue = _movements.WindQueue;
                    _chipBox.Input.ModoCargo = _movements.CargoMode;

                    // With cargo the altitude cap is cut by 15%. For example, MaxAltitude 500
                    // becomes 425.
                    if (_movements.CarryCargo)
                    {
                        // Con carga podemos subir un poco menos
                        _chipBox.Input.MaxAltitude = _movements.MaxAltitude*0.85f;
                    }
                    else
                    {
                        _chipBox.Input.MaxAltitude = _movements.MaxAltitude;
                    }

                    _chipBox.Input.WaterDepth = _movements.WaterDepth;
                    _chipBox.Input.PropellerFrontDamage = _movements.PropellerFrontDamage;

                    _chipBox.Input.PropellerBackDamage = _movements.PropellerBackDamage;
                    _chipBox.Input.HaveRotor = _movements.HaveRotor;
                    _chipBox.Input.EffectiveSuspend = _movements.EffectiveSuspend;
                    _chipBox.Input.SensitiveRotor = _movements.SensitiveRotor;
                    // float.MaxValue means no extra limit, so the helicopter's own MaxSpeed is
                    // used. Otherwise the lower of the two is used. For example, LimitSpeed 30
                    // with a params MaxSpeed of 40 gives 30.
                    if (_movements.LimitSpeed == float.MaxValue) 
                    {
                        _chipBox.Input.MaxSpeed = _physHeli.HelicopterParams.MaxSpeed;
                    }
                    else 
                    {
                        _chipBox.Input.MaxSpeed = Math.Min(_movements.LimitSpeed, _physHeli.HelicopterParams.MaxSpeed);
                    }

                    _chipBox.Input.Throttle = _movements.GetRevolutionsThorttle();
                    _chipBox.Input.AdjustPower = _movements.AdjustPower;
                    _chipBox.Input.AdjustVerticalPower = _movements.AdjustVerticalPower;
                    _chipBox.Input.SpinPower = _movements.SpinPower;

                    // MassCargo is reset to zero on each update, whatever CarryCargo says.
                    _chipBox.Input.MassCargo = 0f;
                    _chipBox.Input.Turn = _movements.GetTurn();
                    // The out parameter writes the rotor angles straight into the Input's Rotor
                    // field.
                    _movements.GetMainRotorAngles(out _chipBox.Input.Rotor);
                    _chipBox.Update(dt);
                }
                else
                {
                    UpdateOld(dt);
                }
            }
            // Runs after either path, so propeller revolutions follow the movement values in every
            // mode.
            UpdatePropellers();
        }

        /// <summary>
        /// SimulationMode is not assigned in UpdateController, so the value set here stays in place
        /// across updates until this is called again.
        /// </summary>
        public void SetControlMode(bool bSimulation)
        {
            _chipBox.Input.SimulationMode = bSimulation;
        }

        /// <summary>
        /// Old control path. It clears the force buffer, damps spin, applies input pushes, adds the
        /// height cap, applies the buffered forces and finally adds a vertical pull.
        /// </summary>
        private void UpdateOld(float dt)
        {
            // The buffer keeps its values between calls. Without this reset, a ForceWorld set by
            // LimitHeight on an earlier frame would go on being applied after the helicopter
            // dropped below the cap.
            _controllerData.ForceWorld = Vector3.Zero;
            _controllerData.ForceBody = Vector3.Zero;
            _controllerData.ForceAngularWorld = Vector3.Zero;
            _controllerData.ForceAngularBody = Vector3.Zero;

            // Seconds are truncated to whole milliseconds. For example, 0.0166 s becomes 16.
            int dtmsec = (int)(dt * 1000f);

            // No hay frenado angular si está en modo a punto de aterrizar
            if (_movements.LandingMode == false)
            {
                // Removes 4% of angular velocity per call, so at a steady rate spin decays
                // geometrically: after 10 calls about 66% remains (0.96^10 ≈ 0.665).
                _physHeli.Body.AngularVelocity *= 0.96f;
            }

            // Order matters here. The input impulses come first, then LimitHeight fills
            // ForceWorld, then ApplyForces adds the buffer to the body.
            UpdateMotion(dtmsec);

            LimitHeight(dt);
            ApplyForces();

            // Since engine gravity is off, landing mode adds a fixed pull of 9 × mass downward.
            // For a mass of 1000 that is 9000.
            if (_movements.IsLandingMode)
            {
                _physHeli.Body.AddWorldForce(Vector3.UnitY * -9f * _physHeli.Body.Mass);
            }
            else
            {
                // EffectiveSuspend below 1 adds partial gravity in proportion to the shortfall.
                // For example, 0.75 gives 0.25 × 10 = 2.5 × mass downward; 1 or above adds
                // nothing.
                if (_movements.EffectiveSuspend < 1f)
                {
                    _physHeli.Body.AddWorldForce((1f - _movements.EffectiveSuspend) * Vector3.UnitY * -10f * _physHeli.Body.Mass);
                }
            }
        }

        /// <summary>
        /// Builds a PhysicInput snapshot with the Euler angles passed through NormalizeRadian02Pi.
        /// The output starts with SpeedFriction 1 and AngularFriction One, so ApplyOutputs leaves
        /// the velocities alone unless a helper changes them. StabilizerActive2 then pulls toward
        /// the rotor angles with returnPower 5 and backMultiplier 10.
        /// </summary>
        private void UpdateMotionWithSustentation3(float dt)
        {
            // Las físicas está aquí
            ControllerHelp.PhysicInput input = new ControllerHelp.PhysicInput();
            input.vVelocity = _physHeli.Body.Velocity;
            input.Speed = _physHeli.Speed;
            input.vAngularVelocity = _physHeli.Body.AngularVelocity;
            input.AngSpeed = _physHeli.Body.AngularVelocity.Length();
            input.Mass = _physHeli.Body.Mass;
            input.vPosition = _physHeli.Position;
            _physHeli.GetEulerAngles(ref input.vAngles);
            MathExtension.NormalizeRadian02Pi(ref input.vAngles);

            ControllerHelp.PhysicOutput output = new ControllerHelp.PhysicOutput();
            output.SpeedFriction = 1f;
            output.AngularFriction = Vector3.One;

            float throttlepercent = _movements.GetThrottle();

            Vector2 rotorangles;
            _movements.GetMainRotorAngles(out rotorangles);
            MathExtension.NormalizeRadian02Pi(ref rotorangles);

            ControllerHelp.StabilizerActive2(ref input, ref output, rotorangles, 5f, 10f);

            ControllerHelp.ApplyOutputs(ref output, _physHeli.Body);
        }

        /// <summary>
        /// The ceiling is a fixed 600 world units, independent of HelicopterParams.MaxHeight.
        /// </summary>
        private void LimitHeight(float dt)
        {
            float maxheight = 600f;

            if (_physHeli.Position.Y > maxheight)
            {
                float rebose = _physHeli.Position.Y - maxheight;
                // The push-down grows linearly with the overshoot: 5 units above 600 gives -500.
                // It is stored in ForceWorld, which ApplyForces applies.
                _controllerData.ForceWorld.Y = -rebose * 100f;
            }
        }

        /// <summary>
        /// Adds the buffered forces and torques. The World variants act along world axes and the
        /// Body variants along the helicopter's own axes.
        /// </summary>
        private void ApplyForces()
        {
            _physHeli.Body.AddWorldForce(_controllerData.ForceWorld);
            _physHeli.Body.AddBodyForce(_controllerData.ForceBody);
            _physHeli.Body.AddWorldTorque(_controllerData.ForceAngularWorld);
            _physHeli.Body.AddBodyTorque(_controllerData.ForceAngularBody);
        }

        /// <summary>
        /// Control strength falls linearly between 18 and 20 speed units. At speed 19 the factor is
        /// 1 − 0.5 = 0.5, and at 20 or more it is 0.
        /// </summary>
        private void UpdateMotionWithSustentation(float dt)
        {
            float speed = Math.Min(_physHeli.Speed, 20f);
            float strongactionfactor;
            if (speed > 18f)
            {
                strongactionfactor = 1f - ((speed - 18f) / 2f);
            }
            else
            {
                strongactionfactor = 1f;
            }
            // Damping applies only at speeds up to 20. Below 5 the body loses 1% of its velocity
            // per call, and otherwise 0.1%.
            if (!(_physHeli.Speed > 20f))
            {
                if (_physHeli.Speed < 5f)
                {
                    _physHeli.Body.Velocity *= 0.99f;
                }
                else
                {
                    _physHeli.Body.Velocity *= 0.999f;
                }
            }


            float turn;

            turn = _movements.GetTurn();

            if (turn > 0f)
            {
                _physHeli.AddTurnAngle(turn * 0.3f, false);
            }
            else if (turn < 0f)
            {
                _physHeli.AddTurnAngle(turn * 0.3f, false);
            }

            float throttlepercent = _movements.GetThrottle();
            // Lift is scaled by the same speed factor, so at speed 20 or more throttle gives no
            // lift through this call.
            _physHeli.Lift(throttlepercent * 10f * strongactionfactor, false);

            // Intentando estabilizar. 
            Vector3 vEstab = Vector3.Zero;
            _physHeli.GetEulerAngles(ref vEstab);

            Vector2 rotorangles;
            _movements.GetMainRotorAngles(out rotorangles);

            float baseangX;
            // A pitch beyond 0.01 gets a fixed push of 0.6 against its sign, whatever the size of
            // the pitch. For example, X 0.2 gives −0.6.
            if (MathHelper.Distance(vEstab.X, 0f) > 0.01f)
            {
                baseangX = -(float)Math.Sign(vEstab.X) * 0.6f;
            }
            else
            {
                baseangX = 0f;
            }

            // At factor 1 the Z term is 2 × rotorangles.Y × 35. For example, a rotor Y of 0.1
            // gives 7.
            _physHeli.Body.ApplyBodyAngImpulse(new Vector3(
                                                           (rotorangles.X * strongactionfactor + baseangX) * 75f,
                                                           0f,
                                                           (rotorangles.Y * strongactionfactor + rotorangles.Y) * 35f));

            // Anadimos la estabilidad intrinseca del helicoptero
            if (MathHelper.Distance(vEstab.X, 0f) > 0.05f ||
                MathHelper.Distance(vEstab.Z, 0f) > 0.05f)
            {
                // Each Euler angle is scaled by 45° in radians (about 0.785).
                float angleX = MathHelper.ToRadians(45f) * vEstab.X;
                float angleZ = MathHelper.ToRadians(45f) * vEstab.Z;

                // The larger scaled tilt is used as a multiple of extra world gravity, applied
                // below.
                float addY = Math.Max(Math.Abs(angleX), Math.Abs(angleZ)) * 1f;
                // Tilting produces a sideways body push in proportion to weight. For example, mass
                // 1000 with X 0.1 gives angleX ≈ 0.0785 and addZ ≈ 770.
                float addZ = 9.8f * _physHeli.Body.Mass * angleX * 1f;
                float addX = 9.8f * _physHeli.Body.Mass * angleZ * -1f;
                Vector3 addforce = new Vector3(addX, 0f, addZ);
                _physHeli.Body.AddBodyForce(addforce);

                _physHeli.Body.AddWorldForce(new Vector3(
                                                         0f,
                                                         -9.8f * _physHeli.Body.Mass * addY,
                                                         0f));
            }
        }

        /// <summary>
        /// Like the variant above, but it takes its limits and its strength from HelicopterParams
        /// (MaxSpeed, AdjustPower, Mass, MaxHeight, PowerThrottle) and builds lift along a tilted
        /// up vector.
        /// </summary>
        private void UpdateMotionWithSustentation2(float dt)
        {
            float speed = _physHeli.Speed;
            float maxspeed = _physHeli.HelicopterParams.MaxSpeed;
            float adjpower = _physHeli.HelicopterParams.AdjustPower;
            float heliMass = _physHeli.HelicopterParams.Mass;

            // Velocidad max 
            if (speed > maxspeed)
            {
                // Above MaxSpeed the body loses 5% of its velocity per call, below 4 it loses 1%,
                // and otherwise 0.5%.
                _physHeli.Body.Velocity *= 0.95f;
            }
            else if (speed < 4f)
            {
                _physHeli.Body.Velocity *= 0.99f;
            }
            else
            {
                _physHeli.Body.Velocity *= 0.995f;
            }

            // Fuerzas angulares de subida y bajada
            float turn;

            turn = _movements.GetTurn();

            if (turn > 0f)
            {
                // The turn rate is scaled by 0.3 × AdjustPower.
                _physHeli.AddTurnAngle(turn * 0.3f * adjpower, false);
            }
            else if (turn < 0f)
            {
                _physHeli.AddTurnAngle(turn * 0.3f * adjpower, false);
            }

            // Intentando estabilizar. 
            Vector3 curangles = Vector3.Zero;
            _physHeli.GetEulerAngles(ref curangles);

            Vector2 rotorangles;
            _movements.GetMainRotorAngles(out rotorangles);

            float baseangX, baseangZ;
            float addZ = 0f;

            // Pitch beyond 0.01 gets a fixed ±0.4 return, and roll beyond 0.01 gets ±0.6. A roll
            // beyond 0.2 also sets addZ to ±100, which is placed in the middle (Y) component of
            // the angular impulse below.
            if (MathHelper.Distance(curangles.X, 0f) > 0.01f)
            {
                baseangX = -(float)Math.Sign(curangles.X) * 0.4f;
            }
            else
            {
                baseangX = 0f;
            }
            float distZ = MathHelper.Distance(curangles.Z, 0f);
            if (distZ > 0.01f)
            {
                baseangZ = -(float)Math.Sign(curangles.Z) * 0.6f;
                if (distZ > 0.2f)
                { 
                    addZ = -100f * Math.Sign(curangles.Z);
                }
            }
            else
            {
                baseangZ = 0f;
            }

            // For example, rotor X 0.1 with pitch 0.3 gives (0.1 − 0.4) × 120 × adjpower = −36 ×
            // adjpower about body X.
            _physHeli.Body.ApplyBodyAngImpulse(new Vector3(
                                                           (rotorangles.X + baseangX) * (120f * adjpower),
                                                           addZ,
                                                           (rotorangles.Y + baseangZ) * (95f * adjpower)));

            float throttlepercent = _movements.GetThrottle();
            // Gravity is built from HelicopterParams.Mass, not from Body.Mass.
            Vector3 gravity = -Vector3.UnitY * heliMass * 9.8f;

            // The clamps bound how far lift can tilt: pitch stays within −0.5..0.8 and roll within
            // ±0.7.
            curangles.X = MathHelper.Clamp(curangles.X, -0.5f, 0.8f);
            curangles.Z = MathHelper.Clamp(curangles.Z, -0.7f, 0.7f);

            Matrix rotationZ = Matrix.CreateRotationZ(curangles.Z);
            Matrix rotationX = Matrix.CreateRotationX(curangles.X);

            // The right vector is X rotated by roll and the forward vector is Z rotated by pitch,
            // and up is their cross product. With zero angles UnitZ × UnitX = UnitY, so a level
            // craft lifts straight up.
            Vector3 right = Vector3.Transform(Vector3.UnitX, rotationZ);
            Vector3 forward = Vector3.Transform(Vector3.UnitZ, rotationX);
            Vector3 up;

            Vector3.Cross(ref forward, ref right, out up);

            // Porcentaje de altura: por encima del maximo aumenta la gravedad y se reduce la potencia
            float throttoffper;
            float maxheight = _physHeli.HelicopterParams.MaxHeight;
            float heightpercent;
            // Above MaxHeight gravity grows and throttle shrinks. For example, with a maximum of
            // 200 at y 210, heightpercent = 210/180 ≈ 1.167, gravity is scaled by that, and a
            // throttle of 0.7 becomes 0.7/7 = 0.1.
            if (_physHeli.Body.Position.Y > maxheight)
            {
                heightpercent = _physHeli.Body.Position.Y / (maxheight-20f);
                gravity *= heightpercent;
                throttoffper = throttlepercent / (heightpercent * 6f);
            }
            else
            {
                throttoffper = throttlepercent;
            }
            
            throttoffper *= _physHeli.HelicopterParams.PowerThrottle;

            // With zero throttle, lift equals the unscaled weight along up. A throttle of 0.5
            // after PowerThrottle gives 1.5 × the weight.
            Vector3 addforce = up * heliMass * 9.8f * (1f + throttoffper);

            _physHeli.Body.AddBodyForce(addforce);
            _physHeli.Body.AddWorldForce(gravity);
        }

        /// <summary>
        /// Movimientos
        /// </summary>
        /// <param name="dtmsec">Tiempo en milisegundos</param>
        private void UpdateMotion(int dtmsec)
        {
            // Input-driven pushes for the old path. The per-input rates depend on cargo mode, and
            // the call ends with the stabilizing impulse.
            int inputstate;

            float strafePerSec, forwardPerSec, upPerSec, downPerSec;
            // Cargo mode rates are strafe 0.375, up 1.125, down 0.375 and forward 0.75. The normal
            // rates are 0.4, 2, 0.8 and 1.
            if (_movements.CargoMode)
            {
                strafePerSec = 0.375f;
                upPerSec = strafePerSec * 3f;
                downPerSec = strafePerSec * 1f;
                forwardPerSec = strafePerSec * 2f;
            }
            else
            {
                strafePerSec = 0.4f;
                upPerSec = 2f;
                downPerSec = 0.8f;
                forwardPerSec = 1f;
            }

            // Limitaremos la velocidad si llevamos carga
            float maxspeed = _physHeli.HelicopterParams.MaxSpeed*(_movements.CarryCargo?0.7f:1f);
            
            // Frenado
            float speed = _physHeli.Speed;
            // Velocidad max 
            if (speed > maxspeed)
            {
                // maxspeed is cut to 70% with cargo (40 becomes 28). Above it the body loses 5% of
                // its velocity per call, below 10 it loses 2%, and otherwise it is scaled by 1 −
                // speed × 0.0001. For example, 20 gives 0.998.
                _physHeli.Body.Velocity *= 0.95f;
            }
            else if (speed < 3f)
            {
                _physHeli.Body.Velocity *= 0.98f;
            }
            else if (speed < 10f)
            {
                _physHeli.Body.Velocity *= 0.98f;
            }
            else
            {
                _physHeli.Body.Velocity *= 1f - (speed * 0.0001f);
            }

            // AdjustPower is multiplied by 1000 for the turn below.
            float adjustpower = _physHeli.HelicopterParams.AdjustPower * 10f * 100f;

            // Turn
            float turn = _movements.GetTurn();
            // Turn is scaled by downPerSec and the 1000× power. This path passes true to
            // AddTurnAngle, where the other paths pass false.
            if (turn > 0f)
            {
                _physHeli.AddTurnAngle(turn * downPerSec * adjustpower, true);
            }
            else if (turn < 0f)
            {
                _physHeli.AddTurnAngle(turn * downPerSec * adjustpower, true);
            }


            // Both the forward and the backward checks use GetForward. The checks only decide
            // whether any push happens, and the sign comes from the returned value times
            // inputstate.
            if (_movements.IsForward())
            {
                turn = _movements.GetForward(out inputstate);
                _physHeli.AddForward(turn * forwardPerSec * inputstate);
            }
            else if (_movements.IsBackward())
            {
                turn = _movements.GetForward(out inputstate);
                _physHeli.AddForward(turn * forwardPerSec * inputstate);
            }

            if (_movements.IsStrafeLeft())
            {
                turn = _movements.GetStrafe(out inputstate);
                _physHeli.AddStrafe(turn * strafePerSec * inputstate);
            }
            else if (_movements.IsStrafeRight())
            {
                turn = _movements.GetStrafe(out inputstate);
                _physHeli.AddStrafe(turn * strafePerSec * inputstate);
            }

            // Up takes priority over down. Down input is ignored while IsLandingMode is set, and
            // UpdateOld applies its own fixed pull in that mode.
            if (_movements.IsUp())
            {
                turn = _movements.IsUp(out inputstate);
                _physHeli.Lift(turn * upPerSec * inputstate, false);
            }
            else if (_movements.IsDown() && !_movements.IsLandingMode)
            {
                turn = _movements.IsDown(out inputstate);
                _movements.IsDown(out inputstate);

                _physHeli.Lift(turn * downPerSec * inputstate, false);
            }
            // Stabilizing strength follows EffectiveSuspend. For example, 1 gives an amount of
            // 0.07.
            Estabilisher(0.07f*_movements.EffectiveSuspend);
        }

        /// <summary>
        /// Applies the same angle return rule as UpdateMotionWithSustentation2, with its strength
        /// scaled by amount × 50.
        /// </summary>
        private void Estabilisher(float amount)
        {
            // Intentando estabilizar. 
            Vector3 vEstab = Vector3.Zero;
            _physHeli.GetEulerAngles(ref vEstab);

            Vector2 rotorangles;
            _movements.GetMainRotorAngles(out rotorangles);

            float baseangX;
            if (MathHelper.Distance(vEstab.X, 0f) > 0.01f)
            {
                baseangX = -(float)Math.Sign(vEstab.X) * 0.4f;
            }
            else
            {
                baseangX = 0f;
            }
            float distZ = MathHelper.Distance(vEstab.Z, 0f);
            float baseangZ;
            float addZ = 0f;
            if (distZ > 0.01f)
            {
                baseangZ = -(float)Math.Sign(vEstab.Z) * 0.6f;
                if (distZ > 0.2f)
                {
                    addZ = -100f*Math.Sign(vEstab.Z);
                }
            }
            else
            {
                baseangZ = 0f;
            }

            // For example, AdjustPower 1 with an amount of 0.07 gives 3.5, so the X factor is 420
            // and the Z factor is 332.5.
            float adjpower = _physHeli.HelicopterParams.AdjustPower * amount * 50f;
            _physHeli.Body.ApplyBodyAngImpulse(new Vector3(
                                               (rotorangles.X + baseangX) * (120f * adjpower),
                                               addZ,
                                               (rotorangles.Y + baseangZ) * (95f * adjpower)));
        }

        /// <summary>
        /// Passes front and back revolutions from the movement state to the helicopter.
        /// </summary>
        private void UpdatePropellers()
        {
            _physHeli.SetPropellers(_movements.RevolutionsFront, _movements.RevolutionsBack);
        }
    }

    #region Class ControllerHelp
    /// <summary>
    /// The helpers read a PhysicInput and write into a PhysicOutput, so several of them can be
    /// chained before a single ApplyOutputs.
    /// </summary>
    public class ControllerHelp
    {
        #region PhysicsInput
        /// <summary>
        /// Snapshot of the body state. The helpers below only read it.
        /// </summary>
        public struct PhysicInput
        {
            public Vector3 vAngles;
            public Vector3 vVelocity;
            public Vector3 vAngularVelocity;
            public Vector3 vPosition;
            public float Speed;
            public float AngSpeed;
            public float Mass;
        }

        /// <summary>
        /// SpeedFriction and AngularFriction are multipliers where 1 means no change. Callers must
        /// start them at 1 and One, because a default zero would make ApplyOutputs zero the
        /// velocities.
        /// </summary>
        public struct PhysicOutput
        {
            public Vector3 WorldForce;
            public Vector3 BodyForce;
            public Vector3 WorldAngForce;
            public Vector3 BodyAngForce;
            public float SpeedFriction;
            public Vector3 AngularFriction;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Vectors with a squared length of 0.1 or less (a length of about 0.316) are skipped. The
        /// others are applied as impulses, not as continuous forces.
        /// </summary>
        public static void ApplyOutputs(ref PhysicOutput output, JigLibX.Physics.Body body)
        {
            if (output.WorldForce.LengthSquared() > 0.1f)
            {
                body.ApplyWorldImpulse(output.WorldForce);
            }
            if (output.BodyForce.LengthSquared() > 0.1f)
            {
                body.ApplyBodyImpulse(output.BodyForce);
            }
            if (output.WorldAngForce.LengthSquared() > 0.1f)
            {
                body.ApplyWorldAngImpulse(output.WorldAngForce);
            }
            if (output.BodyAngForce.LengthSquared() > 0.1f)
            {
                body.ApplyBodyAngImpulse(output.BodyAngForce);
            }
            if (output.SpeedFriction != 1f)
            {
                body.Velocity *= output.SpeedFriction;
            }
            if (output.AngularFriction != Vector3.One)
            {
                body.AngularVelocity *= output.AngularFriction;
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        // Movimiento hacia delante y atras
        ///////////////////////////////////////////////////////////////////////////
        public static void ForwardPush(ref PhysicInput input, ref PhysicOutput output, float acceleration)
        {
            // Pushes along body Z with acceleration × mass and adds the result to any BodyForce
            // already accumulated.
            Vector3 force = new Vector3(0f, 0f, acceleration * input.Mass);
            output.BodyForce += force;
        }

        ///////////////////////////////////////////////////////////////////////////
        // Friccion base y friccion por movida
        ///////////////////////////////////////////////////////////////////////////
        public static void FrictionMovement(ref PhysicInput input, ref PhysicOutput output, float fbase, float fpermetter, float fmin)
        {
            // The factor is multiplied into SpeedFriction and floored at fmin. For example, 1 −
            // 0.005 × 10 speed gives 0.95.
            output.SpeedFriction *= Math.Max(fbase - fpermetter * input.Speed, fmin);
        }
        ///////////////////////////////////////////////////////////////////////////
        // Friccion angular permetro
        ///////////////////////////////////////////////////////////////////////////
        public static void FrictionAngular(ref PhysicInput input, ref PhysicOutput output, float fbase, float fpermetter, float fmin)
        {
            // Unlike FrictionMovement, this overwrites all three components instead of multiplying
            // into them.
            float factor = Math.Max(fbase - fpermetter * input.AngSpeed, fmin);
            output.AngularFriction.X = factor;
            output.AngularFriction.Y = factor;
            output.AngularFriction.Z = factor;
        }

        public static void FrictionAngular2(ref PhysicInput input, ref PhysicOutput output, float fMaxAngular)
        {
            // Acts only when yaw rate exceeds fMaxAngular, and sets all axes to 1 − rate/max. For
            // example, a max of 2 with a rate of 3 gives −0.5.
            if (fMaxAngular < input.vAngularVelocity.Y)
            {
                float factor = (1 - (input.vAngularVelocity.Y / fMaxAngular));
                output.AngularFriction.X = factor;
                output.AngularFriction.Y = factor;
                output.AngularFriction.Z = factor;
            }
        }
        ///////////////////////////////////////////////////////////////////////////
        // Limite de velocidad
        ///////////////////////////////////////////////////////////////////////////
        public static void SpeedLimit(ref PhysicInput input, ref PhysicOutput output, float maxSpeed)
        {
            // At or above maxSpeed the factor is max(1 − 0.005 × speed, 0.98). For example, speed
            // 10 gives 0.95, which is floored to 0.98.
            if (input.Speed >= maxSpeed)
            {
                // Limitaremos por seguridad
                FrictionMovement(ref input, ref output, 1f, 0.005f, 0.98f);
            }
        }
        /// <summary>
        /// Proportional return toward target pitch xz.X and roll xz.Y, with a 0.01 dead zone. It
        /// overwrites BodyAngForce. For example, an angle of 0.3 with a target of 0.1, a multiplier
        /// of 10 and a power of 5 gives −10.
        /// </summary>
        public static void StabilizerActive(ref PhysicInput input, ref PhysicOutput output, Vector2 xz, float returnPower, float backMultiplier)
        {
            // Intentando estabilizar. 
            float backX, backZ;
            float backY = 0f;
            Vector3 total = input.vAngularVelocity + input.vAngles;
            total.X = MathExtension.NormalizeRadian02Pi(total.X);
            total.Y = MathExtension.NormalizeRadian02Pi(total.Y);
            total.Z = MathExtension.NormalizeRadian02Pi(total.Z);

            if (MathHelper.Distance(input.vAngles.X, xz.X) > 0.01f)
            {
                backX = -(input.vAngles.X - xz.X) * backMultiplier;
            }
            else
            {
                backX = 0f;
            }
            float distZ = MathHelper.Distance(input.vAngles.Z, xz.Y);
            if (distZ > 0.01f)
            {
                backZ = -(input.vAngles.Z - xz.Y) * backMultiplier;
            }
            else
            {
                backZ = 0f;
            }

            output.BodyAngForce = new Vector3(backX, backY, backZ) * returnPower;
        }

        /// <summary>
        /// Any axis spinning faster than 0.7 gets a friction of 0.9. The stabilizing torque is
        /// computed only when no axis was limited, so it depends on AngularFriction starting at
        /// One.
        /// </summary>
        public static void StabilizerActive2(ref PhysicInput input, ref PhysicOutput output, Vector2 xz, float returnPower, float backMultiplier)
        {
            // Maxima velocidad angular
            float maxAngularSpeed = 0.7f;

            if (Math.Abs(input.vAngularVelocity.X) > maxAngularSpeed)
            {
                output.AngularFriction.X = 0.9f;
            }
            if (Math.Abs(input.vAngularVelocity.Y) > maxAngularSpeed)
            {
                output.AngularFriction.Y = 0.9f;
            }
            if (Math.Abs(input.vAngularVelocity.Z) > maxAngularSpeed)
            {
                output.AngularFriction.Z = 0.9f;
            }

            if (output.AngularFriction == Vector3.One)
            {
                // Intentando estabilizar. 
                float backX, backZ;
                float backY = 0f;
                Vector3 total = input.vAngularVelocity + input.vAngles;
                MathExtension.NormalizeRadian02Pi(ref total);

                if (MathHelper.Distance(input.vAngles.X, xz.X) > 0.01f)
                {
                    backX = -(input.vAngles.X - xz.X) * backMultiplier;
                }
                else
                {
                    backX = 0f;
                }
                float distZ = MathHelper.Distance(input.vAngles.Z, xz.Y);
                if (distZ > 0.01f)
                {
                    backZ = -(input.vAngles.Z - xz.Y) * backMultiplier;
                }
                else
                {
                    backZ = 0f;
                }

                output.BodyAngForce = new Vector3(backX, backY, backZ) * returnPower;
            }
        }

        ///////////////////////////////////////////////////////////////////////////
        // Limite de posidion Y
        ///////////////////////////////////////////////////////////////////////////
        public static void PositionYLimit(ref PhysicInput input, ref PhysicOutput output, float fLowLimit, float fHighLimit)
        {
            // Outside the band the push scales with speed, not with distance. For example, speed
            // 10 and mass 100 give 50 up, or 50 down above the limit, and at zero speed there is
            // no push.
            if (input.vPosition.Y > fHighLimit ||
                input.vPosition.Y < fLowLimit)
            {
                Vector3 force = Vector3.UnitY * input.Speed * 0.05f * input.Mass;
                if (input.vPosition.Y > fHighLimit)
                {
                    force *= -1f;
                }
                output.WorldForce += force;
            }


        }

        ///////////////////////////////////////////////////////////////////////////
        // Ir hacia
        ///////////////////////////////////////////////////////////////////////////
        public static void GointTo(ref PhysicInput input, ref PhysicOutput output, Vector3 p1, Vector3 p2, float fTurnMultiplier, float fMaxAngular)
        {
            // Acts only while the yaw rate is below fMaxAngular. The heading is Atan2(dx, dz), so
            // a target along +Z gives 0 and one along +X gives π/2. Torque is added only if the
            // difference exceeds 0.05 and is either larger than the current yaw rate or opposite
            // in sign to it. Speeds below 1 give no turn and speeds below 4 give 30%.
            if (Math.Abs(input.vAngularVelocity.Y) < fMaxAngular)
            {
                // Para ir hacia: Rotamos en Y para que vaya
                // hacia el punto p1.
                Vector3 directional = new Vector3(0f, 1f, 0f);
                Vector3 dist = p1 - input.vPosition;
                float realangle = (float)Math.Atan2(dist.X, dist.Z);
                realangle = MathExtension.NormalizeRadian02Pi(realangle);
                float curangle = MathExtension.NormalizeRadian02Pi(input.vAngles.Y);
                float diff = MathExtension.GetNearestDiffAngle02PI(curangle, realangle);
                if (Math.Abs(diff) > 0.05f)
                {
                    if (Math.Abs(diff) > Math.Abs(input.vAngularVelocity.Y) ||
                        Math.Sign(diff) != Math.Sign(input.vAngularVelocity.Y))
                    {
                        float speedFactor;
                        if (input.Speed < 1f)
                        {
                            speedFactor = 0f;
                        }
                        else if (input.Speed < 4f)
                        {
                            speedFactor = 0.3f;
                        }
                        else
                        {
                            speedFactor = 1f;
                        }
                        directional *= diff * fTurnMultiplier * speedFactor;
                        output.WorldAngForce += directional * input.Mass;
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}
