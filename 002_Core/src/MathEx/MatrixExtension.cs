#region Using Statements
using System;
using Microsoft.Xna.Framework;
#endregion

namespace Core.MathEx
{
    public static class MatrixExtension
    {
        #region Multiply

        /// <summary>
        /// This multiplies only the upper-left 3x3 blocks. The fourth row and column of both inputs
        /// are ignored, and the result's fourth row and column are set to identity. For example,
        /// two translation matrices multiply to plain identity.
        /// </summary>
        static public Matrix Multiply33(Matrix matrix1, Matrix matrix2)
        {
            Matrix matrix;

            matrix.M11 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M21 + matrix1.M13 * matrix2.M31;
            matrix.M12 = matrix1.M11 * matrix2.M12 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M32;
            matrix.M13 = matrix1.M11 * matrix2.M13 + matrix1.M12 * matrix2.M23 + matrix1.M13 * matrix2.M33;
            matrix.M14 = 0;
            matrix.M21 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M21 + matrix1.M23 * matrix2.M31;
            matrix.M22 = matrix1.M21 * matrix2.M12 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M32;
            matrix.M23 = matrix1.M21 * matrix2.M13 + matrix1.M22 * matrix2.M23 + matrix1.M23 * matrix2.M33;
            matrix.M24 = 0;
            matrix.M31 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M21 + matrix1.M33 * matrix2.M31;
            matrix.M32 = matrix1.M31 * matrix2.M12 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M32;
            matrix.M33 = matrix1.M31 * matrix2.M13 + matrix1.M32 * matrix2.M23 + matrix1.M33 * matrix2.M33;
            matrix.M34 = 0;
            matrix.M41 = 0;
            matrix.M42 = 0;
            matrix.M43 = 0;
            matrix.M44 = 1;

            return matrix;
        }

        /// <summary>
        /// The nine products are kept in locals before result is written. This lets callers pass
        /// the same variable as an input and as result, e.g. Multiply33(ref m, ref n, out m).
        /// </summary>
        static public void Multiply33(ref Matrix matrix1, ref Matrix matrix2, out Matrix result)
        {
            float m11 = matrix1.M11 * matrix2.M11 + matrix1.M12 * matrix2.M21 + matrix1.M13 * matrix2.M31;
            float m12 = matrix1.M11 * matrix2.M12 + matrix1.M12 * matrix2.M22 + matrix1.M13 * matrix2.M32;
            float m13 = matrix1.M11 * matrix2.M13 + matrix1.M12 * matrix2.M23 + matrix1.M13 * matrix2.M33;
            float m21 = matrix1.M21 * matrix2.M11 + matrix1.M22 * matrix2.M21 + matrix1.M23 * matrix2.M31;
            float m22 = matrix1.M21 * matrix2.M12 + matrix1.M22 * matrix2.M22 + matrix1.M23 * matrix2.M32;
            float m23 = matrix1.M21 * matrix2.M13 + matrix1.M22 * matrix2.M23 + matrix1.M23 * matrix2.M33;
            float m31 = matrix1.M31 * matrix2.M11 + matrix1.M32 * matrix2.M21 + matrix1.M33 * matrix2.M31;
            float m32 = matrix1.M31 * matrix2.M12 + matrix1.M32 * matrix2.M22 + matrix1.M33 * matrix2.M32;
            float m33 = matrix1.M31 * matrix2.M13 + matrix1.M32 * matrix2.M23 + matrix1.M33 * matrix2.M33;

            result = new Matrix();//置为0
            result.M11 = m11;
            result.M12 = m12;
            result.M13 = m13;
            result.M14 = 0;
            result.M21 = m21;
            result.M22 = m22;
            result.M23 = m23;
            result.M24 = 0;
            result.M31 = m31;
            result.M32 = m32;
            result.M33 = m33;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;
        }

        #endregion

        #region Inversion, Transposition and ConvertBasis

