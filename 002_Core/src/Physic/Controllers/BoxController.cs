/*
 * Drives one physics body each update without engine gravity. Velocity and angular velocity
 * requested through SetVelocity and SetVelocityAngular are stored and written to the body once, on
 * the next UpdateController. While Standing, the body is either pushed toward FollowTo by a PID or
 * held still. Otherwise a height PID pulls it toward the base floor level, motion is damped deep
 * below that level, and with FixAngular another PID levels pitch and roll while keeping yaw.
 * Nothing happens while Active is false.
 */
using System;
using Microsoft.Xna.Framework;
using Core.Physic.PhysicObjects;
using JigLibX.Physics;

namespace Core.Physic.Controllers
{

    public class BoxController : Controller
    {
        private PhysicMultiObject _physObj;
        private bool _bActive;
        private bool _bFixAngular;
        private bool _bApplyWaterForce;
        private bool _bStanding; 
        private bool _bApplyVelocity;
        private bool _bApplyVelocityAngular;
        /// <summary>
        /// Serves as the height PID's target and as InsideWater's threshold. It starts at -1, so
        /// the deep damping applies below -2.
        /// </summary>
        private float _fBaseFloor;
        private MathEx.PIDFloat _pidHeight;
        private MathEx.PIDVector3 _rotaterPID;
        private MathEx.PIDVector3 _followPID;
        private Vector3 _vNextVelocity;
        private Vector3 _vNextVelocityAngular;

        private bool _bFollowEnable;
        private Vector3 _vFollowTo;

        public BoxController(PhysicMultiObject physObjct, bool bFixAngularPos)
        {
            _bApplyWaterForce = true;
            _bFixAngular = bFixAngularPos;
            _physObj = physObjct;
            // Gravity is turned off so that vertical position comes from the height PID impulses
            // instead.
            _physObj.Body.ApplyGravity = false;
            _bStanding = false;
            _bApplyVelocity = false;
            _bApplyVelocityAngular = false;
            _vNextVelocity  = Vector3.Zero;
            _vNextVelocityAngular = Vector3.Zero;
            _fBaseFloor = -1.0f;
            _pidHeight = new MathEx.PIDFloat(0.2f, 0.2f, 0.6f); 
            _rotaterPID = new MathEx.PIDVector3(0.7f, 0.2f, 0.6f); 
            _followPID = new MathEx.PIDVector3(0.5f, 0.3f, 0.3f); 
            _bFollowEnable = false;
            
            _bActive = true;
        }
    
        public bool Active
        {
            get { return _bActive;}
            set { _bActive = value;}
        }

        public bool ApplyWaterForce
        {
            get { return _bApplyWaterForce; }
            set { _bApplyWaterForce = value; }
        }
        
        public bool FixAngular
        {
            get { return _bFixAngular;}
            set {  _bFixAngular = value;}
        }

        public bool FollowEnable
        {
            get { return _bFollowEnable; }
            set { _bFollowEnable = value;}
        }
        public Vector3 FollowTo
        {
            get { return _vFollowTo; }
            set { _vFollowTo = value; }
        }



        public override void Reset()
        {
        }
        /// <summary>
        /// With the starting base floor of -1, a body at Y = -1.5 counts as inside.
        /// </summary>
        public bool InsideWater()
        {
            return (_physObj.Body.Position.Y < _fBaseFloor);
        }

        public bool Standing 
        {
            get 
           {
                return _bStanding;
            }
            set{
               _bStanding = value;
            }
        }

