using System;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Collision;
using JigLibX.Math;
using Core.MathEx;
using Core.Physic.PhysicObjects;
using Microsoft.Xna.Framework;

namespace Core.Physic.Controllers
{
    /// <summary>
    /// Steers a body toward the sensor's destination by applying impulses each update: a PID on
    /// height, thrust along the facing direction, a PID on yaw, and fixed corrections pulling pitch
    /// and roll back to level.
    /// </summary>
    public class PlaneController : Controller
    {
        private PlaneMoveSensor _movements;
        private PhysicMultiObject _physPlane;

        private PIDFloat _fForceTurn;
        private PIDFloat _fUpDown;

        public PlaneController(PhysicMultiObject physPlane, PlaneMoveSensor movements)
        {
            _movements = movements;
            _physPlane = physPlane;
            // Gravity is turned off so altitude is held only by the up/down PID impulse below.
            _physPlane.Body.ApplyGravity = false;
            // The turn PID uses a higher proportional gain than the height PID, so heading is
            // corrected harder than altitude.
            _fForceTurn = new PIDFloat(5.0f, 0.2f, 0.2f);
            _fUpDown = new PIDFloat(1.0f, 0.2f, 0.5f);
        }

        /// <summary>
        /// Reset Contrôleur
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Mise à jours du controller physique
        /// </summary>
        public override void UpdateController(float dt)
        {
            if (_physPlane != null)
            {
                // Thrust is capped by the sensor's MaxVelocity, not by dt; the impulses are
                // applied per update, so their effect depends on the update rate.
                UpdateForce( _movements.MaxVelocity);
            }
        }

        /// <summary>
        /// Mise à jour des forces
        /// </summary>
        private void UpdateForce(float fSpeed)
        {
            // Without a path no force is applied at all, and the body keeps whatever velocity it
            // has.
            if (_movements.HavePath)
            {
                // actualise les forces up/down
                _fUpDown.SetNowValue(_physPlane.Position.Y);
                _fUpDown.SetWantedValue(_movements.Destination.Y);
                _fUpDown.Update();    
                float fUpDownF;
                _fUpDown.GetValue(out fUpDownF);

                Vector3 vForce = new Vector3(0.0f, fUpDownF * 0.3f, 0.0f);

                // obtient l'orientation de l'avion
                Vector3 av_Angles = Vector3.Zero;
                _physPlane.GetEulerAngles(ref av_Angles);

                // obtient son orientation
                Vector3 vVelocity = _physPlane.Body. Velocity;
                // Speed and heading are compared on the horizontal plane only, so climbing does
                // not count against the speed cap.
                vVelocity.Y = 0;

                // obtient sa vitesse
                float fVelociSquared = vVelocity.LengthSquared();

                Vector3 vForward = Vector3.UnitX;
                Vector3 vFaceDir = Vector3Extension.RotateY(vForward, av_Angles.Y);
                Vector3 vMoveDir = vVelocity;
                // Below a squared speed of 0.01 the vector is left unnormalized, which avoids
                // dividing by a near-zero length; the dot product is then near zero.
                if(fVelociSquared > 0.01f) vMoveDir.Normalize();
                float fDirDotFor = Vector3.Dot(vFaceDir, vMoveDir);

                // Thrust is only added while under the speed cap; at or above it the velocity is
                // damped instead, so the cap acts as a soft limit.
                if (fVelociSquared < fSpeed * fSpeed)
                {
                    vFaceDir *= _physPlane.Body.Mass * 10.0f;
                    vForce.X = vFaceDir.X;
                    vForce.Z = vFaceDir.Z;
                }
                else
                {
                    // The horizontal damping is at least 0.9, and closer to 1 when the craft moves
                    // where it faces. Example: facing and moving the same way gives a dot of 1, so
                    // the horizontal speed is kept; sliding sideways gives 0.9.
                    _physPlane. Body.Velocity *= new Vector3(Math.Max(0.9f, fDirDotFor), 0.9f, Math.Max(0.9f, fDirDotFor));
                }

                // Tiny impulses under a squared length of 0.1 are skipped.
                if (vForce.LengthSquared() > 0.1f)
                {
                    _physPlane. Body.ApplyBodyWorldImpulse(vForce, Vector3.Zero);
                }

                // détermine l'angle vers la destination
                Vector3 vDirDest = (_movements.Destination - _physPlane.Position);
                vDirDest.Y = 0;
                // The yaw to the destination and the current yaw are both brought into [0, 2π) so
                // that the PID compares values in the same range.
                float fYaw = Vector3Extension.GetAngleY(ref vDirDest);
                fYaw = MathExtension.NormalizeRadian02Pi(fYaw);
                float fAng = MathExtension.NormalizeRadian02Pi(av_Angles.Y);
                float fDiff = MathExtension.GetNearestDiffAngle02PI(fAng, fYaw);
                // One angle is lifted by 2π so that the plain difference fed to the PID follows
                // the shorter way round. Example: current 6.0 and target 0.2 become 6.0 and 6.48,
                // a turn of +0.48 instead of -5.8.
                if( fDiff >= 0.0f && fAng > fYaw)
                {
                    fYaw += MathHelper.TwoPi;
                }
                else if( fDiff < 0.0f && fAng < fYaw)
                {
                    fAng += MathHelper.TwoPi;
                }

                // actualise la nouvelle vitesse angulaire
                _fForceTurn.SetNowValue(fAng);
                _fForceTurn.SetWantedValue(fYaw);
                _fForceTurn.Update();
                float fForceTurn;
                _fForceTurn.GetValue(out fForceTurn);
                // The PID output is clamped to ±5 before scaling, which bounds the yaw impulse to
                // 75 × MaxAngVelocity.
                fForceTurn = MathHelper.Clamp(fForceTurn, -5.0f, 5.0f);

                Vector3 vLinearDest = new Vector3(0.0f, fForceTurn, 0.0f) * 15.0f * _movements.MaxAngVelocity;
                _physPlane.Body.ApplyBodyAngImpulse(vLinearDest);

                // réactualise l'angle de pitch de l'avion
                bool bRectifyPitch = false;
                Vector3 vLinearRectifyPitch= Vector3.Zero;
                // Pitch and roll are corrected with a fixed-size impulse outside a ±0.005 rad dead
                // band, not proportionally; the damping below keeps this from oscillating.
                if (av_Angles.X < -0.005f)
                {
                    vLinearRectifyPitch.X = 40.0f;
                    bRectifyPitch = true;
                }
                else if (av_Angles.X > 0.005f)
                {
                    vLinearRectifyPitch.X = - 40.0f;
                    bRectifyPitch = true;
                }
               
                if( bRectifyPitch)
                {
                    _physPlane.Body.ApplyBodyAngImpulse(vLinearRectifyPitch);
                }

                // réactualise l'angle de roll de l'avion
                bool bRectifyRoll = false;
                Vector3 vLinearRectifyRoll = Vector3.Zero;
                if (av_Angles.Z < -0.005f)
                {
                    vLinearRectifyRoll.Z = 20.0f;
                    bRectifyRoll = true;
                }
                else if (av_Angles.Z > 0.005f)
                {
                    vLinearRectifyRoll.Z = -20.0f;
                    bRectifyRoll = true;
                }

                if (bRectifyRoll)
                {
                    _physPlane.Body.ApplyBodyAngImpulse(vLinearRectifyRoll);
                }

                // Angular velocity is damped by 20% every update, which holds turn, pitch and roll
                // corrections in check.
                _physPlane.Body.AngularVelocity *= 0.8f;
            }
        }
    }
}