        static public Matrix Invert33(Matrix matrix)
        {
            float m11m22 = matrix.M11 * matrix.M22;
            float m11m32 = matrix.M11 * matrix.M32;
            float m21m12 = matrix.M21 * matrix.M12;
            float m31m12 = matrix.M31 * matrix.M12;
            float m21m13 = matrix.M21 * matrix.M13;
            float m31m13 = matrix.M31 * matrix.M13;
            // This is the determinant of the upper 3x3 block, expanded with the six cached
            // products. For a rotation matrix it is 1.
            float det = m11m22 * matrix.M33 - m11m32 * matrix.M23 - m21m12 * matrix.M33 + m31m12 * matrix.M23 + m21m13 * matrix.M32 - m31m13 * matrix.M22;
            // A singular matrix gives a determinant of 0, so factor becomes infinity and the
            // result fills with infinity or NaN. Nothing checks for this.
            float factor = 1 / det;

            Matrix result;

            // The result is the adjugate, the transposed cofactors, scaled by 1/det. Only the 3x3
            // block is inverted. The translation row and the fourth column are reset to identity
            // and are not carried over.
            result.M11 = (matrix.M22 * matrix.M33 - matrix.M32 * matrix.M23) * factor;
            result.M12 = -(matrix.M12 * matrix.M33 - matrix.M32 * matrix.M13) * factor;
            result.M13 = (matrix.M12 * matrix.M23 - matrix.M22 * matrix.M13) * factor;
            result.M14 = 0;
            result.M21 = -(matrix.M21 * matrix.M33 - matrix.M31 * matrix.M23) * factor;
            result.M22 = (matrix.M11 * matrix.M33 - m31m13) * factor;
            result.M23 = -(matrix.M11 * matrix.M23 - m21m13) * factor;
            result.M24 = 0;
            result.M31 = (matrix.M21 * matrix.M32 - matrix.M31 * matrix.M22) * factor;
            result.M32 = -(m11m32 - m31m12) * factor;
            result.M33 = (m11m22 - m21m12) * factor;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;
            return result;
        }

        static public void Invert33(ref Matrix matrix, out Matrix result)
        {

            float m11m22 = matrix.M11 * matrix.M22;
            float m11m32 = matrix.M11 * matrix.M32;
            float m21m12 = matrix.M21 * matrix.M12;
            float m31m12 = matrix.M31 * matrix.M12;
            float m21m13 = matrix.M21 * matrix.M13;
            float m31m13 = matrix.M31 * matrix.M13;
            // This is the same determinant and adjugate as the by-value overload. It is equally
            // unguarded when the determinant is 0.
            float det = m11m22 * matrix.M33 - m11m32 * matrix.M23 - m21m12 * matrix.M33 + m31m12 * matrix.M23 + m21m13 * matrix.M32 - m31m13 * matrix.M22;
            float factor = 1f / det;

            // The input is copied before result is written, so result may alias matrix here as
            // well.
            Matrix source = matrix;
            result = new Matrix();
            result.M11 = (source.M22 * source.M33 - source.M32 * source.M23) * factor;
            result.M12 = -(source.M12 * source.M33 - source.M32 * source.M13) * factor;
            result.M13 = (source.M12 * source.M23 - source.M22 * source.M13) * factor;
            result.M14 = 0;
            result.M21 = -(source.M21 * source.M33 - source.M31 * source.M23) * factor;
            result.M22 = (source.M11 * source.M33 - m31m13) * factor;
            result.M23 = -(source.M11 * source.M23 - m21m13) * factor;
            result.M24 = 0;
            result.M31 = (source.M21 * source.M32 - source.M31 * source.M22) * factor;
            result.M32 = -(m11m32 - m31m12) * factor;
            result.M33 = (m11m22 - m21m12) * factor;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;
        }

        /// <summary>
        /// Only the 3x3 block is transposed. The result's translation is cleared, so transposing a
        /// rotation-plus-translation gives the inverse rotation only.
        /// </summary>
        static public Matrix Transpose33(Matrix matrix)
        {
            Matrix result = new Matrix();

            result.M11 = matrix.M11;
            result.M12 = matrix.M21;
            result.M13 = matrix.M31;
            result.M14 = 0;
            result.M21 = matrix.M12;
            result.M22 = matrix.M22;
            result.M23 = matrix.M32;
            result.M24 = 0;
            result.M31 = matrix.M13;
            result.M32 = matrix.M23;
            result.M33 = matrix.M33;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;
            return result;
        }


        /// <summary>
        /// The inputs are copied to locals first, so matrix and result may be the same variable
        /// without the swap overwriting values it still needs.
        /// </summary>
        static public void Transpose33(ref Matrix matrix, out Matrix result)
        {
            float mat11 = matrix.M11;
            float mat12 = matrix.M12;
            float mat13 = matrix.M13;
            float mat21 = matrix.M21;
            float mat22 = matrix.M22;
            float mat23 = matrix.M23;
            float mat31 = matrix.M31;
            float mat32 = matrix.M32;
            float mat33 = matrix.M33;

            result = new Matrix(); // 0初始化

            result.M11 = mat11;
            result.M12 = mat21;
            result.M13 = mat31;
            result.M14 = 0;
            result.M21 = mat12;
            result.M22 = mat22;
            result.M23 = mat32;
            result.M24 = 0;
            result.M31 = mat13;
            result.M32 = mat23;
            result.M33 = mat33;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;
        }

