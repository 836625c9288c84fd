/*
 * Float and vector helpers for angles, clamping, approximate square roots, closest-point geometry
 * and Catmull-Rom interpolation. Each method is stateless. The Vector2 and Vector3 overloads apply
 * the scalar version to each component. Both square-root overloads go through a private struct
 * that overlays a float and an int on the same bytes.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Core.MathEx
{
    public static class MathExtension
    {
        private const float TwoPi = MathHelper.TwoPi;
        private const float Pi = MathHelper.Pi;

        public static int Clamp(int value, int min, int max)
        {
            // The upper bound is applied first and the lower bound second, so when min is greater
            // than max the result is min: Clamp(5, 10, 3) becomes 3 and then 10.
            value = value > max ? max : value;
            value = value < min ? min : value;
            return value;
        }

        public static float SqrtAprox(this float value)
        {
            AproxSqrtHelper helper = default(AproxSqrtHelper);
            helper.x = value;
            return helper.AproxSqrt();
        }

        /// <summary>
        /// The int is converted to float before the bit trick, so the approximation works on the
        /// float's bit pattern, not on the integer's.
        /// </summary>
        public static float SqrtAprox(int value)
        {
            AproxSqrtHelper helper = default(AproxSqrtHelper);
            helper.x = value;
            return helper.AproxSqrt();
        }

        public static bool Odd(int value)
        {
            // Testing the lowest bit also reports negative odd numbers in two's complement, for
            // example -3 & 1 is 1.
            return (value & 1) == 1;
        }

        public static float NormalizeRadian02Pi(float radian)
        {
            if (radian >= 0f)
            {
                return radian % TwoPi;
            }

            // The C# remainder keeps the sign of the dividend, so rest lies in (-2π, 0], and
            // adding 2π moves it into (0, 2π]. For example, -π/2 gives 3π/2, and an exact negative
            // multiple of 2π gives 2π.
            float rest = radian % TwoPi;
            return TwoPi + rest;
        }

        public static void NormalizeRadian02Pi(ref Vector3 v3)
        {
            v3.X = NormalizeRadian02Pi(v3.X);
            v3.Y = NormalizeRadian02Pi(v3.Y);
            v3.Z = NormalizeRadian02Pi(v3.Z);
        }

        public static void NormalizeRadian02Pi(ref Vector2 v2)
        {
            v2.X = NormalizeRadian02Pi(v2.X);
            v2.Y = NormalizeRadian02Pi(v2.Y);
        }

        /// <summary>
        /// Returns the signed shortest turn from fAng1 to fAng2, assuming both lie in [0, 2π) so
        /// that one wrap suffices. For example, 0.1 to 6.1 gives a diff of 6.0, which is at least
        /// π, so the result is -(2π - 6.0), about -0.283. A diff of exactly π comes back as -π, and
        /// -π comes back as π.
        /// </summary>
        public static float GetNearestDiffAngle02PI(this float fAng1, float fAng2)
        {
            float diff = fAng2 - fAng1;
            if (diff >= 0f)
            {
                if (diff >= Pi)
                {
                    return -(TwoPi - diff);
                }
                return diff;
            }

            if (diff <= -Pi)
            {
                return TwoPi + diff;
            }
            return diff;
        }

        public static void GetNearestDiffAngle02PI(ref Vector3 ang1, ref Vector3 ang2, out Vector3 v)
        {
            v = new Vector3(
                GetNearestDiffAngle02PI(ang1.X, ang2.X),
                GetNearestDiffAngle02PI(ang1.Y, ang2.Y),
                GetNearestDiffAngle02PI(ang1.Z, ang2.Z));
        }

        public static float GetNearestDiffAngle(float fAng1, float fAng2)
        {
            // Both branches evaluate to fAng2 - fAng1, with no wrapping, so the result can exceed
            // π in magnitude.
            if (fAng2 >= fAng1)
            {
                return fAng2 - fAng1;
            }
            return -(fAng1 - fAng2);
        }

        public static void GetNearestDiffAngle(ref Vector3 ang1, ref Vector3 ang2, out Vector3 v)
        {
            v = new Vector3(
                GetNearestDiffAngle(ang1.X, ang2.X),
                GetNearestDiffAngle(ang1.Y, ang2.Y),
                GetNearestDiffAngle(ang1.Z, ang2.Z));
        }

        /// <summary>
        /// Distance from position to the segment point1–point2, not to the infinite line. The
        /// projection onto the segment picks the end distance or the perpendicular distance.
        /// </summary>
        public static float DistanceToLine(ref Vector3 position, ref Vector3 point1, ref Vector3 point2)
        {
            Vector3 segment = point2 - point1;
            Vector3 toStart = position - point1;
            Vector3 toEnd = position - point2;

            float projection = Vector3Extension.Dot(ref toStart, ref segment);
            // A degenerate segment gives a projection of zero, so this branch returns before the
            // division by segmentLengthSq.
            if (projection <= 0f)
            {
                return (float)System.Math.Sqrt(Vector3Extension.Dot(ref toStart, ref toStart));
            }

            float segmentLengthSq = Vector3Extension.Dot(ref segment, ref segment);
            if (projection >= segmentLengthSq)
            {
                return (float)System.Math.Sqrt(Vector3Extension.Dot(ref toEnd, ref toEnd));
            }

            // Pythagoras: the squared distance to point1 minus the squared projected length. With
            // point1 (0,0,0), point2 (10,0,0) and position (5,3,0): 34 - 2500/100 = 9, so the
            // distance is 3.
            float distanceSq = Vector3Extension.Dot(ref toStart, ref toStart) - projection * projection / segmentLengthSq;
            // Abs guards against a slightly negative value from float rounding when the point lies
            // almost on the segment.
            return (float)System.Math.Sqrt(System.Math.Abs(distanceSq));
        }

        /// <summary>
        /// Tests, in order, the vertex and edge regions of triangle abc with dot products and
        /// returns on the first match. Each later test relies on the earlier ones having failed.
        /// Only a point projecting inside the triangle reaches the barycentric blend at the end.
        /// </summary>
        public static Vector3 ClosestPtPointTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = p - a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f)
            {
                return a;
            }

            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3)
            {
                return b;
            }

            float vc = d1 * d4 - d3 * d2;
            // vc is the signed barycentric weight of c. When it is non-positive and p projects
            // between a and b, the nearest point lies on edge ab.
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                float tAB = d1 / (d1 - d3);
                return a + tAB * ab;
            }

            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
            {
                return c;
            }

            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                float tAC = d2 / (d2 - d6);
                return a + tAC * ac;
            }

            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
            {
                float tBC = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                return b + tBC * (c - b);
            }

            // va, vb and vc are proportional to barycentric weights, so dividing by their sum
            // gives the weights for ab and ac.
            float denom = 1f / (va + vb + vc);
            float v = vb * denom;
            float w = vc * denom;
            return a + ab * v + ac * w;
        }

        /// <summary>
        /// Solves for the parameters of the mutually closest points of two lines and returns their
        /// midpoint. If the lines are near-parallel, or either parameter exceeds its size in
        /// absolute value, it returns position0 when first is true and position1 otherwise. Sizes
        /// count multiples of each direction's length.
        /// </summary>
        internal static Vector3 CalculatePericenter(ref Vector3 position0, ref Vector3 direction0, float size0, ref Vector3 position1, ref Vector3 direction1, float size1, bool first)
        {
            float lengthSq0 = direction0.LengthSquared();
            float lengthSq1 = direction1.LengthSquared();
            float dot01;
            Vector3.Dot(ref direction1, ref direction0, out dot01);

            float dot0, dot1;
            Vector3 diff = position0 - position1;
            Vector3.Dot(ref direction0, ref diff, out dot0);
            Vector3.Dot(ref direction1, ref diff, out dot1);

            float det = lengthSq0 * lengthSq1 - dot01 * dot01;
            if (System.Math.Abs(det) < 0.0001f)
            {
                if (!first)
                {
                    return position1;
                }
                return position0;
            }

            det = 1f / det;
            // Closed-form solution with diff = position0 - position1; t0 scales direction0 and t1
            // scales direction1.
            float t0 = (dot01 * dot1 - lengthSq1 * dot0) * det;
            float t1 = (lengthSq0 * dot1 - dot01 * dot0) * det;
            if (System.Math.Abs(t0) > size0 || System.Math.Abs(t1) > size1)
            {
                if (!first)
                {
                    return position1;
                }
                return position0;
            }

            Vector3 closest0 = position0 + direction0 * t0;
            Vector3 closest1 = position1 + direction1 * t1;
            return closest0 * 0.5f + closest1 * 0.5f;
        }

        /// <summary>
        /// Uniform Catmull-Rom cubic, where t = 0 yields p1 and t = 1 yields p2, because the other
        /// points' coefficients cancel. Values of t outside [0, 1] extrapolate along the same
        /// cubic.
        /// </summary>
        public static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            Vector3 result = default(Vector3);
            float t2 = t * t;
            float t3 = t2 * t;

            result.X = 0.5f * (2f * p1.X + (-p0.X + p2.X) * t + (2f * p0.X - 5f * p1.X + 4f * p2.X - p3.X) * t2 + (-p0.X + 3f * p1.X - 3f * p2.X + p3.X) * t3);
            result.Y = 0.5f * (2f * p1.Y + (-p0.Y + p2.Y) * t + (2f * p0.Y - 5f * p1.Y + 4f * p2.Y - p3.Y) * t2 + (-p0.Y + 3f * p1.Y - 3f * p2.Y + p3.Y) * t3);
            result.Z = 0.5f * (2f * p1.Z + (-p0.Z + p2.Z) * t + (2f * p0.Z - 5f * p1.Z + 4f * p2.Z - p3.Z) * t2 + (-p0.Z + 3f * p1.Z - 3f * p2.Z + p3.Z) * t3);

            return result;
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct AproxSqrtHelper
        {
            [FieldOffset(0)]
            public float x;

            [FieldOffset(0)]
            public int n;

            public float AproxSqrt()
            {
                // Integer arithmetic on the IEEE 754 single-precision bits roughly halves the
                // exponent. For example, 4f is 0x40800000, which becomes 0x40000000, then
                // 0x20000000, then 0x40000000, exactly 2f.
                n -= 1 << 23;
                n >>= 1;
                n += 1 << 29;
                return x;
            }
        }
    }
}
