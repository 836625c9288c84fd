/*
 * Holds a triangle as three vertices plus the plane through them, and loads it from compiled
 * content. The three-point constructor and UpdateNormal derive the plane from the vertices, while
 * the Vertex and Plane setters and the content reader store whatever they are given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.Runtime.CompilerServices;

namespace Build.Assets.Geometry
{

    public class Triangle
    {
        private Plane _plane = default(Plane);
        private Vector3[] _vertex = new Vector3[3];

        public Triangle()
        {
        }

        /// <summary>
        /// The plane is built from the points in this order, so swapping two points flips its
        /// normal.
        /// </summary>
        public Triangle(ref Vector3 p0, ref Vector3 p1, ref Vector3 p2)
        {
            _vertex[0] = p0;
            _vertex[1] = p1;
            _vertex[2] = p2;
            _plane = new Plane(p0, p1, p2);
        }

        public Vector3[] Vertex
        {
            get
            {
                return _vertex;
            }
            set
            {
                _vertex = value;
            }
        }

        public Plane Plane
        {
            get
            {
                return _plane;
            }
            set
            {
                _plane = value;
            }
        }

        /// <summary>
        /// Call this after changing the vertices, because the Vertex setter leaves the plane as it
        /// was.
        /// </summary>
        public void UpdateNormal()
        {
            _plane = new Plane(_vertex[0], _vertex[1], _vertex[2]);
        }
    }

    public class TriangleAssetContentReader : ContentTypeReader<Triangle>
    {
        protected override Triangle Read(ContentReader input, Triangle existingInstance)
        {
            if (existingInstance != null)
            {
                // The plane is read from the stream rather than recomputed, so the writer must
                // emit the vertex array first and the plane second.
                existingInstance.Vertex = input.ReadObject<Vector3[]>();
                existingInstance.Plane = input.ReadObject<Plane>();

                return existingInstance;
            }
            else
            {
                Triangle tri = new Triangle();
                tri.Vertex = input.ReadObject<Vector3[]>();
                tri.Plane = input.ReadObject<Plane>();
                return tri;
            }
        }
    }
}