        /// <summary>
        /// 3x3正交矩阵，转基。只有在行列式为1的情况下，结果才有意义
        /// TransPose(M2) * M1 * M2
        /// </summary>
        static public Matrix ConvertBasis33(Matrix matrix1, Matrix matrix2)
        {
            // These nine values form M1 * M2 with its rows and columns swapped: matrix2To1MatIJ
            // holds (M1*M2)[j,i]. The second pass below multiplies by transpose(M2) to give
            // transpose(M2) * M1 * M2.
            float matrix2To1Mat11 = matrix2.M11 * matrix1.M11 + matrix2.M21 * matrix1.M12 + matrix2.M31 * matrix1.M13;
            float matrix2To1Mat21 = matrix2.M11 * matrix1.M21 + matrix2.M21 * matrix1.M22 + matrix2.M31 * matrix1.M23;
            float matrix2To1Mat31 = matrix2.M11 * matrix1.M31 + matrix2.M21 * matrix1.M32 + matrix2.M31 * matrix1.M33;

            float matrix2To1Mat12 = matrix2.M12 * matrix1.M11 + matrix2.M22 * matrix1.M12 + matrix2.M32 * matrix1.M13;
            float matrix2To1Mat22 = matrix2.M12 * matrix1.M21 + matrix2.M22 * matrix1.M22 + matrix2.M32 * matrix1.M23;
            float matrix2To1Mat32 = matrix2.M12 * matrix1.M31 + matrix2.M22 * matrix1.M32 + matrix2.M32 * matrix1.M33;

            float matrix2To1Mat13 = matrix2.M13 * matrix1.M11 + matrix2.M23 * matrix1.M12 + matrix2.M33 * matrix1.M13;
            float matrix2To1Mat23 = matrix2.M13 * matrix1.M21 + matrix2.M23 * matrix1.M22 + matrix2.M33 * matrix1.M23;
            float matrix2To1Mat33 = matrix2.M13 * matrix1.M31 + matrix2.M23 * matrix1.M32 + matrix2.M33 * matrix1.M33;


            // Only the 3x3 block is transformed. The translation and projective parts are
            // overwritten with identity, so any translation in either input is dropped.
            Matrix result = new Matrix();
            result.M11 = matrix2.M11 * matrix2To1Mat11 + matrix2.M21 * matrix2To1Mat21 + matrix2.M31 * matrix2To1Mat31;
            result.M21 = matrix2.M12 * matrix2To1Mat11 + matrix2.M22 * matrix2To1Mat21 + matrix2.M32 * matrix2To1Mat31;
            result.M31 = matrix2.M13 * matrix2To1Mat11 + matrix2.M23 * matrix2To1Mat21 + matrix2.M33 * matrix2To1Mat31;
            result.M41 = 0;

            result.M12 = matrix2To1Mat12 * matrix2.M11 + matrix2To1Mat22 * matrix2.M21 + matrix2To1Mat32 * matrix2.M31;
            result.M22 = matrix2To1Mat12 * matrix2.M12 + matrix2To1Mat22 * matrix2.M22 + matrix2To1Mat32 * matrix2.M32;
            result.M32 = matrix2To1Mat12 * matrix2.M13 + matrix2To1Mat22 * matrix2.M23 + matrix2To1Mat32 * matrix2.M33;
            result.M42 = 0;

            result.M13 = matrix2To1Mat13 * matrix2.M11 + matrix2To1Mat23 * matrix2.M21 + matrix2To1Mat33 * matrix2.M31;
            result.M23 = matrix2To1Mat13 * matrix2.M12 + matrix2To1Mat23 * matrix2.M22 + matrix2To1Mat33 * matrix2.M32;
            result.M33 = matrix2To1Mat13 * matrix2.M13 + matrix2To1Mat23 * matrix2.M23 + matrix2To1Mat33 * matrix2.M33;
            result.M43 = 0;

            result.M14 = 0;
            result.M24 = 0;
            result.M34 = 0;
            result.M44 = 1;

            return result;
        }

