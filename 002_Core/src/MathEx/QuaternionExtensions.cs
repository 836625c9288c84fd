/*
 * Extension methods for XNA quaternions used as orientations: conversion to rotation and view
 * matrices, rough yaw, pitch and roll angles, and incremental turns about any axis or the unit X,
 * Y and Z axes. Each rotate method has a returning form and an out form with the same steps. An
 * angle of exactly zero returns the input unchanged. Otherwise the axis is optionally carried into
 * the orientation's own frame, an axis-angle quaternion is built, multiplied in front of the
 * orientation and renormalized.
 */
using System;
using Microsoft.Xna.Framework;


namespace Core.MathEx
{
    public static class QuaternionExtensions
    {

        /// <summary>
        /// The unit axes are copied into static fields because Vector3.Transform takes them by ref,
        /// which needs a variable rather than a property such as Vector3.UnitY.
        /// </summary>
        static private Vector3  UNIT_Y =  Vector3.UnitY;
        static private Vector3  UNIT_X = Vector3.UnitX;
        static private Vector3  UNIT_Z = Vector3.UnitZ;
     
        /// <summary>
        /// Treats the quaternion's X, Y and Z as a vector and turns one component each into an
        /// angle. With the reference axes used, yaw = -2·acos(-Z), pitch = π - 2·acos(Y) and roll =
        /// -2·acos(X); for example Y = 0 gives pitch π - π = 0. Components outside [-1, 1] make
        /// Math.Acos return NaN.
        /// </summary>
        public static void CalculateYawPitchRoll(this Quaternion quaternion, out float yaw, out float pitch, out float roll)
        {
            Vector3 forward = new Vector3(quaternion.X, quaternion.Y, quaternion.Z);
            float vv = 0.0f;
            vv = forward.Y;
            forward.Y = 0;
            yaw = -2.0f * (float) Math.Acos(Vector3.Dot(Vector3.Forward, forward));
            forward.Y = vv;
            
            vv = forward.X;
            forward.X = 0;
            pitch = -2.0f * (float) Math.Acos(Vector3.Dot(Vector3.UnitY, forward)) + MathHelper.Pi;
            forward.X = vv;
            
            vv = forward.Z;
            forward.Z = 0;
            roll = -2.0f * (float) Math.Acos(Vector3.Dot(Vector3.UnitX, forward));
        }


        public static Matrix ToRotationMatrix(this Quaternion quaternion)
        {
            return Matrix.CreateFromQuaternion(quaternion);

        }

        public static void ToRotationMatrix(this Quaternion quaternion, out Matrix matrix)
        {
            Matrix.CreateFromQuaternion(ref quaternion, out matrix);
            
        }

        /// <summary>
        /// Builds the camera's world transform, with the rotation plus the position as translation,
        /// then inverts it so the result maps world coordinates into the camera's space.
        /// </summary>
        public static Matrix ToViewMatrix(this Quaternion quaternion, Vector3 cameraPosition)
        {
            Matrix matrix = Matrix.CreateFromQuaternion(quaternion);
            matrix.Translation = cameraPosition;
            Matrix.Invert(ref matrix, out matrix);

            return matrix;
        }

        public static void ToViewMatrix(this Quaternion quaternion, ref Vector3 cameraPosition, out Matrix result)
        {
            Matrix.CreateFromQuaternion(ref quaternion, out result);
            result.Translation = cameraPosition;
            Matrix.Invert(ref result, out result);
        }


        /// <summary>
        /// With relativeAxis false the axis is taken in world space. With true it is first rotated
        /// by the orientation, so UnitX turns about the object's own current X axis. Multiplying
        /// the new rotation in front applies it after the existing one, and normalizing stops
        /// repeated calls from drifting off unit length.
        /// </summary>
        public static Quaternion RotateAxis(this Quaternion quaternion, Vector3 axis, float angle, bool relativeAxis)
        {
            if (angle == 0)
            {
                return quaternion;
            }

            if (relativeAxis)
            {
                Vector3.Transform(ref axis, ref quaternion, out axis);
            }

            Quaternion temp   =  Quaternion.CreateFromAxisAngle(axis,  angle);
            Quaternion.Multiply(ref temp, ref quaternion, out temp);
            Quaternion.Normalize(ref temp, out quaternion);

            return quaternion;
        }

