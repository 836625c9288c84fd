// Stand-in for the JigLibX physics engine (no package registry serves it), written only from how
// this project calls it: a placement made of a position and a rotation.
using Microsoft.Xna.Framework;

namespace JigLibX.Math
{
    public struct Transform
    {
        public Vector3 Position;
        public Matrix Orientation;

        public Transform(Vector3 position, Matrix orientation)
        {
            Position = position;
            Orientation = orientation;
        }
    }
}
