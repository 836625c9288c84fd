/*
 * 3D geometry queries on XNA vectors: the closest points between two lines, where a line crosses a
 * plane, and whether a sphere touches a triangle. The overloads that take Line and Plane only
 * unpack them and forward to the vector versions, so each formula lives in one place. The sphere
 * test compares a squared point-to-triangle distance with the squared radius, so no square root is
 * taken. Near-zero checks use Constants.Epsilon. The line methods report a degenerate case by
 * returning false with zeroed outputs.
 */
using System;
using Microsoft.Xna.Framework;

namespace Core.MathEx
{
    /// <summary>
    /// Ce type contient toutes les fonctions de calcul géométriques associées
    /// </summary>
    public class Geometry
    {
        /// <summary>
        /// Two points that fix a line. Neither intersection method limits its result to the stretch
        /// between P0 and P1, so they only set the line's position and direction.
        /// </summary>
        public struct Line
        {
            public Vector3 P0;
            public Vector3 P1;

            public Line(Vector3 p0, Vector3 p1)
            {
                P0 = p0;
                P1 = p1;
            }
        }

        /// <summary>
        /// A plane read by Intersection_LinePLane as Normal·x + Distance = 0. The hit point does
        /// not depend on the length of Normal, because that length scales the numerator and
        /// denominator alike.
        /// </summary>
        public struct Plane
        {
            public Vector3 Normal;
            public float Distance;

            public Plane(float x, float y, float z, float dist)
            {
                Normal = new Vector3(x, y, z);
                Distance = dist;
            }
        }

        /// <summary>
        /// Test intersection entre 2 lignes dans un espace 3d
        /// </summary>
        /// <param name="p1">Point 1 de la ligne 1</param>
        /// <param name="p2">Point 2 de la ligne 1</param>
        /// <param name="p3">Point 1 de la ligne 2</param>
        /// <param name="p4">Point 2 de la ligne 2</param>
        /// <param name="pa">Point 1 de la ligne 1 normalisé</param>
        /// <param name="pb">Point 1 de la ligne 2 normalisé</param>
        /// <param name="mua">positition sur la ligne 1</param>
        /// <param name="mub">Position sur la ligne 2</param>
        public static bool LineLineIntersect(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, out Vector3 pa, out Vector3 pb, out float mua, out float mub)
        {
            pa = Vector3.Zero;
            pb = Vector3.Zero;

            Vector3 p13 = new Vector3();
            Vector3 p43 = new Vector3();
            Vector3 p21 = new Vector3();

            p13.X = p1.X - p3.X;
            p13.Y = p1.Y - p3.Y;
            p13.Z = p1.Z - p3.Z;
            p43.X = p4.X - p3.X;
            p43.Y = p4.Y - p3.Y;
            p43.Z = p4.Z - p3.Z;
            // If the second line's two points coincide within Epsilon on every axis, it has no
            // direction, so the method returns false with all outputs zeroed. The same check
            // follows for the first line.
            if (Math.Abs(p43.X) < Constants.Epsilon && Math.Abs(p43.Y) < Constants.Epsilon && Math.Abs(p43.Z) < Constants.Epsilon)
            {
                pa = Vector3.Zero;
                pb = Vector3.Zero;
                mua = 0.0f;
                mub = 0.0f;
                return false;
            }
            p21.X = p2.X - p1.X;
            p21.Y = p2.Y - p1.Y;
            p21.Z = p2.Z - p1.Z;
            if (Math.Abs(p21.X) < Constants.Epsilon && Math.Abs(p21.Y) < Constants.Epsilon && Math.Abs(p21.Z) < Constants.Epsilon)
            {
                pa = Vector3.Zero;
                pb = Vector3.Zero;
                mua = 0.0f;
                mub = 0.0f;
                return false;
            }

            float d1343 = p13.X * p43.X + p13.Y * p43.Y + p13.Z * p43.Z;
            float d4321 = p43.X * p21.X + p43.Y * p21.Y + p43.Z * p21.Z;
            float d1321 = p13.X * p21.X + p13.Y * p21.Y + p13.Z * p21.Z;
            float d4343 = p43.X * p43.X + p43.Y * p43.Y + p43.Z * p43.Z;
            float d2121 = p21.X * p21.X + p21.Y * p21.Y + p21.Z * p21.Z;

            // denom is |p21|²·|p43|² − (p43·p21)², which is zero exactly when the two directions
            // are parallel. In that case no single pair of closest points exists, so the method
            // returns false.
            float denom = d2121 * d4343 - d4321 * d4321;
            if (Math.Abs(denom) < Constants.Epsilon)
            {
                pa = Vector3.Zero;
                pb = Vector3.Zero;
                mua = 0.0f;
                mub = 0.0f;
                return false;
            }
            float numer = d1343 * d4321 - d1321 * d4343;

            mua = numer / denom;
            mub = (d1343 + d4321 * mua) / d4343;

            // pa and pb are the closest points on each line: (1,0,0) and (1,0,1) in the example. A
            // true result therefore means a closest pair was found, not that the lines touch. mua
            // and mub are not limited to 0..1, so the points can lie beyond the given endpoints.
            pa.X = p1.X + mua * p21.X;
            pa.Y = p1.Y + mua * p21.Y;
            pa.Z = p1.Z + mua * p21.Z;
            pb.X = p3.X + mub * p43.X;
            pb.Y = p3.Y + mub * p43.Y;
            pb.Z = p3.Z + mub * p43.Z;

            return true;
        }

