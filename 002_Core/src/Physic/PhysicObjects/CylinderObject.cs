/*
 * Builds a rigid body shaped as a cylinder. A capsule gives the rounded length, and two square
 * boxes inscribed in its radius, one turned 45° about Z, fill out an octagonal cross-section. The
 * body gets a solid density-based mass, the skin is recentred on the centre of mass,
 * cylinder-style inertia overrides the computed one, and the body is placed and enabled. End
 * removes the skin and body from the current physics system.
 */
using System;
using Microsoft.Xna.Framework;
using static Build.Assets.Logic.ArchetypePhysic;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;

namespace Core.Physic.PhysicObjects
{
    public class CylinderObject : PhysicObject
    {
        public CylinderObject(int id, PhysicGroup iGroup, PhysicGroup iIgnoreGroup, float radius, float length, Matrix orientation, Vector3 position, Vector3 material)
            : base(id, iGroup, iIgnoreGroup, "physic\\cylinder", true)
        {
            body = new Body();
            collision = new CollisionSkin(body);

            // The capsule's straight part is length - 2·radius, so length must be at least twice
            // the radius. e.g. radius 1 and length 3 leave a segment of 1.
            if (length - 2 * radius < 0)
            {
                throw new ArgumentException("Radius must be at least half length");
            }

            Capsule cm = new Capsule(Vector3.Zero, Matrix.Identity, radius, length - 2 * radius);
            // r·√2 is the side of a square inscribed in a circle of radius r; e.g. r 1 gives
            // ≈1.414. sidetrans centres the square on the axis and starts the box at z = -radius.
            float sidelen = (2 * radius) / (float)Math.Sqrt(2);
            Vector3 sidetrans = new Vector3(-0.5f * sidelen, -0.5f * sidelen, -radius);
            Box shapeBox = new Box(sidetrans, Matrix.Identity, new Vector3(sidelen, sidelen, length));
            // The offset is rotated with the box so the turned square stays centred.
            Box shapeBox2 = new Box(Vector3.Transform(sidetrans, Matrix.CreateRotationZ(MathHelper.PiOver4)), Matrix.CreateRotationZ(MathHelper.PiOver4), new Vector3(sidelen, sidelen, length));

            collision.AddPrimitive(cm, new MaterialProperties(material.X, material.Y, material.Z));
            collision.AddPrimitive(shapeBox, new MaterialProperties(material.X, material.Y, material.Z));
            collision.AddPrimitive(shapeBox2, new MaterialProperties(material.X, material.Y, material.Z));

            body.CollisionSkin = collision;

            SetMass(JigLibX.Geometry.PrimitiveProperties.MassDistributionEnum.Solid, JigLibX.Geometry.PrimitiveProperties.MassTypeEnum.Density, 1.0f);
            // Shifts the primitives by -CoM so the centre of mass sits at the body's origin.
            collision.ApplyLocalTransform(new JigLibX.Math.Transform(-CoM, Matrix.Identity));

            float mass = body.Mass;
            // h is half the capsule's straight part, and each inertia includes a mass·h² term.
            // e.g. mass 2, radius 1, length 4 gives h 1, inertiaX 3 and inertiaY ≈ 5.17.
            float h = ((length - 2 * radius) * 0.5f);
            float inertiaX = 0.5f * mass * radius * radius + mass * h * h;
            float inertiaY = 0.25f * mass * radius * radius + (1.0f / 12.0f) * mass * length * length + mass * h * h;
            float inertiaZ = inertiaY;
            body.SetBodyInertia(inertiaX, inertiaY, inertiaZ);

            // Turned 90° about X so that the cylinder stands upright, then by the given orientation.
            body.MoveTo(position, Matrix.CreateRotationX(MathHelper.PiOver2) * orientation);
            body.EnableBody();

            // Holds radius, radius and half the length.
            scale = new Vector3(radius, radius, length * 0.5f);
        }

        /// <summary>
        /// Removes the collision skin first, then the body, from the current physics system.
        /// </summary>
        public virtual void End()
        {
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.RemoveCollisionSkin(Skin);
            PhysicsSystem.CurrentPhysicsSystem.RemoveBody(Body);
        }
    }
}
