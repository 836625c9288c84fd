/*
 * Holds one collision record: the other object, the primitive index on each side, whether the
 * other side is a height map, water depth, maximum solid penetration, both speeds, contact normal
 * and position.
 */
using Microsoft.Xna.Framework;
using Core.Physic.PhysicObjects;

namespace Core.Physic
{
    /// <summary>
    /// This struct represents a collision between some objects
    /// </summary>
    public struct ObjectCollision
    {
        public PhysicObject ObjectCollide;

        public int MyPrimitiveIdx;
        public int OtherPrimitiveIdx;

        public bool OtherIsHeightMap;

        public float WaterDepth;
        public float MaxSolidPenetration;
        public Vector3 Speed;
        public Vector3 OtherSpeed;
        public Vector3 Normal;
        public Vector3 CollisionPosition;
    }
}
