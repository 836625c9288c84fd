/*
 * Builds a box-shaped rigid body in the JigLibX physics world and exposes thin wrappers over it.
 * The constructor centres the box primitive on the skin origin, derives mass, then shifts the skin
 * so the centre of mass sits on the body origin before enabling the body. Callers push it with
 * world-space impulses, teleport it with MoveTo and read its spin, and Clear takes skin and body
 * back out of the physics system.
 */
using Build.Assets.Logic;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using Microsoft.Xna.Framework;

namespace Core.Physic.PhysicObjects
{
    public class BoxObject : PhysicObject
    {
        public BoxObject(int id, ArchetypePhysic.PhysicGroup iGroup, ArchetypePhysic.PhysicGroup iIgnoreGroup, Vector3 scale, Matrix orientation, Vector3 position, Vector3 material, float mass) : base(id, iGroup, iIgnoreGroup, "physic\\box", true)
        {
            Vector3 translation = new Vector3();
            // Rotating the side lengths by the orientation gives the box diagonal in local axes;
            // minus half of it is the corner that centres the box on the origin, e.g. scale
            // (2,4,2) with identity orientation puts the corner at (-1,-2,-1).
            Vector3.Transform(ref scale, ref orientation, out translation);

            Vector3 boxPos = -translation*0.5f;
            Box primitive = new Box(boxPos, orientation, scale);
            Skin.AddPrimitive(primitive, new MaterialProperties(material.X, material.Y, material.Z));
            Body.CollisionSkin = Skin;
            SetMass(JigLibX.Geometry.PrimitiveProperties.MassDistributionEnum.Solid, JigLibX.Geometry.PrimitiveProperties.MassTypeEnum.Mass, mass);
            Body.MoveTo(position, Matrix.Identity);
            // SetMass has just computed CoM from the primitive, so shifting the skin by -CoM keeps
            // the body position at the centre of mass.
            Skin.ApplyLocalTransform(new Transform(-CoM, Matrix.Identity));
            Body.ApplyGravity = false;
            Body.SetActivityThreshold(0.01f, 0.01f);
            Scale = scale;
            Skin.callbackFn += OnCollision;
            Body.EnableBody();
        }

        public override void Clear()
        {
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.RemoveCollisionSkin(Skin);
            PhysicsSystem.CurrentPhysicsSystem.RemoveBody(Body);
            base. Clear();
        }

        public void Force(Vector3 impulse)
        {
            Body.ApplyWorldImpulse(impulse);
        }

        public void ForceAngular(Vector3 angImpulse)
        {
            Body.ApplyWorldAngImpulse(angImpulse);
        }

        public void MoveTo(ref Vector3 pos, ref Matrix mat)
        {
            Body.MoveTo(pos, mat);
        }

        public Vector3 GetAngularVelocity(bool bDiff)
        {
            if (bDiff)
                return Body.AngularVelocity - Body.OldAngVel;
            return Body.AngularVelocity;
        }

        private bool OnCollision(CollisionSkin skin0, CollisionSkin skin1)
        {
            // Returns false only when a skin is tested against itself; every pair of distinct
            // skins is accepted.
            if (skin0 != skin1)
                return true;
            return false;
        }
    }
}