        /// <summary>
        /// 3x3正交矩阵，转基。只有在行列式为1的情况下，结果才有意义
        /// TransPose(M2) * M1 * M2
        /// </summary>
        static public void ConvertBasis33(ref Matrix matrix1, ref Matrix matrix2, out Matrix result)
        {
            // matrix1 is read in full and matrix2 copied before result is assigned. This keeps the
            // method correct when result is the same variable as either input.
            float matrix2To1Mat11 = matrix2.M11 * matrix1.M11 + matrix2.M21 * matrix1.M12 + matrix2.M31 * matrix1.M13;
            float matrix2To1Mat21 = matrix2.M11 * matrix1.M21 + matrix2.M21 * matrix1.M22 + matrix2.M31 * matrix1.M23;
            float matrix2To1Mat31 = matrix2.M11 * matrix1.M31 + matrix2.M21 * matrix1.M32 + matrix2.M31 * matrix1.M33;

            float matrix2To1Mat12 = matrix2.M12 * matrix1.M11 + matrix2.M22 * matrix1.M12 + matrix2.M32 * matrix1.M13;
            float matrix2To1Mat22 = matrix2.M12 * matrix1.M21 + matrix2.M22 * matrix1.M22 + matrix2.M32 * matrix1.M23;
            float matrix2To1Mat32 = matrix2.M12 * matrix1.M31 + matrix2.M22 * matrix1.M32 + matrix2.M32 * matrix1.M33;

            float matrix2To1Mat13 = matrix2.M13 * matrix1.M11 + matrix2.M23 * matrix1.M12 + matrix2.M33 * matrix1.M13;
            float matrix2To1Mat23 = matrix2.M13 * matrix1.M21 + matrix2.M23 * matrix1.M22 + matrix2.M33 * matrix1.M23;
            float matrix2To1Mat33 = matrix2.M13 * matrix1.M31 + matrix2.M23 * matrix1.M32 + matrix2.M33 * matrix1.M33;

            Matrix basis = matrix2;
            result = new Matrix(); // 清0

            result.M11 = basis.M11 * matrix2To1Mat11 + basis.M21 * matrix2To1Mat21 + basis.M31 * matrix2To1Mat31;
            result.M21 = basis.M12 * matrix2To1Mat11 + basis.M22 * matrix2To1Mat21 + basis.M32 * matrix2To1Mat31;
            result.M31 = basis.M13 * matrix2To1Mat11 + basis.M23 * matrix2To1Mat21 + basis.M33 * matrix2To1Mat31;
            result.M41 = 0;

            result.M12 = matrix2To1Mat12 * basis.M11 + matrix2To1Mat22 * basis.M21 + matrix2To1Mat32 * basis.M31;
            result.M22 = matrix2To1Mat12 * basis.M12 + matrix2To1Mat22 * basis.M22 + matrix2To1Mat32 * basis.M32;
            result.M32 = matrix2To1Mat12 * basis.M13 + matrix2To1Mat22 * basis.M23 + matrix2To1Mat32 * basis.M33;
            result.M42 = 0;

            result.M13 = matrix2To1Mat13 * basis.M11 + matrix2To1Mat23 * basis.M21 + matrix2To1Mat33 * basis.M31;
            result.M23 = matrix2To1Mat13 * basis.M12 + matrix2To1Mat23 * basis.M22 + matrix2To1Mat33 * basis.M32;
            result.M33 = matrix2To1Mat13 * basis.M13 + matrix2To1Mat23 * basis.M23 + matrix2To1Mat33 * basis.M33;
            result.M43 = 0;

            result.M14 = 0;
            result.M24 = 0;
            result.M34 = 0;
            result.M44 = 1;
        }

        #endregion

        #region CrossProductMatrix

        /// <summary>
        /// This computes CreateCrossProduct(position) * matrix on all four columns. The fourth row
        /// of matrix is copied through unchanged, not multiplied.
        /// </summary>
        static public Matrix Cross(Vector3 position, Matrix matrix)
        {
            Matrix result;

            result.M11 = position.Z * matrix.M21 + -position.Y * matrix.M31;
            result.M12 = position.Z * matrix.M22 + -position.Y * matrix.M32;
            result.M13 = position.Z * matrix.M23 + -position.Y * matrix.M33;
            result.M14 = position.Z * matrix.M24 + -position.Y * matrix.M34;

            result.M21 = -position.Z * matrix.M11 + position.X * matrix.M31;
            result.M22 = -position.Z * matrix.M12 + position.X * matrix.M32;
            result.M23 = -position.Z * matrix.M13 + position.X * matrix.M33;
            result.M24 = -position.Z * matrix.M14 + position.X * matrix.M34;

            result.M31 = position.Y * matrix.M11 + -position.X * matrix.M21;
            result.M32 = position.Y * matrix.M12 + -position.X * matrix.M22;
            result.M33 = position.Y * matrix.M13 + -position.X * matrix.M23;
            result.M34 = position.Y * matrix.M14 + -position.X * matrix.M24;

            result.M41 = matrix.M41;
            result.M42 = matrix.M42;
            result.M43 = matrix.M43;
            result.M44 = matrix.M44;

            return result;
        }

