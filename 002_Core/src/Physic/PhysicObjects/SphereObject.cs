/*
 * Builds a sphere rigid body: a sphere primitive of the given radius, centred on the local origin,
 * with material X, Y and Z passed in order to MaterialProperties, becomes the body's collision
 * skin; mass is then set, and the body is placed and enabled.
 */
using System;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Collision;
using Build.Assets.Logic;
using Build.Assets.Grx;

namespace Core.Physic.PhysicObjects
{
    /// <summary>
    /// Specialized version of PhysicObject for sphere
    /// </summary>
    public class SphereObject : PhysicObject
    {
        public SphereObject(int id, ArchetypePhysic.PhysicGroup iGroup, ArchetypePhysic.PhysicGroup iIgnoreGroup, float radius, Matrix orientation,
            Vector3 position, Vector3 material, PrimitiveProperties.MassTypeEnum masstype, float mass)
            : base( id, iGroup, iIgnoreGroup, "physic\\sphere", true)
        {
            // add primitives
            collision.AddPrimitive(new Sphere(new Vector3(0, 0, 0), radius),
                new MaterialProperties(material.X, material.Y, material.Z));

            // setup the body
            body.CollisionSkin = collision;

            SetMass(PrimitiveProperties.MassDistributionEnum.Solid, masstype, mass);

            // move the object in place
            body.MoveTo(position + this.CoM, orientation);

            // The body is moved to position plus CoM and the skin is shifted by -CoM, so the two
            // offsets cancel and the sphere sits at position.
            collision.ApplyLocalTransform(new JigLibX.Math.Transform(-CoM, Matrix.Identity));

            // enable the body in the engine
            body.EnableBody();

            scale = Vector3.One * radius;
        }
    }
}
