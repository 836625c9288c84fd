/*
 * Builds a JigLibX capsule body: one capsule primitive with the given material values goes into
 * the collision skin, mass is set by density, and the body is placed at the requested position and
 * enabled; End later removes it from the current physics system.
 */
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core.Physic.PhysicObjects
{
    public class CapsuleObject : PhysicObject
    {
        public CapsuleObject(int id, Build.Assets.Logic.ArchetypePhysic.PhysicGroup iGroup, Build.Assets.Logic.ArchetypePhysic.PhysicGroup iIgnoreGroup, float radius, float length, Matrix orientation
            , Vector3 position, Vector3 material)
            : base( id, iGroup, iIgnoreGroup, "physic\\capsule",true )
        {
            // The capsule's start point is (-0.5, 0, 0) rotated by orientation. With identity
            // orientation it stays (-0.5, 0, 0).
            Vector3 capsulePos = Vector3.Transform(new Vector3(-0.5f, 0f, 0f), orientation);

            Capsule capsule = new Capsule(capsulePos,
                                          orientation, radius,
                                          length);



            collision.AddPrimitive(capsule, new MaterialProperties(material.X, material.Y, material.Z));
            Body.CollisionSkin = collision;

            SetMass(PrimitiveProperties.MassDistributionEnum.Solid,
                    PrimitiveProperties.MassTypeEnum.Density, 10);
            

            // The body is offset by CoM here, and the skin is shifted by -CoM just below, so the
            // two offsets cancel and the shape lands at position.
            body.MoveTo(position + CoM, Matrix.Identity);

            // move the collision skin the opposite way so that the
            // object is initially in the correct location
            collision.ApplyLocalTransform(new Transform(-CoM, Matrix.Identity));

            body.EnableBody();
            // X takes the length and Y and Z the radius.
            scale = new Vector3(length, radius, radius);
        }

        public virtual void End()
        {
            // Removes the body from whichever physics system is current when End is called.
            JigLibX.Physics.PhysicsSystem.CurrentPhysicsSystem.RemoveBody(Body);
        }
    }
}