        /// <summary>
        /// This computes matrix * CreateCrossProduct(position) on the first three columns of every
        /// row, including row 4. Column 4 is copied through unchanged.
        /// </summary>
        static public Matrix Cross(Matrix matrix, Vector3 position)
        {
            Matrix result;

            result.M11 = matrix.M12 * -position.Z + matrix.M13 * position.Y;
            result.M12 = matrix.M11 * position.Z + matrix.M13 * -position.X;
            result.M13 = matrix.M11 * -position.Y + matrix.M12 * position.X;
            result.M14 = matrix.M14;

            result.M21 = matrix.M22 * -position.Z + matrix.M23 * position.Y;
            result.M22 = matrix.M21 * position.Z + matrix.M23 * -position.X;
            result.M23 = matrix.M21 * -position.Y + matrix.M22 * position.X;
            result.M24 = matrix.M24;

            result.M31 = matrix.M32 * -position.Z + matrix.M33 * position.Y;
            result.M32 = matrix.M31 * position.Z + matrix.M33 * -position.X;
            result.M33 = matrix.M31 * -position.Y + matrix.M32 * position.X;
            result.M34 = matrix.M34;

            result.M41 = matrix.M42 * -position.Z + matrix.M43 * position.Y;
            result.M42 = matrix.M41 * position.Z + matrix.M43 * -position.X;
            result.M43 = matrix.M41 * -position.Y + matrix.M42 * position.X;
            result.M44 = matrix.M44;

            return result;
        }

        /// <summary>
        /// The same as the by-value Cross(position, matrix). All values are computed into locals
        /// before result is written, so result may alias matrix.
        /// </summary>
        static public void Cross(ref Vector3 position, ref Matrix matrix, out Matrix result)
        {
            float mat11 = position.Z * matrix.M21 + -position.Y * matrix.M31;
            float mat12 = position.Z * matrix.M22 + -position.Y * matrix.M32;
            float mat13 = position.Z * matrix.M23 + -position.Y * matrix.M33;
            float mat14 = position.Z * matrix.M24 + -position.Y * matrix.M34;

            float mat21 = -position.Z * matrix.M11 + position.X * matrix.M31;
            float mat22 = -position.Z * matrix.M12 + position.X * matrix.M32;
            float mat23 = -position.Z * matrix.M13 + position.X * matrix.M33;
            float mat24 = -position.Z * matrix.M14 + position.X * matrix.M34;

            float mat31 = position.Y * matrix.M11 + -position.X * matrix.M21;
            float mat32 = position.Y * matrix.M12 + -position.X * matrix.M22;
            float mat33 = position.Y * matrix.M13 + -position.X * matrix.M23;
            float mat34 = position.Y * matrix.M14 + -position.X * matrix.M24;

            float mat41 = matrix.M41;
            float mat42 = matrix.M42;
            float mat43 = matrix.M43;
            float mat44 = matrix.M44;

            result = new Matrix();//0初始化

            result.M11 = mat11;
            result.M12 = mat12;
            result.M13 = mat13;
            result.M14 = mat14;
            result.M21 = mat21;
            result.M22 = mat22;
            result.M23 = mat23;
            result.M24 = mat24;
            result.M31 = mat31;
            result.M32 = mat32;
            result.M33 = mat33;
            result.M34 = mat34;
            result.M41 = mat41;
            result.M42 = mat42;
            result.M43 = mat43;
            result.M44 = mat44;
        }

        /// <summary>
        /// The same as the by-value Cross(matrix, position). Result may alias matrix, since every
        /// read happens before the writes.
        /// </summary>
        static public void Cross(ref Matrix matrix, ref Vector3 position, out Matrix result)
        {
            float mat11 = matrix.M12 * -position.Z + matrix.M13 * position.Y;
            float mat12 = matrix.M11 * position.Z + matrix.M13 * -position.X;
            float mat13 = matrix.M11 * -position.Y + matrix.M12 * position.X;
            float mat14 = matrix.M14;

            float mat21 = matrix.M22 * -position.Z + matrix.M23 * position.Y;
            float mat22 = matrix.M21 * position.Z + matrix.M23 * -position.X;
            float mat23 = matrix.M21 * -position.Y + matrix.M22 * position.X;
            float mat24 = matrix.M24;

            float mat31 = matrix.M32 * -position.Z + matrix.M33 * position.Y;
            float mat32 = matrix.M31 * position.Z + matrix.M33 * -position.X;
            float mat33 = matrix.M31 * -position.Y + matrix.M32 * position.X;
            float mat34 = matrix.M34;

            float mat41 = matrix.M42 * -position.Z + matrix.M43 * position.Y;
            float mat42 = matrix.M41 * position.Z + matrix.M43 * -position.X;
            float mat43 = matrix.M41 * -position.Y + matrix.M42 * position.X;
            float mat44 = matrix.M44;

            result = new Matrix();

            result.M11 = mat11;
            result.M12 = mat12;
            result.M13 = mat13;
            result.M14 = mat14;
            result.M21 = mat21;
            result.M22 = mat22;
            result.M23 = mat23;
            result.M24 = mat24;
            result.M31 = mat31;
            result.M32 = mat32;
            result.M33 = mat33;
            result.M34 = mat34;
            result.M41 = mat41;
            result.M42 = mat42;
            result.M43 = mat43;
            result.M44 = mat44;
        }

