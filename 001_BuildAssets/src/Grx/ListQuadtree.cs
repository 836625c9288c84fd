/*
 * Spatially indexes triangles over the horizontal X/Z plane, so that a 2D position maps to a short
 * list of nearby triangles. A Quadtree maps its 3D bounds onto X and Z and owns a root
 * QuadtreeNode. Nodes split lazily into four children on the first insert until their depth budget
 * runs out, and only leaves keep triangles. A triangle is added by reference to every leaf it
 * touches, and Test walks down the single child that contains the point. ListQuadtree holds
 * several trees and queries the first one whose bounds contain the point.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Build.Assets.Geometry;


namespace Build.Assets.Grx
{
    /// <summary>
    /// An axis-aligned rectangle whose Y stands for world Z. The corner floats and the Min/Max
    /// vectors hold the same values, and each setter updates both so they stay in step.
    /// </summary>
    public struct BoundingQuad
    {
        public BoundingQuad(Vector2 vMin, Vector2 vMax)
        {
            _fxMin = vMin.X;
            _fyMin = vMin.Y;
            _fxMax = vMax.X;
            _fyMax = vMax.Y;

            _vMin = vMin;
            _vMax = vMax;
        }

        /// <summary>
        /// Edges count as inside, so a point exactly on MaxX is contained.
        /// </summary>
        public bool Contains(ref Vector2 v)
        {
            if (v.X < _fxMin || v.X > _fxMax || v.Y < _fyMin || v.Y > _fyMax)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Extends the rectangle into a box spanning all heights, with the rectangle's Y placed on
        /// the box's Z. The ray therefore hits whenever its X/Z path crosses the rectangle,
        /// whatever its height. f is null on a miss.
        /// </summary>
        public void Intersects(ref Ray r, out float? f)
        {
            Vector3 min = new Vector3(_fxMin, float.MinValue, _fyMin);
            Vector3 max = new Vector3(_fxMax, float.MaxValue, _fyMax);
            BoundingBox bb = new BoundingBox(min, max);
            bb.Intersects(ref r, out f);
        }

        public float MinX
        {
            get { return _fxMin; }
            set { _fxMin = value; _vMin.X = value; }
        }

        public float MinY
        {
            get { return _fyMin; }
            set { _fyMin = value; _vMin.Y = value; }
        }

        public float MaxX
        {
            get { return _fxMax; }
            set { _fxMax = value; _vMax.X = value; }
        }

        public float MaxY
        {
            get { return _fyMax; }
            set { _fyMax = value; _vMax.Y = value; }
        }

        public Vector2 Min { get { return _vMin; } }
        public Vector2 Max { get { return _vMax; } }


        private float _fxMin;
        private float _fyMin;
        private float _fxMax;
        private float _fyMax;

        private Vector2 _vMin;
        private Vector2 _vMax;
    }

    public class QuadtreeNode
    {
        BoundingQuad _limits;
        int _maxDepth;
        List<Triangle> _data;
        QuadtreeNode[] _nodes;

        /// <summary>
        /// maxDepth is how many more times this node may split; a value of 0 or less makes it a
        /// leaf that stores triangles directly.
        /// </summary>
        public QuadtreeNode(int maxDepth, float minx, float miny, float maxx, float maxy)
        {
            _maxDepth = maxDepth;
            _limits.MinX = minx;
            _limits.MinY = miny;
            _limits.MaxX = maxx;
            _limits.MaxY = maxy;
        }

        /// <summary>
        /// Division happens before the first triangle is stored, so a node with maxDepth above 0
        /// never holds data of its own, and a leaf never gets children. A triangle goes into every
        /// child it touches, so one triangle can sit in many leaves; if it touches no child, it is
        /// stored nowhere.
        /// </summary>
        internal void Insert(Triangle tri)
        {
            if (_nodes == null)
            {
                if (_maxDepth > 0)
                {
                    Divide();
                }
            }

            if (_nodes != null)
            {
                bool[] q = Quadrant(ref tri);
                for (int i = 0; i < q.Length; i++)
                {
                    if (q[i])
                    {
                        _nodes[i].Insert(tri);
                    }
                }
            }
            else
            {
                if (_data == null)
                    _data = new List<Triangle>();
                _data.Add(tri);
            }
        }

        /// <summary>
        /// This uses the same Quadrant test as Insert, so the triangle's vertices must be unchanged
        /// since insertion for every copy to be reached. List.Remove drops only the first matching
        /// entry in each leaf.
        /// </summary>
        internal void Remove(Triangle triangle)
        {
            if (_nodes != null)
            {
                bool[] q = Quadrant(ref triangle);
                for (int i = 0; i < q.Length; i++)
                {
                    if (q[i])
                    {
                        _nodes[i].Remove(triangle);
                    }
                }
            }
            else if (_data != null)
            {
                _data.Remove(triangle);
            }
        }

        /// <summary>
        /// A child is touched when an edge of the triangle starts in it or crosses it, or when the
        /// child lies under the triangle with no edge in it (its centre is inside the triangle).
        /// </summary>
        bool[] Quadrant(ref Triangle tri)
        {
            bool[] q = new bool[4];

            // Test each quadrant against 3 triangle segments
            for (int i = 0; i < q.Length; i++)
            {
                bool intersect = false;

                for (int j = 0; j < 3 && !intersect; j++)
                {
                    // idx wraps 2 back to 0, so the third pass tests the closing edge from vertex
                    // 2 to vertex 0.
                    int idx = (j + 1) % 3;
                    Vector3 vFirst = tri.Vertex[j];
                    Vector3 vSecond = tri.Vertex[idx];

                    Vector3 vSeg = vSecond - vFirst;
                    Ray ray = new Ray(vFirst, vSeg);
                    float? f;
                    _nodes[i]._limits.Intersects(ref ray, out f);

                    // The ray's direction is the whole edge, so the hit distance is in edge
                    // lengths: it counts only between the edge's two ends, from 0 up to 1.
                    intersect = f.HasValue && f >= 0.0f && f <= 1.0f;
                }
                Vector2 centre = (_nodes[i]._limits.Min + _nodes[i]._limits.Max) * 0.5f;
                q[i] = intersect || Inside(ref tri, ref centre);
            }

            return q;
        }

        /// <summary>
        /// Tells if the point (X, world Z) is inside the triangle seen from above, either winding.
        /// </summary>
        static bool Inside(ref Triangle tri, ref Vector2 p)
        {
            // side is the 2D cross product of edge a→b and a→p in X/Z. p counts as inside when no
            // two edges give opposite signs, so points on an edge count as inside. Example:
            // triangle (0,0),(2,0),(0,2) with p (0.5,0.5) gives sides 1, 2 and 1, all positive, so
            // the result is true.
            bool neg = false, pos = false;
            for (int j = 0; j < 3; j++)
            {
                Vector3 a = tri.Vertex[j];
                Vector3 b = tri.Vertex[(j + 1) % 3];
                float side = (b.X - a.X) * (p.Y - a.Z) - (b.Z - a.Z) * (p.X - a.X);
                neg |= side < 0.0f;
                pos |= side > 0.0f;
            }
            return !(neg && pos);
        }

        /// <summary>
        /// Returns the whole triangle list of the leaf containing pos, unfiltered; the list is the
        /// leaf's own instance. A point on a border between children goes to the lowest-numbered
        /// child that contains it. Null is returned for an empty leaf or when no child contains
        /// pos.
        /// </summary>
        internal List<Triangle> Test(ref Vector2 pos)
        {
            if (_data != null)
            {
                return _data;
            }
            else if (_nodes != null)
            {
                for (int i = 0; i < _nodes.Length; i++)
                {
                    if (TestQuadrant(ref pos, i))
                    {
                        return _nodes[i].Test(ref pos);
                    }
                }
            }
            else
            {
                return _data;
            }
            return null;
        }

        /// <summary>
        /// Children are numbered 0 for low X and low Y, 1 for high X and low Y, 2 for low X and
        /// high Y, and 3 for high X and high Y; each is one level shallower. Example: limits 0..10
        /// on both axes give child 1 the range X 5..10, Y 0..5.
        /// </summary>
        void Divide()
        {
            _nodes = new QuadtreeNode[4];
            float xhalf = (_limits.MaxX + _limits.MinX) * 0.5f;
            float yhalf = (_limits.MaxY + _limits.MinY) * 0.5f;
            float minx = _limits.MinX;
            float maxx = _limits.MaxX;
            float miny = _limits.MinY;
            float maxy = _limits.MaxY;
            _nodes[0] = new QuadtreeNode(this._maxDepth - 1, minx, miny, xhalf, yhalf);
            _nodes[1] = new QuadtreeNode(this._maxDepth - 1, xhalf, miny, maxx, yhalf);
            _nodes[2] = new QuadtreeNode(this._maxDepth - 1, minx, yhalf, xhalf, maxy);
            _nodes[3] = new QuadtreeNode(this._maxDepth - 1, xhalf, yhalf, maxx, maxy);
        }

        bool TestQuadrant(ref Vector2 pos, int q)
        {
            return _nodes[q]._limits.Contains(ref pos);
        }

        /// <summary>
        /// Bit 0 is set when X lies past the midpoint and bit 1 when Y does, matching Divide's
        /// numbering. A point exactly on a midpoint goes to the lower side. Example: (7,3) within
        /// 0..10 gives 1.
        /// </summary>
        int Quadrant(ref Vector2 pos)
        {
            float xhalf = (_limits.MinX + _limits.MaxX) * 0.5f;
            float yhalf = (_limits.MinY + _limits.MaxY) * 0.5f;

            int q = 0;
            if (pos.X > xhalf)
                q++;
            if (pos.Y > yhalf)
                q += 2;

            return q;
        }

        public BoundingQuad Limits { get { return _limits; } }


        /// <summary>
        /// Conditional DEBUG removes calls to this method from builds that do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public void _Draw(List<Triangle> tris)
        {
            if (_nodes != null)
            {
                for (int i = 0; i < 4; i++)
                {
                }
            }

            if (_data != null)
            {
                for (int i = 0; i < _data.Count; i++)
                {
                    tris.Add(_data[i]);
                }
            }
        }
    }

    public class Quadtree
    {
        private QuadtreeNode _root;

        /// <summary>
        /// World X becomes the quad's X and world Z becomes its Y; the Y components of the bounds
        /// are ignored.
        /// </summary>
        public Quadtree(Vector3 minbound, Vector3 maxbound, int maxDepth)
        {
            float minx, miny, maxx, maxy;
            minx = minbound.X;
            miny = minbound.Z;
            maxx = maxbound.X;
            maxy = maxbound.Z;
            _root = new QuadtreeNode(maxDepth, minx, miny, maxx, maxy);
        }

        public void Insert(Triangle tri)
        {
            _root.Insert(tri);
        }

        public void Remove(List<Triangle> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                _root.Remove(list[i]);
            }
        }

        public List<Triangle> Test(ref Vector2 pos)
        {
            return _root.Test(ref pos);
        }

        public Vector2 MinBound { get { return _root.Limits.Min; } }
        public Vector2 MaxBound { get { return _root.Limits.Max; } }

        [Conditional("DEBUG")]
        public void _Draw(List<Triangle> tris)
        {
        }

    }

    public class ListQuadtree
    {
        public ListQuadtree(int iCount)
        {
            _quads = new List<Quadtree>(iCount);
        }

        public void AddQuadtree(Quadtree q)
        {
            _quads.Add(q);
        }

        public List<Quadtree> Quadtrees
        {
            get { return _quads; }
        }

        public void RemoveAll()
        {
            _quads.Clear();
        }

        /// <summary>
        /// Only the first tree in list order whose bounds contain the point is searched, so where
        /// trees overlap the earlier one wins. Null is returned when no tree contains the point.
        /// </summary>
        public List<Triangle> Test(ref Vector2 v2)
        {
            foreach (Quadtree q in _quads)
            {
                // Tells if the position is inside one of the bounding of the quadtrees
                if (v2.X >= q.MinBound.X &&
                   v2.Y >= q.MinBound.Y &&
                   v2.X <= q.MaxBound.X &&
                   v2.Y <= q.MaxBound.Y)
                {
                    return q.Test(ref v2);
                }
            }
            return null;
        }

        private List<Quadtree> _quads;
    }
}
