// Stand-in for the JigLibX physics engine (no package registry serves it), written only from how
// this project calls it: the shapes a collision skin is made of. Contact detection works on each
// shape's bounding box, or on the height field for a Heightmap.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Math;

namespace JigLibX.Geometry
{
    public class PrimitiveProperties
    {
        public enum MassDistributionEnum { Solid }
        public enum MassTypeEnum { Mass, Density }
    }

    /// <summary>
    /// A shape placed in its skin's frame by Transform.
    /// </summary>
    public abstract class Primitive
    {
        protected Primitive(Vector3 position, Matrix orientation)
        {
            Transform = new Transform(position, orientation);
        }

        public Transform Transform { get; set; }

        /// <summary>
        /// Points in the shape's own frame whose bounds, grown by Margin, hold the shape.
        /// </summary>
        internal abstract Vector3[] HullPoints();

        internal virtual float Margin { get { return 0.0f; } }

        /// <summary>
        /// The world box of the shape in a skin whose body stands at bodyPos with bodyOrient.
        /// </summary>
        internal BoundingBox GetWorldBox(Vector3 bodyPos, Matrix bodyOrient)
        {
            Matrix world = Transform.Orientation * Matrix.CreateTranslation(Transform.Position) *
                bodyOrient * Matrix.CreateTranslation(bodyPos);
            Vector3[] points = HullPoints();
            for (int i = 0; i < points.Length; i++)
                points[i] = Vector3.Transform(points[i], world);
            BoundingBox box = BoundingBox.CreateFromPoints(points);
            box.Min -= new Vector3(Margin);
            box.Max += new Vector3(Margin);
            return box;
        }

        internal static Vector3[] BoxCorners(Vector3 min, Vector3 max)
        {
            return new BoundingBox(min, max).GetCorners();
        }
    }

    /// <summary>
    /// A box placed by its corner: it spans SideLengths along the axes of its orientation.
    /// </summary>
    public class Box : Primitive
    {
        public Box(Vector3 cornerPos, Matrix orient, Vector3 sideLengths)
            : base(cornerPos, orient)
        {
            SideLengths = sideLengths;
        }

        public Vector3 SideLengths { get; set; }

        internal override Vector3[] HullPoints()
        {
            return BoxCorners(Vector3.Zero, SideLengths);
        }
    }

    public class Sphere : Primitive
    {
        public Sphere(Vector3 centre, float radius)
            : base(centre, Matrix.Identity)
        {
            Radius = radius;
        }

        public float Radius { get; set; }

        internal override Vector3[] HullPoints()
        {
            return new Vector3[] { Vector3.Zero };
        }

        internal override float Margin { get { return Radius; } }
    }

    /// <summary>
    /// A segment of Length from its end position along the orientation's Backward axis, grown by
    /// Radius.
    /// </summary>
    public class Capsule : Primitive
    {
        public Capsule(Vector3 endPos, Matrix orient, float radius, float length)
            : base(endPos, orient)
        {
            Radius = radius;
            Length = length;
        }

        public float Radius { get; set; }
        public float Length { get; set; }

        internal override Vector3[] HullPoints()
        {
            return new Vector3[] { Vector3.Zero, Vector3.Backward * Length };
        }

        internal override float Margin { get { return Radius; } }
    }

    public struct TriangleVertexIndices
    {
        public int I0;
        public int I1;
        public int I2;

        public TriangleVertexIndices(int i0, int i1, int i2)
        {
            I0 = i0;
            I1 = i1;
            I2 = i2;
        }
    }

    /// <summary>
    /// Triangles over a vertex list, in the skin's frame; contacts use their bounds.
    /// </summary>
    public class TriangleMesh : Primitive
    {
        private Vector3 _min, _max;

        public TriangleMesh()
            : base(Vector3.Zero, Matrix.Identity)
        {
        }

        /// <summary>
        /// The last two values set up a search grid in the engine; bounds need none.
        /// </summary>
        public void CreateMesh(List<Vector3> vertices, List<TriangleVertexIndices> indices, int maxTrianglesPerCell, float minCellSize)
        {
            BoundingBox box = vertices.Count > 0 ? BoundingBox.CreateFromPoints(vertices) : new BoundingBox();
            _min = box.Min;
            _max = box.Max;
        }

        internal override Vector3[] HullPoints()
        {
            return BoxCorners(_min, _max);
        }
    }

    /// <summary>
    /// A height field: Width x Depth heights (row by row along Z), Spacing apart on X and Z, from
    /// Origin. Each cell is split into two triangles.
    /// </summary>
    public class Heightmap : Primitive
    {
        private float[] _heights;
        private int _width, _depth;
        private Vector3 _origin;
        private Vector2 _spacing;

        public Heightmap(float[] heights, int width, int depth, Vector3 origin, Vector2 spacing)
            : base(Vector3.Zero, Matrix.Identity)
        {
            _heights = heights;
            _width = width;
            _depth = depth;
            _origin = origin;
            _spacing = spacing;

            float lo = float.MaxValue, hi = float.MinValue;
            foreach (float h in heights)
            {
                lo = System.Math.Min(lo, h);
                hi = System.Math.Max(hi, h);
            }
            Min = new Vector3(origin.X, origin.Y + lo, origin.Z);
            Max = new Vector3(origin.X + (width - 1) * spacing.X, origin.Y + hi, origin.Z + (depth - 1) * spacing.Y);
        }

        public Vector3 Min { get; private set; }
        public Vector3 Max { get; private set; }

        /// <summary>
        /// Height and unit normal of the surface under pos (clamped into the field).
        /// </summary>
        public void GetHeightAndNormal(ref float h, ref Vector3 normal, Vector3 pos)
        {
            float fx = MathHelper.Clamp((pos.X - _origin.X) / _spacing.X, 0, _width - 1);
            float fz = MathHelper.Clamp((pos.Z - _origin.Z) / _spacing.Y, 0, _depth - 1);
            int i = System.Math.Min((int)fx, _width - 2);
            int j = System.Math.Min((int)fz, _depth - 2);
            fx -= i;
            fz -= j;

            float h00 = _heights[i + j * _width], h10 = _heights[i + 1 + j * _width];
            float h01 = _heights[i + (j + 1) * _width], h11 = _heights[i + 1 + (j + 1) * _width];
            float dx, dz;
            if (fx + fz <= 1.0f)
            {
                dx = h10 - h00;
                dz = h01 - h00;
                h = h00 + fx * dx + fz * dz;
            }
            else
            {
                dx = h11 - h01;
                dz = h11 - h10;
                h = h11 - (1 - fx) * dx - (1 - fz) * dz;
            }
            h += _origin.Y;
            normal = Vector3.Normalize(new Vector3(-dx / _spacing.X, 1.0f, -dz / _spacing.Y));
        }

        internal override Vector3[] HullPoints()
        {
            return BoxCorners(Min, Max);
        }
    }
}