        /// <summary>
        /// This is the negation of Cross(position, matrix). Every element is negated, including the
        /// copied fourth row, so an input M44 of 1 comes out as -1.
        /// </summary>
        static public void CrossNegate(ref Vector3 position, ref Matrix matrix, out Matrix result)
        {
            float mat11 = position.Z * matrix.M21 + -position.Y * matrix.M31;
            float mat12 = position.Z * matrix.M22 + -position.Y * matrix.M32;
            float mat13 = position.Z * matrix.M23 + -position.Y * matrix.M33;
            float mat14 = position.Z * matrix.M24 + -position.Y * matrix.M34;

            float mat21 = -position.Z * matrix.M11 + position.X * matrix.M31;
            float mat22 = -position.Z * matrix.M12 + position.X * matrix.M32;
            float mat23 = -position.Z * matrix.M13 + position.X * matrix.M33;
            float mat24 = -position.Z * matrix.M14 + position.X * matrix.M34;

            float mat31 = position.Y * matrix.M11 + -position.X * matrix.M21;
            float mat32 = position.Y * matrix.M12 + -position.X * matrix.M22;
            float mat33 = position.Y * matrix.M13 + -position.X * matrix.M23;
            float mat34 = position.Y * matrix.M14 + -position.X * matrix.M24;

            float mat41 = matrix.M41;
            float mat42 = matrix.M42;
            float mat43 = matrix.M43;
            float mat44 = matrix.M44;


            result = new Matrix();

            result.M11 = -mat11;
            result.M12 = -mat12;
            result.M13 = -mat13;
            result.M14 = -mat14;
            result.M21 = -mat21;
            result.M22 = -mat22;
            result.M23 = -mat23;
            result.M24 = -mat24;
            result.M31 = -mat31;
            result.M32 = -mat32;
            result.M33 = -mat33;
            result.M34 = -mat34;
            result.M41 = -mat41;
            result.M42 = -mat42;
            result.M43 = -mat43;
            result.M44 = -mat44;
        }

        /// <summary>
        /// This is the negation of Cross(matrix, position). The copied fourth column is negated as
        /// well, so M44 ends up as -matrix.M44.
        /// </summary>
        static public void CrossNegate(ref Matrix matrix, ref Vector3 position, out Matrix result)
        {
            float mat11 = matrix.M12 * -position.Z + matrix.M13 * position.Y;
            float mat12 = matrix.M11 * position.Z + matrix.M13 * -position.X;
            float mat13 = matrix.M11 * -position.Y + matrix.M12 * position.X;
            float mat14 = matrix.M14;

            float mat21 = matrix.M22 * -position.Z + matrix.M23 * position.Y;
            float mat22 = matrix.M21 * position.Z + matrix.M23 * -position.X;
            float mat23 = matrix.M21 * -position.Y + matrix.M22 * position.X;
            float mat24 = matrix.M24;

            float mat31 = matrix.M32 * -position.Z + matrix.M33 * position.Y;
            float mat32 = matrix.M31 * position.Z + matrix.M33 * -position.X;
            float mat33 = matrix.M31 * -position.Y + matrix.M32 * position.X;
            float mat34 = matrix.M34;

            float mat41 = matrix.M42 * -position.Z + matrix.M43 * position.Y;
            float mat42 = matrix.M41 * position.Z + matrix.M43 * -position.X;
            float mat43 = matrix.M41 * -position.Y + matrix.M42 * position.X;
            float mat44 = matrix.M44;

            result = new Matrix();

            result.M11 = -mat11;
            result.M12 = -mat12;
            result.M13 = -mat13;
            result.M14 = -mat14;
            result.M21 = -mat21;
            result.M22 = -mat22;
            result.M23 = -mat23;
            result.M24 = -mat24;
            result.M31 = -mat31;
            result.M32 = -mat32;
            result.M33 = -mat33;
            result.M34 = -mat34;
            result.M41 = -mat41;
            result.M42 = -mat42;
            result.M43 = -mat43;
            result.M44 = -mat44;
        }

