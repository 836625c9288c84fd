using System;

using Microsoft.Xna.Framework;

namespace Core.MathEx
{
    public static class Vector3Extension
    {
        /// <summary>
        ///	Returns true if the Vector is a zero length vector (with a tolerance) for avoiding
        ///	divide by zero errors.
        /// </summary>
        public static bool IsZeroLength(ref Vector3 vector)
        {
            // A threshold of 1e-12 on the squared length means a length under 1e-6.
            return vector.LengthSquared() < 1e-12;
        }

        public static float Dot(ref Vector3 vector1, ref Vector3 vector2)
        {
            return (vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z);
        }

        /// <summary>
        /// Transform by the matrix, the resulting vector has the same length as the original.
        /// </summary>
        public static Vector3 Transform33(Vector3 position, Matrix matrix)
        {
            // Uses only the upper 3x3 part of the matrix, so translation is ignored. The length is
            // kept only when that part is a pure rotation.
            float x1 = position.X * matrix.M11 + position.Y * matrix.M21 + position.Z * matrix.M31;
            float y1 = position.X * matrix.M12 + position.Y * matrix.M22 + position.Z * matrix.M32;
            float z1 = position.X * matrix.M13 + position.Y * matrix.M23 + position.Z * matrix.M33;

            return new Vector3() { X = x1, Y = y1, Z = z1 };
        }

        /// <summary>
        /// Transform by the matrix, the resulting vector has the same length as the original.
        /// </summary>
        public static void Transform33(ref Vector3 position, ref Matrix matrix, out Vector3 result)
        {
            float x1 = position.X * matrix.M11 + position.Y * matrix.M21 + position.Z * matrix.M31;
            float y1 = position.X * matrix.M12 + position.Y * matrix.M22 + position.Z * matrix.M32;
            float z1 = position.X * matrix.M13 + position.Y * matrix.M23 + position.Z * matrix.M33;

            result = new Vector3();
            result.X = x1;
            result.Y = y1;
            result.Z = z1;
        }

        /// <summary>
        /// Transform by the matrix, the resulting vector has the same length as the original.
        /// </summary>
        public static Vector3 TransformTranspose(Vector3 position, Matrix matrix)
        {
            // Multiplies by the transposed matrix and adds the M14, M24 and M34 column. The M4x
            // row is not used.
            float x1 = position.X * matrix.M11 + position.Y * matrix.M12 + position.Z * matrix.M13 + matrix.M14;
            float y1 = position.X * matrix.M21 + position.Y * matrix.M22 + position.Z * matrix.M23 + matrix.M24;
            float z1 = position.X * matrix.M31 + position.Y * matrix.M32 + position.Z * matrix.M33 + matrix.M34;

            return new Vector3() { X = x1, Y = y1, Z = z1 };
        }

        /// <summary>
        /// Transform by the matrix, the resulting vector has the same length as the original.
        /// </summary>
        public static void TransformTranspose(ref Vector3 position, ref Matrix matrix, out Vector3 result)
        {
            float x1 = position.X * matrix.M11 + position.Y * matrix.M12 + position.Z * matrix.M13 + matrix.M14;
            float y1 = position.X * matrix.M21 + position.Y * matrix.M22 + position.Z * matrix.M23 + matrix.M24;
            float z1 = position.X * matrix.M31 + position.Y * matrix.M32 + position.Z * matrix.M33 + matrix.M34;

            result = new Vector3();
            result.X = x1;
            result.Y = y1;
            result.Z = z1;
        }

        /// <summary>
        /// Transform by the matrix, the resulting vector has the same length as the original.
        /// </summary>
        public static Vector3 TransformTransposeYZ(Vector3 position, Matrix matrix)
        {
            float y1 = position.X * matrix.M21 + position.Y * matrix.M22 + position.Z * matrix.M23 + matrix.M24;
            float z1 = position.X * matrix.M31 + position.Y * matrix.M32 + position.Z * matrix.M33 + matrix.M34;

            // X is left at its default of zero. Only Y and Z are computed.
            return new Vector3() { Y = y1, Z = z1 };
        }

        /// <summary>
        /// Transform by the matrix, the resulting vector has the same length as the original.
        /// </summary>
        public static void TransformTransposeYZ(ref Vector3 position, ref Matrix matrix, out Vector3 result)
        {
            float y1 = position.X * matrix.M21 + position.Y * matrix.M22 + position.Z * matrix.M23 + matrix.M24;
            float z1 = position.X * matrix.M31 + position.Y * matrix.M32 + position.Z * matrix.M33 + matrix.M34;

            result = new Vector3();
            result.X = 0.0f;
            result.Y = y1;
            result.Z = z1;
        }