        public override void UpdateController(float dt)
        {
            if (_bActive )
            {
                // Each queued velocity is applied one time and its flag cleared, so a single
                // SetVelocity call affects only the next update.
                if (_bApplyVelocity)
                {
                    _physObj.Body.Velocity = _vNextVelocity;
                    _bApplyVelocity  = false;
                }

                if (_bApplyVelocityAngular)
                {
                    _physObj.Body.Torque = _vNextVelocityAngular * 10;
                    _physObj.Body.AngularVelocity = _vNextVelocityAngular;
                    _bApplyVelocityAngular = false;
                }

                if ( _bStanding)
                {
                    if (_bFollowEnable)
                    {
                        UpdateFollowTo();
                        return;
                    }
                    else
                    {
                        // Standing without following zeroes linear velocity and clears forces on
                        // every update, but leaves angular velocity as it is.
                        _physObj.Body.Velocity = Vector3.Zero;
                        _physObj.Body.ClearForces();
                    }
                }
                else
                {
                    // calculo la fuerza con respecto al y

                    _pidHeight.SetNowValue(_physObj.Position.Y);
                    _pidHeight.SetWantedValue(_fBaseFloor);
                    _pidHeight.Update();
                    float result;

                    // The impulse is applied only when GetValue reports a value. Clamping limits
                    // it to half the body's mass per update: with mass 4 and a PID output of 0.8,
                    // the output becomes 0.5 and the impulse (0, 2, 0).
                    if (_pidHeight.GetValue(out result))
                    {
                        result = MathHelper.Clamp(result, -0.5f, 0.5f);

                        Vector3 vForce = Vector3.UnitY * _physObj.Body.Mass * result;
                        _physObj.Body.ApplyBodyWorldImpulse(vForce, Vector3.Zero);
                    }

                    // Deeper than twice the base floor, velocity and angular velocity lose 10% per
                    // update. This happens only while a checked component exceeds 0.1, so slow
                    // motion is left undamped; the linear check looks at X and Z but also scales
                    // Y.
                    if (_physObj.Body.Position.Y  < _fBaseFloor * 2 )
                    {
                        if (Math.Abs(_physObj.Body.Velocity.X ) > 0.1f || Math.Abs(_physObj.Body.Velocity.Z )  > 0.1f)
                        {
                            _physObj.Body.Velocity = _physObj.Body.Velocity * 0.90f; 
                        }

                        if (Math.Abs(_physObj.Body.AngularVelocity.X ) > 0.1f    || 
                            Math.Abs(_physObj.Body.AngularVelocity.Y ) > 0.1f   ||
                            Math.Abs(_physObj.Body.AngularVelocity.Z ) > 0.1f )
                        {
                            _physObj.Body.AngularVelocity = _physObj.Body.AngularVelocity * 0.90f;          
                        }
                    }

                    // Angular velocity decays 2% per update. The PID target keeps the current yaw
                    // and asks for zero pitch and roll; its output is scaled by mass times 0.1 and
                    // used only when longer than 0.1.
                    if (_bFixAngular)
                    {
                        _physObj.Body.AngularVelocity = _physObj.Body.AngularVelocity * 0.98f;
                        Vector3 vEulerAngles = Vector3.Zero;
                        _physObj.GetEulerAngles( ref vEulerAngles);
                        _rotaterPID.SetNowValue(vEulerAngles);
                        _rotaterPID.SetWantedValue( new Vector3(0.0f, vEulerAngles.Y, 0.0f));
                        _rotaterPID.Update();
                        Vector3 vResult;
                        _rotaterPID.GetValue(out vResult);
                        vResult = vResult * _physObj.Body.Mass * 0.1f;
                        if (vResult.LengthSquared() > 0.01f)
                        {
                            // The PID works on the pitch and roll angles themselves, so its output
                            // turns about the same axes to reduce the tilt.
                            _physObj.Body.ApplyWorldAngImpulse(new Vector3(vResult.X, 0.0f, vResult.Z));
                        }
                    }
                }
            }
           

        }

        /// <summary>
        /// Called from UpdateController only while standing with following on. The PID output is
        /// scaled by mass times 30 and applied as a world impulse.
        /// </summary>
        private void UpdateFollowTo()
        {
            _followPID.SetNowValue(_physObj.Position);
            _followPID.SetWantedValue(_vFollowTo);
            _followPID.Update();

            Vector3 result;
            _followPID.GetValue(out result);
            result *=  _physObj.Body.Mass * 30;
            _physObj.Body.ApplyBodyWorldImpulse(new Vector3(result.X, result.Y, result.Z), Vector3.Zero);
        }

        public void SetVelocity(Vector3 vSpeed)
        {
            _bApplyVelocity = true;
            _vNextVelocity = vSpeed;

        }
        public void SetVelocityAngular(Vector3 vAngular)
        {
            _bApplyVelocityAngular = true;
            _vNextVelocityAngular = vAngular;
        }
      
    }
}
