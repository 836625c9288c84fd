/*
 * Checks that ListQuadtree.Test, given an x,z point, returns the triangles stored in the leaf of
 * whichever added quadtree lies under it, in insertion order, or null when there are none. Tri
 * builds triangles at height 1 in the x,z plane, and the three trees sit at x 0, 100 and 200 so
 * their points stay apart.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Build.Assets.Geometry;
using Build.Assets.Grx;
using Xunit;

namespace Core.Tests
{
    public class ListQuadtreeTests
    {
        static Triangle Tri(float x0, float z0, float x1, float z1, float x2, float z2)
        {
            Vector3 p0 = new Vector3(x0, 1, z0), p1 = new Vector3(x1, 1, z1), p2 = new Vector3(x2, 1, z2);
            return new Triangle(ref p0, ref p1, ref p2);
        }

        static List<Triangle> Test(ListQuadtree list, float x, float z)
        {
            Vector2 v = new Vector2(x, z);
            return list.Test(ref v);
        }

        [Fact]
        public void Test_GivesTrianglesOfTheLeafUnderThePoint()
        {
            Quadtree near = new Quadtree(Vector3.Zero, new Vector3(8, 10, 8), 2);
            Triangle small = Tri(0.5f, 0.5f, 1.5f, 0.5f, 0.5f, 1.5f);   // inside one leaf
            Triangle big = Tri(-1, -1, 20, -1, -1, 20);                 // covers the tree, edges outside
            near.Insert(small);
            near.Insert(big);
            Quadtree far = new Quadtree(new Vector3(100, 0, 0), new Vector3(108, 0, 8), 2);
            Triangle crossing = Tri(101, 1, 107, 1, 101, 7);
            far.Insert(crossing);
            // Edges longer than 1 reach no leaf beyond their ends.
            Quadtree wide = new Quadtree(new Vector3(200, 0, 0), new Vector3(216, 0, 16), 2);
            Triangle corner = Tri(208.5f, 8.5f, 211.5f, 8.5f, 208.5f, 11.5f);
            wide.Insert(corner);
            ListQuadtree list = new ListQuadtree(3);
            list.AddQuadtree(near);
            list.AddQuadtree(far);
            list.AddQuadtree(wide);

            Assert.Equal(new[] { small, big }, Test(list, 1, 1));
            Assert.Equal(new[] { big }, Test(list, 5, 5));
            Assert.Equal(new[] { crossing }, Test(list, 105, 3));
            // (107, 7) is inside the far tree but past the crossing triangle's long edge, where x
            // + z = 108, and the answer there is null rather than an empty list.
            Assert.Null(Test(list, 107, 7));
            // (50, 50) lies in none of the three trees.
            Assert.Null(Test(list, 50, 50));
            Assert.Equal(new[] { corner }, Test(list, 210, 10));
            Assert.Null(Test(list, 214, 10));

            // The list sees a removal made on a tree after that tree was added to it.
            near.Remove(new List<Triangle> { small });
            Assert.Equal(new[] { big }, Test(list, 1, 1));
        }
    }
}
