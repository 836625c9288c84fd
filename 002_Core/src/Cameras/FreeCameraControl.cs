/*
 * A fly-through camera steered by a gamepad and the keyboard. Each Update reads input only when
 * the camera is enabled and keys are allowed, turning it into yaw and pitch changes and a velocity
 * kick along the camera's own axes. It then rebuilds the rotation from the two angles, moves the
 * position by the velocity and damps the velocity. When enabled, it writes the inverse of the
 * camera's world transform into the view matrix. Set aims the camera from a position toward a
 * target by deriving the two angles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;


namespace Core.Cameras
{
    public class FreeCameraControl : BaseCamera
    {
        private bool bInvertAxeY;

        protected Vector3 p_Position; 
        protected Vector3 p_Speed;
        /// <summary>
        /// Damping rate per second on each axis. With 1.25 and dt 0.016, the speed loses 2% of
        /// itself each frame.
        /// </summary>
        protected Vector3 p_Decc;

        protected Quaternion QRot;
        /// <summary>
        /// fAngX is yaw and fAngY is pitch, in radians. QRot is rebuilt from them on every Update.
        /// </summary>
        protected float fAngX, fAngY;
        private bool _bEnableKeys;

        public FreeCameraControl(Vector3 pos, Vector3 target)
        {
            bInvertAxeY = false;
            p_Position = pos;
            _bEnableKeys = true;

            p_Speed = Vector3.Zero;
            p_Decc = new Vector3(1.25f, 1.25f, 1.25f);

            QRot = Quaternion.Identity;
            Set(pos, target);
        }

        public bool InvertAxeY
        {
            get { return bInvertAxeY; }
            set { bInvertAxeY = value; }
        }

        public bool EnableKeys
        {
            get
            {
                return _bEnableKeys;
            }
            set
            {
                _bEnableKeys = value;
            }
        }

        public override void Update(int dtmsec)
        {
            base.Update(dtmsec);

            // e.g. dtmsec 16 gives dt 0.016 seconds.
            float dt = dtmsec * 0.001f;

            if (IsEnabled && _bEnableKeys)
            {
                UpdateInput(dt);
            }

            // Roll is always zero, so the camera never banks. Normalising keeps the basis helpers,
            // which assume a unit quaternion, accurate.
            QRot = Quaternion.CreateFromYawPitchRoll(fAngX, fAngY, 0.0f);
            QRot.Normalize();

            // Velocity is applied before damping, so a kick from this frame's input already moves
            // the camera this frame.
            p_Position += p_Speed * dt;
            p_Speed -= p_Speed * p_Decc * dt;

            // Tiny residual components snap to zero so the camera comes to rest instead of
            // creeping. The threshold is 0.01 units per second.
            if (Math.Abs(p_Speed.X) <= 0.01f)
                p_Speed.X = 0.0f;
            if (Math.Abs(p_Speed.Y) <= 0.01f)
                p_Speed.Y = 0.0f;
            if (Math.Abs(p_Speed.Z) <= 0.01f)
                p_Speed.Z = 0.0f;

            // While disabled, position and velocity still advance, but the view matrix keeps its
            // last value.
            if (IsEnabled)
            {
                ToMatrixObj(ref QRot, ref p_Position, ref _view);
            }
        }

        /// <summary>
        /// Collects one frame's velocity change in vDir and angle changes in RotX/RotY. It then
        /// adds them to p_Speed and the angles. The basis helpers use last frame's QRot, since
        /// Update rebuilds it only after this returns.
        /// </summary>
        private void UpdateInput(float dt)
        {
            GamePadState padState = GamePad.GetState(PlayerIndex.One);
            Vector3 vDir = Vector3.Zero;

            float vel = 16;
            float velMouse = 0.8f;

            KeyboardState KeyState = Keyboard.GetState();
            if (KeyState.IsKeyDown(Keys.LeftShift))
            {
                // Shift raises movement speed from 16 to 800 and key turning slightly.
                vel *= 50;
                velMouse = 1;
            }

            float RotX = 0.0f;
            float RotY = 0.0f;

            if (padState.IsConnected)
            {
                // Positive stick X turns right. At full deflection, vel 16 and dt 0.016:
                // 16·10·(-0.00873)·0.016 ≈ -0.022 rad per frame.
                RotX = vel * 10 * padState.ThumbSticks.Right.X * MathHelper.ToRadians(-0.5f) * dt;
                int invert;
                if (bInvertAxeY)
                    invert = -10;
                else
                    invert = 10;
                RotY = vel * invert * padState.ThumbSticks.Right.Y * MathHelper.ToRadians(-0.5f) * dt;

                // These already include dt, and Strafe/Advance below multiply by dt again, so
                // stick movement scales with dt squared. The negative factor makes stick-up move
                // along -Z, where the camera looks.
                float moveLeftRight = vel * 200f * padState.ThumbSticks.Left.X * dt;
                float moveFwdBack = vel * -200f * padState.ThumbSticks.Left.Y * dt;

                if (padState.Buttons.RightShoulder == ButtonState.Pressed)
                    Climb(vel * 3 * dt, ref vDir);
                else if (padState.Buttons.LeftShoulder == ButtonState.Pressed)
                    Climb(-vel * 3 * dt, ref vDir);

                Strafe(moveLeftRight * dt, ref vDir);
                Advance(moveFwdBack * dt, ref vDir);
            }

            // Arrow keys assign RotX/RotY rather than add to them, replacing any stick rotation
            // from this frame.
            if (KeyState.IsKeyDown(Keys.Left))
            {
                RotX = (3.0f) * dt * velMouse;
            }
            else if (KeyState.IsKeyDown(Keys.Right))
            {
                RotX = (-3.0f) * dt * velMouse;
            }

            float velRotInfDown = (0.9f);
            if (KeyState.IsKeyDown(Keys.Up))
            {
                RotY = bInvertAxeY ? (velRotInfDown) * dt : (-velRotInfDown) * dt;
            }
            else if (KeyState.IsKeyDown(Keys.Down))
            {
                RotY = bInvertAxeY ? (-velRotInfDown) * dt : (velRotInfDown) * dt;
            }

            if (KeyState.IsKeyDown(Keys.D))
            {
                Strafe(vel * dt, ref vDir);
            }
            else if (KeyState.IsKeyDown(Keys.A))
            {
                Strafe(-vel * dt, ref vDir);
            }

            // W advances along the camera's -Z basis, which is its viewing direction.
            if (KeyState.IsKeyDown(Keys.W))
            {
                Advance(-vel * dt, ref vDir);
            }
            else if (KeyState.IsKeyDown(Keys.S))
            {
                Advance(vel * dt, ref vDir);
            }

            if (KeyState.IsKeyDown(Keys.E))
            {
                Climb(vel * dt * 1.5f, ref vDir);
            }
            else if (KeyState.IsKeyDown(Keys.C))
            {
                Climb(-vel * 1.5f * dt, ref vDir);
            }
            // R returns the camera to the origin with zero yaw and pitch. Current velocity is
            // kept.
            if (KeyState.IsKeyDown(Keys.R))
            {
                p_Position = Vector3.Zero;
                fAngX = 0.0f;
                fAngY = 0.0f;
            }

            fAngX += RotX;
            fAngY += RotY;
            // Input adds to velocity instead of setting it, and Update's damping bounds it.
            // Holding W with vel 16 settles where 16·dt equals 1.25·speed·dt, i.e. 12.8 units per
            // second.
            p_Speed += vDir;
        }

        public Vector3 Position
        {
            get
            {
                return p_Position;
            }

            set
            {
                p_Position = value;
            }
        }

        /// <summary>
        /// pos and target must differ, or the direction has zero length and cannot be normalised.
        /// </summary>
        public void Set(Vector3 pos, Vector3 target)
        {
            Vector3 vDir = target - pos;
            vDir.Normalize();

            // Asin of the Y part gives the angle above the horizontal plane; the heading turns
            // the camera's -Z toward the target.
            float fPitch = (float)Math.Asin(vDir.Y);
            // e.g. a target along -Z gives yaw 0, and one along -X gives yaw π/2.
            float fYaw = (float)Math.Atan2(-vDir.X, -vDir.Z);

            fAngX = fYaw;
            fAngY = fPitch;
            Position = pos;
        }

        // OTHERS /////////////////////////////////////////////////////////////
        // DIRECCION DE MIRADA
        private void Strafe(float value, ref Vector3 dir)
        {
            dir += value * GetVectorBasisX(QRot);
        }

        private void Advance(float value, ref Vector3 dir)
        {
            dir += GetVectorBasisZ(QRot) * value;
        }

        private void Climb(float value, ref Vector3 dir)
        {
            dir += GetVectorBasisY(QRot) * value;
        }

        /// <summary>
        /// Returns the unit X axis rotated by q, the camera's right direction, using the
        /// quaternion-to-matrix expansion. The Y and Z siblings give its up and back directions.
        /// All three assume q has unit length.
        /// </summary>
        private Vector3 GetVectorBasisX(Quaternion q)
        {
            float fTy = q.Y + q.Y;
            float fTz = q.Z + q.Z;
            float fTyy = fTy * q.Y;
            float fTzz = fTz * q.Z;
            float fTxy = fTy * q.X;
            float fTwz = q.W * fTz;
            float fTxz = fTz * q.X;
            float fTwy = q.W * fTy;

            return new Vector3((1.0f) - (fTyy + fTzz), (fTxy + fTwz), (fTxz - fTwy));
        }

        private Vector3 GetVectorBasisY(Quaternion q)
        {
            float fTx = q.X + q.X;
            float fTy = q.Y + q.Y;
            float fTz = q.Z + q.Z;
            float fTxx = fTx * q.X;
            float fTzz = fTz * q.Z;
            float fTxy = fTy * q.X;
            float fTwz = q.W * fTz;
            float fTyz = fTz * q.Y;
            float fTwx = q.W * fTx;

            return new Vector3((fTxy - fTwz), (1.0f) - (fTxx + fTzz), (fTyz + fTwx));
        }

        private Vector3 GetVectorBasisZ(Quaternion q)
        {
            float fTx = q.X + q.X;
            float fTy = q.Y + q.Y;
            float fTz = q.Z + q.Z;
            float fTxx = fTx * q.X;
            float fTyy = fTy * q.Y;
            float fTxz = fTz * q.X;
            float fTwy = q.W * fTy;
            float fTyz = fTz * q.Y;
            float fTwx = q.W * fTx;

            return new Vector3(fTxz + fTwy, (fTyz - fTwx), (1.0f) - (fTxx + fTyy));
        }

        /// <summary>
        /// Builds the camera's world transform (rotation, then translation to the position) and
        /// inverts it, so the result maps world space into camera space.
        /// </summary>
        private void ToMatrixObj(ref Quaternion qrot, ref Vector3 position, ref Matrix matrix)
        {
            Matrix rotnew = Matrix.CreateFromQuaternion(qrot);
            rotnew.Translation = position;
            Matrix.Invert(ref rotnew, out matrix);
        }
    }
}
