using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Build.Assets.Logic;
using Core.Physic;
using Core.Physic.PhysicObjects;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;
using static Build.Assets.Logic.ArchetypePhysic;
using static Core.Tests.XnbWriter;

namespace Core.Tests
{
    [Collection("Graphics")]
    public class PhysicsTests
    {
        readonly GraphicsFixture _gfx;

        public PhysicsTests(GraphicsFixture gfx) { _gfx = gfx; }

        /// <summary>
        /// Runs the test on a new manager (the engine keeps one, and Clear ends it for good) and
        /// clears it afterwards, which ends its worker thread.
        /// </summary>
        void WithManager(Action<PhysicManager> test)
        {
            typeof(PhysicManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            PhysicManager pm = PhysicManager.CreateInstance(_gfx.Game, 0, 0);
            try { test(pm); }
            finally { pm.Clear(); }
        }

        /// <summary>Frames of 1/60 s: each Update starts a step on the worker; this waits for it.</summary>
        internal static void Step(PhysicManager pm, int frames)
        {
            GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60));
            for (int i = 0; i < frames; i++)
            {
                pm.Update(time);
                while (!pm.ProcessHasEnd)
                    Thread.Sleep(0);
            }
        }

        internal static PhysicMultiObject Dummy(PhysicManager pm, int id, Vector3 size, Vector3 position)
        {
            return pm.CreateDummyPhysicObject(id, new ArchetypePhysic(), size, Vector3.Zero, Matrix.Identity, position, "dummy");
        }

        [Fact]
        public void World_StepsOnItsThread_ClearReleasesObjectsAndEndsTheThread()
        {
            WithManager(pm =>
            {
                Thread worker = (Thread)typeof(PhysicManager).GetField("_processThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pm);
                PhysicMultiObject a = Dummy(pm, 1, Vector3.One, new Vector3(0, 10, 0));
                PhysicMultiObject b = Dummy(pm, 2, Vector3.One, new Vector3(5, 10, 0));

                Step(pm, 30);
                Assert.InRange(a.Position.Y, 8.0f, 9.5f);

                pm.Clear();
                Assert.True(worker.Join(2000));
                Assert.False(PhysicsSystem.CurrentPhysicsSystem.RemoveBody(a.Body));
                Assert.False(PhysicsSystem.CurrentPhysicsSystem.RemoveBody(b.Body));
            });
        }

        [Fact]
        public void Primitives_DroppedOnAnImmovableBox_RestOnIt_AndAForceMovesABox()
        {
            WithManager(pm =>
            {
                BoxObject floor = new BoxObject(-1, PhysicGroup.Box, PhysicGroup.None, new Vector3(20, 1, 20), Matrix.Identity, new Vector3(0, -0.5f, 0), Vector3.Zero, 100);
                floor.Body.Immovable = true;
                BoxObject box = new BoxObject(-1, PhysicGroup.Box, PhysicGroup.None, Vector3.One, Matrix.Identity, new Vector3(0, 3, 0), Vector3.Zero, 1);
                box.Body.ApplyGravity = true;
                SphereObject ball = new SphereObject(-1, PhysicGroup.Box, PhysicGroup.None, 0.5f, Matrix.Identity, new Vector3(4, 3, 0), Vector3.Zero, PrimitiveProperties.MassTypeEnum.Mass, 1);

                Step(pm, 120);
                Assert.Equal(0.5f, box.Position.Y, 0.05f);
                Assert.Equal(0.5f, ball.Position.Y, 0.05f);
                Assert.InRange(box.Velocity.Length(), 0, 0.2f);

                box.Force(new Vector3(2, 0, 0));
                Step(pm, 30);
                Assert.InRange(box.Position.X, 0.5f, 1.5f);
                Assert.Equal(0.5f, box.Position.Y, 0.05f);
            });
        }

        [Fact]
        public void Contact_ReachesBothObjectsRecords_WithOppositeNormals()
        {
            WithManager(pm =>
            {
                PhysicMultiObject ground = Dummy(pm, 1, new Vector3(10, 1, 10), Vector3.Zero);
                ground.Body.Immovable = true;
                PhysicMultiObject box = Dummy(pm, 2, Vector3.One, new Vector3(0, 1.5f, 0));

                Step(pm, 40);
                ObjectCollision mine = Assert.Single(box.Collisions);
                ObjectCollision theirs = Assert.Single(ground.Collisions);
                Assert.Same(ground, mine.ObjectCollide);
                Assert.Same(box, theirs.ObjectCollide);
                Assert.Equal(Vector3.Up, mine.Normal);
                Assert.Equal(Vector3.Down, theirs.Normal);
                Assert.False(mine.OtherIsHeightMap);
            });
        }

        [Fact]
        public void Archetype_GroupNamesReadAsFlags_AndWriteBackAsNames()
        {
            string dir = Directory.CreateTempSubdirectory("xnb").FullName;
            ArchetypePhysic archetype = AssetReaderTests.Load<ArchetypePhysic>(dir, new GameServiceContainer(),
                new[] { Of<ReflectiveReader<ArchetypePhysic>>(), Mg("StringReader") }, w =>
            {
                w.Str(2, "ship,STATICMESH");
                w.Str(2, "helicopter");
            });
            Directory.Delete(dir, true);

            Assert.Equal(PhysicGroup.StaticMesh | PhysicGroup.Ship, archetype.IgnoreGroupCollision);
            Assert.Equal(PhysicGroup.Helicopter, archetype.GroupCollision);
            Func<string, object> name = p => typeof(ArchetypePhysic).GetProperty(p, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(archetype);
            Assert.Equal("StaticMesh,Ship", name("IgnoreCollisionNames"));
            Assert.Equal("Helicopter", name("GroupCollisionName"));
        }
    }
}