        /// <summary>
        /// Test intersection entre 2 lignes dans un espace 3d
        /// </summary>
        /// <param name="line1">Ligne 1</param>
        /// <param name="line2">Ligne 2</param>
        /// <param name="pa">Point 1 de la ligne 1 normalisé</param>
        /// <param name="pb">Point 1 de la ligne 2 normalisé</param>
        /// <param name="mua">positition sur la ligne 1</param>
        /// <param name="mub">Position sur la ligne 2</param>
        public static bool LineLineIntersect(Geometry.Line line1, Geometry.Line line2, out Vector3 pa, out Vector3 pb, out float mua, out float mub)
        {
            return LineLineIntersect(line1.P0, line1.P1, line2.P0, line2.P1, out pa, out pb, out mua, out mub);
        }

        /// <summary>
        /// Test collision entre une ligne et un plan
        /// </summary>
        /// <param name="p0">Point de départ de la ligne</param>
        /// <param name="p1">Point d'arrivé de la ligne</param>
        /// <param name="normal">Normale du plan</param>
        /// <param name="dist">Distance du centre du plan</param>
        /// <param name="hit">Résultat d'impact</param>
        /// <returns>bool</returns>
        public static bool Intersection_LinePLane(Vector3 p0, Vector3 p1,
               Vector3 normal, float dist,
                out Vector3 hit)
        {
            // s is normal·(p0 − p1). When it is near zero, the line runs parallel to the plane or
            // p0 equals p1, no single hit exists, and the method returns false.
            float s = normal.X * (p0.X - p1.X) + normal.Y * (p0.Y - p1.Y) + normal.Z * (p0.Z - p1.Z);

            if (Math.Abs(s) < Constants.Epsilon) 
            {
                hit = Vector3.Zero;
                return false;
            }

            // d is the plane equation evaluated at p0, and d / s is the fraction along p0→p1 where
            // that equation reaches zero. Example: normal (0,1,0), dist -2, p0 (0,0,0) and p1
            // (0,4,0) give s = -4, d = -2, fraction 0.5 and hit (0,2,0). The fraction is not
            // clamped, so a crossing beyond either endpoint still returns true.
            float d = normal.X * p0.X + normal.Y * p0.Y + normal.Z * p0.Z + dist;

            hit = Vector3.Lerp(p0, p1, d / s);

            return true;
        }

        /// <summary>
        /// Test collision entre une ligne et un plan
        /// </summary>
        /// <param name="line">ligne</param>
        /// <param name="plane">plan</param>
        /// <param name="hit">Résultat d'impact</param>
        public static bool Intersection_LinePLane(Geometry.Line line,
                Geometry.Plane plane,
                out Vector3 hit)
        {
            return Intersection_LinePLane(line.P0, line.P1, plane.Normal, plane.Distance, out hit);
        }