        /// <summary>
        /// Transform by the matrix, belive the matrix is a valid R|t matrix
        /// </summary>
        public static Vector3 TransformInvert(Vector3 position, Matrix matrix)
        {
            // Takes away the translation in M41 to M43 and then applies the transposed rotation.
            // This inverts the transform only when the upper 3x3 part is orthonormal.
            float x = position.X - matrix.M41;
            float y = position.Y - matrix.M42;
            float z = position.Z - matrix.M43;

            return new Vector3()
                {
                    X = x * matrix.M11 + y * matrix.M12 + z * matrix.M13 + matrix.M14,
                    Y = x * matrix.M21 + y * matrix.M22 + z * matrix.M23 + matrix.M24,
                    Z = x * matrix.M31 + y * matrix.M32 + z * matrix.M33 + matrix.M34
                };
        }

        /// <summary>
        /// Transform by the matrix, belive the matrix is a valid R|t matrix
        /// </summary>
        public static void TransformInvert(ref Vector3 position, ref Matrix matrix, out Vector3 result)
        {
            float x = position.X - matrix.M41;
            float y = position.Y - matrix.M42;
            float z = position.Z - matrix.M43;

            result = new Vector3();
            result.X = x * matrix.M11 + y * matrix.M12 + z * matrix.M13 + matrix.M14;
            result.Y = x * matrix.M21 + y * matrix.M22 + z * matrix.M23 + matrix.M24;
            result.Z = x * matrix.M31 + y * matrix.M32 + z * matrix.M33 + matrix.M34;
        }

        /// <summary>
        /// Devuelve el maximo de los 3 valores
        /// </summary>
        /// <param name="vAng"></param>
        /// <returns></returns>
        public static float MaxOf(ref Vector3 vAng)
        {
            return Math.Max(vAng.X, Math.Max(vAng.Y, vAng.Z));
        }

        /// <summary>
        /// Devuelve el minimo de los 3 valores
        /// </summary>
        /// <param name="vAng"></param>
        /// <returns></returns>
        public static float MinOf(ref Vector3 vAng)
        {
            return Math.Min(vAng.X, Math.Min(vAng.Y, vAng.Z));
        }

        /// <summary>
        /// Rota sobre la Y
        /// </summary>
        /// <param name="vector3"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector3 RotateY(Vector3 vector3, float angle)
        {
            float posX = ((float)Math.Cos(angle) * vector3.X + (float)Math.Sin(angle) * vector3.Z);
            float posZ = (-(float)Math.Sin(angle) * vector3.X + (float)Math.Cos(angle) * vector3.Z);
            return new Vector3(posX, vector3.Y, posZ);
        }

        /// <summary>
        /// Calculate the angle of a vector
        /// </summary>
        public static float GetAngleY(this ref Vector3 vDir)
        {
            // Atan2(X, Z) measures the angle from +Z toward +X. For example, (1, 0, 0) gives pi/2.
            return (float)Math.Atan2(vDir.X, vDir.Z);
        }

        /// <summary>
        /// Compute the distance between 2 3D points in 2D only axix
        /// </summary>
        public static float DistanceXZ(Vector3 va, Vector3 vb)
        {
            // va and vb are copies, so setting Y to zero does not change the caller's vectors.
            va.Y = 0.0f;
            vb.Y = 0.0f;

            float res;
            Vector3.Distance(ref va, ref vb, out res);

            return res;
        }

        /// <summary>
        /// Compute the distance between 2 3D points in 2D only axix
        /// </summary>
        public static float DistanceSquaredXZ(Vector3 va, Vector3 vb)
        {
            va.Y = 0.0f;
            vb.Y = 0.0f;

            float res;
            Vector3.DistanceSquared(ref va, ref vb, out res);

            return res;
        }

        /// <summary>
        /// Calcula el vector normalizado aproximado sin sqrt y devuelve el 
        /// length aproximado.
        /// </summary>
        /// <param name="va"></param>
        /// <returns></returns>
        public static Vector3 NormalizeAprox(Vector3 va, out float fAproxLen)
        {
            fAproxLen = MathExtension.SqrtAprox(va.LengthSquared());
            // Below this length the zero vector is returned, which avoids dividing by almost
            // nothing. The length value is still returned through fAproxLen.
            if (fAproxLen > 0.0001f)
            {
                return va /= fAproxLen;
            }
            return Vector3.Zero;
        }
    }
}