        /// <summary>
        /// 获取叉乘矩阵
        /// </summary>
        static public Matrix CreateCrossProduct(Vector3 position)
        {
            Matrix result;

            result.M11 = 0; ;
            result.M12 = position.Z;
            result.M13 = -position.Y;
            result.M14 = 0;
            result.M21 = -position.Z;
            result.M22 = 0;
            result.M23 = position.X;
            result.M24 = 0;
            result.M31 = position.Y;
            result.M32 = -position.X;
            result.M33 = 0;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;

            return result;
        }

        /// <summary>
        /// 获取叉乘矩阵
        /// </summary>
        static public void CreateCrossProduct(ref Vector3 position, out Matrix result)
        {
            result = new Matrix();

            result.M11 = 0;
            result.M12 = position.Z;
            result.M13 = -position.Y;
            result.M14 = 0;
            result.M21 = -position.Z;
            result.M22 = 0;
            result.M23 = position.X;
            result.M24 = 0;
            result.M31 = position.Y;
            result.M32 = -position.X;
            result.M33 = 0;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;
        }

        #endregion

        #region Inertia Tensors

        /// <summary>
        /// 获取实心球的惯量矩阵
        /// </summary>
        static public Matrix CreateSolidSphereInertiaTensor(float mass, float radius)
        {
            Matrix result;
            // For a solid sphere the factor is 2/5 m r^2. For example, mass 10 and radius 2 give
            // 16 on each diagonal entry.
            float val = 0.4f * mass * radius * radius;
            result.M11 = val;
            result.M12 = 0;
            result.M13 = 0;
            result.M14 = 0;
            result.M21 = 0;
            result.M22 = val;
            result.M23 = 0;
            result.M24 = 0;
            result.M31 = 0;
            result.M32 = 0;
            result.M33 = val;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;

            return result;
        }

        static public void CreateSolidSphereInertiaTensor(ref float mass, ref float radius, out Matrix result)
        {
            float val = 0.4f * mass * radius * radius;
            // A new Matrix is all zeros, so only the diagonal and M44 need to be set.
            result = new Matrix();

            result.M11 = result.M22 = result.M33 = val;
            result.M44 = 1;
        }

        /// <summary>
        /// 中空球的惯量矩阵
        /// </summary>
        static public Matrix CreateHollowSphereInertiaTensor(float mass, float radius)
        {
            Matrix result;
            // 0.6666667 stands for 2/3, the factor for a thin spherical shell. For example, mass 3
            // and radius 1 give 2.
            float val = 0.6666667f * mass * radius * radius;

            result.M11 = val;
            result.M12 = 0;
            result.M13 = 0;
            result.M14 = 0;
            result.M21 = 0;
            result.M22 = val;
            result.M23 = 0;
            result.M24 = 0;
            result.M31 = 0;
            result.M32 = 0;
            result.M33 = val;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;

            return result;
        }

        /// <summary>
        /// 中空球的惯量矩阵
        /// </summary>
        static public void CreateHollowSphereInertiaTensor(ref float mass, ref float radius, out Matrix result)
        {
            float val = 0.6666667f * mass * radius * radius; ;

            result = new Matrix();
            result.M11 = result.M22 = result.M33 = val;
            result.M44 = 1;
        }

        /// <summary>
        /// extents 长宽高的一半
        /// </summary>
        static public Matrix CreateSolidCuboidInertiaTensor(float mass, Vector3 extents)
        {
            Matrix result;

            float massThird = 0.3333333f * mass; // 1/3
            float e00Squared = extents.X * extents.X;
            float e11Squared = extents.Y * extents.Y;
            float e22Squared = extents.Z * extents.Z;

            result.M11 = massThird * (e11Squared + e22Squared);
            result.M12 = 0;
            result.M13 = 0;
            result.M14 = 0;
            result.M21 = 0;
            result.M22 = massThird * (e00Squared + e22Squared);
            result.M23 = 0;
            result.M24 = 0;
            result.M31 = 0;
            result.M32 = 0;
            result.M33 = massThird * (e00Squared + e11Squared);
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;
            return result;
        }

        /// <summary>
        /// extents 长宽高的一半
        /// </summary>
        static public void CreateSolidCuboidInertiaTensor(ref float mass, ref Vector3 extents, out Matrix result)
        {
            float massThird = 0.3333333f * mass; // 1/3
            float e00Squared = extents.X * extents.X;
            float e11Squared = extents.Y * extents.Y;
            float e22Squared = extents.Z * extents.Z;

            result = new Matrix();
            result.M11 = massThird * (e11Squared + e22Squared);
            result.M12 = 0;
            result.M13 = 0;
            result.M14 = 0;
            result.M21 = 0;
            result.M22 = massThird * (e00Squared + e22Squared);
            result.M23 = 0;
            result.M24 = 0;
            result.M31 = 0;
            result.M32 = 0;
            result.M33 = massThird * (e00Squared + e11Squared);
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;
        }