        public static void RotateAxis(this Quaternion quaternion, ref Vector3 axis, float angle, bool relative, out Quaternion result)
        {
            if (angle == 0)
            {
                result = quaternion;
                return;
            }

            // Transform writes into the copy r, so the caller's ref axis is left unchanged.
            Vector3 r = axis;
            if (relative)
            {
                Vector3.Transform(ref axis, ref quaternion, out r);
            }

            Quaternion temp = Quaternion.CreateFromAxisAngle(r, angle);
            Quaternion.Multiply(ref temp, ref quaternion, out temp);
            Quaternion.Normalize(ref temp, out result);
        }


        /// <summary>
        /// Vector3.Up equals UnitY, so the world branch turns about world up and the relative
        /// branch turns about the object's current up axis.
        /// </summary>
        public static Quaternion RotateY(this Quaternion quaternion, float angle, bool relative)
        {
            if (angle == 0)
            {
                return quaternion;
            }

            Vector3 axis = Vector3.Up;
            if (relative)
            {
                Vector3.Transform(ref UNIT_Y, ref quaternion, out axis);
            }

            Quaternion temp = Quaternion.CreateFromAxisAngle(axis, angle);
            Quaternion.Multiply(ref temp, ref quaternion, out temp);
            Quaternion.Normalize(ref temp, out quaternion);

            return quaternion;
        }

        public static void RotateY(this Quaternion quaternion, float angle, bool relative, out Quaternion result)
        {
            if (angle == 0)
            {
                result = quaternion;
                return;
            }

            Vector3 axis = Vector3.Up;
            if (relative)
            {
                Vector3.Transform(ref UNIT_Y, ref quaternion, out axis);
            }

            Quaternion temp = Quaternion.CreateFromAxisAngle(axis, angle);
            Quaternion.Multiply(ref temp, ref quaternion, out temp);
            Quaternion.Normalize(ref temp, out result);
        }

        public static Quaternion RotateX(this Quaternion quaternion, float angle, bool relative)
        {
            if (angle == 0)
            {
                return quaternion;
            }

            Vector3 axis = UNIT_X;
            if (relative)
            {
                Vector3.Transform(ref UNIT_X, ref quaternion, out axis);
            }

            Quaternion temp = Quaternion.CreateFromAxisAngle(axis, angle);
            Quaternion.Multiply(ref temp, ref quaternion, out temp);
            Quaternion.Normalize(ref temp, out quaternion);

            return quaternion;
        }

        public static void RotateX(this Quaternion quaternion, float angle, bool relative, out Quaternion result)
        {
            if (angle == 0)
            {
                result = quaternion;
                return;
            }

            Vector3 axis = UNIT_X;
            if (relative)
            {
                Vector3.Transform(ref UNIT_X, ref quaternion, out axis);
            }

            Quaternion temp = Quaternion.CreateFromAxisAngle(axis, angle);
            Quaternion.Multiply(ref temp, ref quaternion, out temp);
            Quaternion.Normalize(ref temp, out result);
        }

        public static Quaternion RotateZ(this Quaternion quaternion, float angle, bool relative)
        {
            if (angle == 0)
            {
                return quaternion;
            }

            Vector3 axis = UNIT_Z;
            if (relative)
            {
                Vector3.Transform(ref UNIT_Z, ref quaternion, out axis);
            }

            Quaternion temp = Quaternion.CreateFromAxisAngle(axis, angle);
            Quaternion.Multiply(ref temp, ref quaternion, out temp);
            Quaternion.Normalize(ref temp, out quaternion);

            return quaternion;
        }

        /// <summary>
        /// The out overloads give the same result as the returning ones. For angle zero the input
        /// is copied to result untouched, with no renormalization.
        /// </summary>
        public static void RotateZ(this Quaternion quaternion, float angle, bool relative, out Quaternion result)
        {
            if (angle == 0)
            {
                result = quaternion;
                return;
            }

            Vector3 axis = UNIT_Z;
            if (relative)
            {
                Vector3.Transform(ref UNIT_Z, ref quaternion, out axis);
            }

            Quaternion temp = Quaternion.CreateFromAxisAngle(axis, angle);
            Quaternion.Multiply(ref temp, ref quaternion, out temp);
            Quaternion.Normalize(ref temp, out result);
        }
    }
}