        /// <summary>
        /// triangle is read at indices 0 to 2, so it must hold at least three points. A distance
        /// exactly equal to the radius counts as touching.
        /// </summary>
        public static bool Intersection_SphereTriangle(Vector3[] triangle, Vector3 center, float radius)
        {
            float fDist = GetSquared_DistVector3Triangle3(triangle, center);
            if (fDist <= radius * radius)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Minimizes |triangle[0] + s·edge0 + t·edge1 − position|², the quadratic fA00·s² +
        /// 2fA01·s·t + fA11·t² + 2fB0·s + 2fB1·t + fC, over s ≥ 0, t ≥ 0 and s + t ≤ 1. fS and fT
        /// begin as the unconstrained minimum scaled by fDet, and their signs and sum pick one of
        /// seven regions. Outside region 0 the minimum lies on an edge or vertex, found by a
        /// one-dimensional minimum along that edge, clamped to its ends.
        /// </summary>
        private static float GetSquared_DistVector3Triangle3(Vector3[] triangle, Vector3 position)
        {
            Vector3 diff = triangle[0] - position;
            Vector3 edge0 = triangle[1] - triangle[0];
            Vector3 edge1 = triangle[2] - triangle[0];
            float fA00 = edge0.LengthSquared();
            float fA01 = Vector3.Dot(edge0, edge1);
            float fA11 = edge1.LengthSquared();
            float fB0 = Vector3.Dot(diff, edge0);
            float fB1 = Vector3.Dot(diff, edge1);
            float fC = diff.LengthSquared();
            // Example: triangle (0,0,0), (1,0,0), (0,1,0) with position (0.25,0.25,1) gives fA00 =
            // 1, fA01 = 0, fA11 = 1, fB0 = fB1 = -0.25, fC = 1.125, fDet = 1 and fS = fT = 0.25.
            float fDet = Math.Abs(fA00 * fA11 - fA01 * fA01);
            float fS = fA01 * fB1 - fA11 * fB0;
            float fT = fA01 * fB0 - fA00 * fB1;

            float fSqrDistance;
            // Comparing with fDet instead of 1 tests the scaled values directly, so no division is
            // done until the region is known.
            if (fS + fT <= fDet)
            {
                if (fS < 0.0f)
                {
                    // With both parameters negative, the nearest point lies around triangle[0].
                    // The sign of fB0 says whether moving along edge0 lowers the distance, and so
                    // chooses edge t = 0 over edge s = 0.
                    if (fT < 0.0f)  // region 4
                    {
                        if (fB0 < 0.0f)
                        {
                            fT = 0.0f;
                            // Along edge t = 0 the quadratic is fA00·s² + 2fB0·s + fC, which is
                            // smallest at s = −fB0/fA00 and there leaves fB0·s + fC. When that s
                            // reaches 1, the distance becomes fA00 + 2fB0 + fC instead.
                            if (-fB0 >= fA00)
                            {
                                fS = 1.0f;
                                fSqrDistance = fA00 + 2.0f * fB0 + fC;
                            }
                            else
                            {
                                fS = -fB0 / fA00;
                                fSqrDistance = fB0 * fS + fC;
                            }
                        }
                        else
                        {
                            fS = 0.0f;
                            if (fB1 >= 0.0f)
                            {
                                fT = 0.0f;
                                fSqrDistance = fC;
                            }
                            else if (-fB1 >= fA11)
                            {
                                fT = 1.0f;
                                fSqrDistance = fA11 + 2.0f * fB1 + fC;
                            }
                            else
                            {
                                fT = -fB1 / fA11;
                                fSqrDistance = fB1 * fT + fC;
                            }
                        }
                    }
                    else  // region 3
                    {
                        // When only fS is negative, the nearest point is on edge s = 0, using the
                        // same one-dimensional minimum in t, clamped to 0..1.
                        fS = 0.0f;
                        if (fB1 >= 0.0f)
                        {
                            fT = 0.0f;
                            fSqrDistance = fC;
                        }
                        else if (-fB1 >= fA11)
                        {
                            fT = 1.0f;
                            fSqrDistance = fA11 + 2.0f * fB1 + fC;
                        }
                        else
                        {
                            fT = -fB1 / fA11;
                            fSqrDistance = fB1 * fT + fC;
                        }
                    }
                }
                else if (fT < 0.0f)  // region 5
                {
                    // When only fT is negative, the nearest point is on edge t = 0, minimized in s
                    // and clamped to 0..1.
                    fT = 0.0f;
                    if (fB0 >= 0.0f)
                    {
                        fS = 0.0f;
                        fSqrDistance = fC;
                    }
                    else if (-fB0 >= fA00)
                    {
                        fS = 1.0f;
                        fSqrDistance = fA00 + 2.0f * fB0 + fC;
                    }
                    else
                    {
                        fS = -fB0 / fA00;
                        fSqrDistance = fB0 * fS + fC;
                    }
                }
                else  // region 0
                {
                    // minimum at interior point
                    float fInvDet = 1.0f / fDet;
                    // The unconstrained minimum is inside the triangle, so dividing by fDet gives
                    // the real coordinates and the full quadratic is evaluated. In the example
                    // this is 1.0, the squared height of the point above the triangle.
                    fS *= fInvDet;
                    fT *= fInvDet;
                    fSqrDistance = fS * (fA00 * fS + fA01 * fT + 2.0f * fB0) + fT * (fA01 * fS + fA11 * fT + 2.0f * fB1) + fC;
                }
            }
            else
            {
                float fTmp0, fTmp1, fNumer, fDenom;

                if (fS < 0.0f)  // region 2
                {
                    // fTmp0 and fTmp1 are half the s and t derivatives at triangle[2] (s = 0, t =
                    // 1). If increasing s lowers the distance more, the nearest point is on edge s
                    // + t = 1; otherwise it is on edge s = 0.
                    fTmp0 = fA01 + fB0;
                    fTmp1 = fA11 + fB1;
                    if (fTmp1 > fTmp0)
                    {
                        fNumer = fTmp1 - fTmp0;
                        // fDenom is |edge1 − edge0|², the squared length of the edge from
                        // triangle[1] to triangle[2]. fNumer / fDenom is the minimizing s along
                        // that edge, clamped at 1.
                        fDenom = fA00 - 2.0f * fA01 + fA11;
                        if (fNumer >= fDenom)
                        {
                            fS = 1.0f;
                            fT = 0.0f;
                            fSqrDistance = fA00 + 2.0f * fB0 + fC;
                        }
                        else
                        {
                            fS = fNumer / fDenom;
                            fT = 1.0f - fS;
                            fSqrDistance = fS * (fA00 * fS + fA01 * fT + 2.0f * fB0) + fT * (fA01 * fS + fA11 * fT + 2.0f * fB1) + fC;
                        }
                    }
                    else
                    {
                        fS = 0.0f;
                        if (fTmp1 <= 0.0f)
                        {
                            fT = 1.0f;
                            fSqrDistance = fA11 + 2.0f * fB1 + fC;
                        }
                        else if (fB1 >= 0.0f)
                        {
                            fT = 0.0f;
                            fSqrDistance = fC;
                        }
                        else
                        {
                            fT = -fB1 / fA11;
                            fSqrDistance = fB1 * fT + fC;
                        }
                    }
                }
                else if (fT < 0.0f)  // region 6
                {
                    // Mirror of region 2 at triangle[1] (s = 1, t = 0), with the roles of s and t
                    // swapped.
                    fTmp0 = fA01 + fB1;
                    fTmp1 = fA00 + fB0;
                    if (fTmp1 > fTmp0)
                    {
                        fNumer = fTmp1 - fTmp0;
                        fDenom = fA00 - 2.0f * fA01 + fA11;
                        if (fNumer >= fDenom)
                        {
                            fT = 1.0f;
                            fS = 0.0f;
                            fSqrDistance = fA11 + 2.0f * fB1 + fC;
                        }
                        else
                        {
                            fT = fNumer / fDenom;
                            fS = 1.0f - fT;
                            fSqrDistance = fS * (fA00 * fS + fA01 * fT + 2.0f * fB0) + fT * (fA01 * fS + fA11 * fT + 2.0f * fB1) + fC;
                        }
                    }
                    else
                    {
                        fT = 0.0f;
                        if (fTmp1 <= 0.0f)
                        {
                            fS = 1.0f;
                            fSqrDistance = fA00 + 2.0f * fB0 + fC;
                        }
                        else if (fB0 >= 0.0f)
                        {
                            fS = 0.0f;
                            fSqrDistance = fC;
                        }
                        else
                        {
                            fS = -fB0 / fA00;
                            fSqrDistance = fB0 * fS + fC;
                        }
                    }
                }
                else  // region 1
                {
                    // Beyond edge s + t = 1, so t = 1 − s. The minimum is at s = fNumer / fDenom,
                    // clamped to 0 when fNumer ≤ 0 and to 1 when fNumer reaches fDenom.
                    fNumer = fA11 + fB1 - fA01 - fB0;
                    if (fNumer <= 0.0f)
                    {
                        fS = 0.0f;
                        fT = 1.0f;
                        fSqrDistance = fA11 + 2.0f * fB1 + fC;
                    }
                    else
                    {
                        fDenom = fA00 - 2.0f * fA01 + fA11;
                        if (fNumer >= fDenom)
                        {
                            fS = 1.0f;
                            fT = 0.0f;
                            fSqrDistance = fA00 + 2.0f * fB0 + fC;
                        }
                        else
                        {
                            fS = fNumer / fDenom;
                            fT = 1.0f - fS;
                            fSqrDistance = fS * (fA00 * fS + fA01 * fT + 2.0f * fB0) + fT * (fA01 * fS + fA11 * fT + 2.0f * fB1) + fC;
                        }
                    }
                }
            }
            
            // Rounding can leave the evaluated quadratic slightly below zero for points on the
            // triangle, so it is raised to 0.
            if (fSqrDistance < 0.0f) fSqrDistance = 0.0f;
            return fSqrDistance;
        }
    }

}