        /// <summary>
        /// 中空圆柱的惯量矩阵
        /// </summary>
        static public Matrix CreateHollowCylinderInertiaTensor(float mass, float radius)
        {
            Matrix result;

            // Every diagonal entry gets m r^2, applied equally to all three axes. For example,
            // mass 2 and radius 3 give 18.
            float val = mass * radius * radius;
            result.M11 = val;
            result.M12 = 0;
            result.M13 = 0;
            result.M14 = 0;
            result.M21 = 0;
            result.M22 = val;
            result.M23 = 0;
            result.M24 = 0;
            result.M31 = 0;
            result.M32 = 0;
            result.M33 = val;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;

            return result;
        }

        static public void CreateHollowCylinderInertiaTensor(ref float mass, ref float radius, out Matrix result)
        {
            float val = mass * radius * radius;

            result = new Matrix();
            result.M11 = val;
            result.M22 = val;
            result.M33 = val;
            result.M44 = 1;
        }

        /// <summary>
        /// The cylinder's axis is local Z. M33 is 1/2 m r^2, and the X and Y entries are m h^2/12 +
        /// m r^2/4. For example, mass 12, height 2 and radius 1 give 7 on X and Y and 6 on Z.
        /// </summary>
        static public void CreateSolidCylinderInertiaTensor(ref float mass, ref float height, ref float radius, out Matrix result)
        {

            float onequartermrr = 0.25f * mass * radius * radius;
            float onetwelfthmhh = 0.08333333f * mass * height * height;

            result = new Matrix();
            result.M11 = onetwelfthmhh + onequartermrr;
            result.M12 = 0;
            result.M13 = 0;
            result.M14 = 0;
            result.M21 = 0;
            result.M22 = onetwelfthmhh + onequartermrr;
            result.M23 = 0;
            result.M24 = 0;
            result.M31 = 0;
            result.M32 = 0;
            result.M33 = 0.5f * mass * radius * radius;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;
        }

        static public Matrix CreateSolidCylinderInertiaTensor(float mass, float height, float radius)
        {
            float onequartermrr = 0.25f * mass * radius * radius;
            float onetwelfthmhh = 0.08333333f * mass * height * height;

            Matrix result;
            result.M11 = onetwelfthmhh + onequartermrr;
            result.M12 = 0;
            result.M13 = 0;
            result.M14 = 0;
            result.M21 = 0;
            result.M22 = onetwelfthmhh + onequartermrr;
            result.M23 = 0;
            result.M24 = 0;
            result.M31 = 0;
            result.M32 = 0;
            result.M33 = 0.5f * mass * radius * radius;
            result.M34 = 0;
            result.M41 = 0;
            result.M42 = 0;
            result.M43 = 0;
            result.M44 = 1;

            return result;
        }
        #endregion


        /// <summary>
        /// This copies the matrix and forwards to the ref overload. The returned angles are in
        /// radians.
        /// </summary>
        static public void GetEulerAngles(this Matrix mat44, out float x, out float y, out float z)
        {
            GetEulerAngles(ref mat44, out x, out y, out z);
        }

        // Euler Angle  从 RotationMatrix 获取欧拉角
        static public void GetEulerAngles(ref Matrix mat44, out float x, out float y, out float z)
        {
            
            // Near gimbal lock, where Right.Y is within 0.002 of ±1, z is pinned to ±pi/2 and x to
            // 0, and y is taken from Backward alone. This is because Forward.Y and Up.Y both
            // approach zero there, so their Atan2 would be unstable.
            if (mat44.Right.Y > 0.998f)
            {
                y = (float)Math.Atan2(mat44.Backward.X, mat44.Backward.Z);
                z = (float)Math.PI / 2;
                x = 0;
            }
            else if (mat44.Right.Y < -0.998f)
            {
                y = (float)Math.Atan2(mat44.Backward.X, mat44.Backward.Z);
                z = -(float)Math.PI / 2;
                x = 0;
            }
            else
            {
                // In the general case x comes from Forward.Y against Up.Y, y from Right.Z against
                // Right.X, and z = asin(Right.Y). Asin limits z to [-pi/2, pi/2], while Atan2
                // gives x and y in (-pi, pi]. This assumes the 3x3 part is a pure rotation.
                x = (float)Math.Atan2(mat44.Forward.Y, mat44.Up.Y);
                y = (float)Math.Atan2(-mat44.Right.Z, mat44.Right.X);
                z = (float)Math.Asin(mat44.Right.Y);
            }

        }
    }
}
