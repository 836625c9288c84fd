/*
 * Exercises PhysicManager and the JigLibX world it steps: bodies falling and resting, contact
 * records, archetype group names, level loading with floors and heightmaps, and helicopter, plane,
 * ship and box controllers. Most tests run inside WithManager, which builds a new manager and
 * clears it afterwards. They advance time with Step, which waits for the worker thread to finish
 * each step before the next frame or assertion. Archetypes and levels are written as .xnb files
 * into a per-test folder under the content root, so the content readers and PhysicManager.Load
 * read them from there. The constructor creates that folder and Dispose deletes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Build.Assets.Geometry;
using Build.Assets.Logic;
using Build.Assets.Physic;
using Core.Physic;
using Core.Physic.Controllers;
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
    public class PhysicsTests : IDisposable
    {
        readonly GraphicsFixture _gfx;
        readonly string _dir;
        /// <summary>
        /// Counts the levels written, so each LevelFile call in one test gets a new name.
        /// </summary>
        int _files;

        /// <summary>Level files go under the game's content folder, where Load finds them.</summary>
        public PhysicsTests(GraphicsFixture gfx)
        {
            _gfx = gfx;
            // The folder is named physics plus a GUID under the content root, so each test
            // instance writes to its own place while content names stay relative to that root.
            _dir = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, gfx.Game.Content.RootDirectory, "physics" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// The recursive delete takes every .xnb the test wrote.
        /// </summary>
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Runs the test on a new manager (the engine keeps one, and Clear ends it for good) and
        /// clears it afterwards, which ends its worker thread.
        /// </summary>
        void WithManager(Action<PhysicManager> test)
        {
            // Nulls the private static _instance field first, so CreateInstance builds this test's
            // manager on a new world rather than meeting the one an earlier test cleared.
            typeof(PhysicManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            PhysicManager pm = PhysicManager.CreateInstance(_gfx.Game, 0, 0);
            // Clear sits in finally, so a failed assertion still ends the worker thread before the
            // next test builds its own.
            try { test(pm); }
            finally { pm.Clear(); }
        }

        /// <summary>Frames of 1/60 s: each Update starts a step on the worker; this waits for it.</summary>
        internal static void Step(PhysicManager pm, int frames, Action<GameTime> eachFrame = null)
        {
            // One GameTime serves every frame: total time stays zero and only the elapsed 1/60 s
            // is given, so 60 frames make one second of simulation.
            GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60));
            for (int i = 0; i < frames; i++)
            {
                // eachFrame runs before Update, so a controller such as Pilot.Update has set its
                // input for the step that this frame starts.
                if (eachFrame != null)
                    eachFrame(time);
                pm.Update(time);
                // Spins, yielding, until the worker reports the step done; without the wait, the
                // next frame or an assertion could meet a world in the middle of a step.
                while (!pm.ProcessHasEnd)
                    Thread.Sleep(0);
            }
        }

        internal static PhysicMultiObject Dummy(PhysicManager pm, int id, Vector3 size, Vector3 position)
        {
            // A box of the given size with a default archetype, named dummy; the tests show it
            // falls under gravity and settles on whatever is below it.
            return pm.CreateDummyPhysicObject(id, new ArchetypePhysic(), size, Vector3.Zero, Matrix.Identity, position, "dummy");
        }

        /// <summary>An archetype as the content pipeline gives it: groups by name.</summary>
        ArchetypePhysic Archetype(string group, string ignore)
        {
            // The ignore names are written first and the group name second, both through the
            // StringReader; the archetype test shows which string reaches which property.
            return AssetReaderTests.Load<ArchetypePhysic>(_dir, new GameServiceContainer(),
                new[] { Of<ReflectiveReader<ArchetypePhysic>>(), Mg("StringReader") }, w => { w.Str(2, ignore); w.Str(2, group); });
        }

        static PhysicPrimitiveAsset Prim(PhysicPrimitiveAsset.Primitive type, Vector3 position, float d1, float d2, float d3)
        {
            PhysicPrimitiveAsset prim = new PhysicPrimitiveAsset();
            prim.Name = "Part_" + type;
            prim.Type = type;
            // Only a translation here; a test may replace Transform afterwards, as the turned hull
            // does.
            prim.Transform = Matrix.CreateTranslation(position);
            prim.Distance1 = d1;
            prim.Distance2 = d2;
            prim.Distance3 = d3;
            prim.MaterialParams = new Vector3(0, 0.5f, 0.5f);
            return prim;
        }

        static PhysicAsset Shape(params PhysicPrimitiveAsset[] prims)
        {
            PhysicAsset asset = new PhysicAsset();
            asset.Volumes.AddRange(prims);
            return asset;
        }

        /// <summary>A flat 3 x 3 heightmap from pos, spacing apart.</summary>
        static PhysicHeightMapAsset Heightmap(string name, Vector3 pos, float spacing)
        {
            // Nine zero heights make the map flat at pos.Y; with spacing 10 from the origin the
            // box runs to (20, 0, 20), as the level test expects.
            PhysicHeightMapAsset map = new PhysicHeightMapAsset(name, 3, 3, new float[9]);
            map.Position = pos;
            map.Scale = new Vector2(spacing);
            map.BoundingBox = new BoundingBox(pos, pos + new Vector3(2 * spacing, 0, 2 * spacing));
            return map;
        }

        /// <summary>A floor of one triangle at height y, over x and z from 12 to 18.</summary>
        static PhysicFloorAsset Deck(float y)
        {
            Vector3 a = new Vector3(12, y, 12), b = new Vector3(12, y, 18), c = new Vector3(18, y, 12);
            // The triangle a, b, c covers the half of the square where x + z is at most 30.
            PhysicFloorAsset floor = new PhysicFloorAsset(1, new BoundingBox(a, new Vector3(18, y, 18)));
            floor.FloorTriangles.Add(new Triangle(ref a, ref b, ref c));
            return floor;
        }

        /// <summary>Writes the level's .xnb and gives the name PhysicManager.Load takes.</summary>
        string LevelFile(PhysicAsset level)
        {
            // Names run level1, level2 and so on within one test's folder.
            string name = "level" + (++_files);
            XnbWriter.Write(Path.Combine(_dir, name + ".xnb"), level);
            // Returned as folder/name with no extension, relative to the content root, which is
            // the form a content asset name takes.
            return Path.Combine(Path.GetFileName(_dir), name);
        }

        [Fact]
        public void World_StepsOnItsThread_ClearReleasesObjectsAndEndsTheThread()
        {
            WithManager(pm =>
            {
                // Reads the private _processThread so the test can check that Clear ends it.
                Thread worker = (Thread)typeof(PhysicManager).GetField("_processThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pm);
                PhysicMultiObject a = Dummy(pm, 1, Vector3.One, new Vector3(0, 10, 0));
                PhysicMultiObject b = Dummy(pm, 2, Vector3.One, new Vector3(5, 10, 0));

                // Thirty frames are half a second of fall from y 10; the range allows for that
                // drop under gravity.
                Step(pm, 30);
                Assert.InRange(a.Position.Y, 8.0f, 9.5f);

                pm.Clear();
                // Clear must end the worker within two seconds, and afterwards neither body is
                // left in the current physics system.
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
                // The immovable floor box is 20 x 1 x 20 centred at y -0.5, so its top is at 0; a
                // unit box or a 0.5 sphere resting on it has its centre at 0.5.
                BoxObject floor = new BoxObject(-1, PhysicGroup.Box, PhysicGroup.None, new Vector3(20, 1, 20), Matrix.Identity, new Vector3(0, -0.5f, 0), Vector3.Zero, 100);
                floor.Body.Immovable = true;
                BoxObject box = new BoxObject(-1, PhysicGroup.Box, PhysicGroup.None, Vector3.One, Matrix.Identity, new Vector3(0, 3, 0), Vector3.Zero, 1);
                box.Body.ApplyGravity = true;
                SphereObject ball = new SphereObject(-1, PhysicGroup.Box, PhysicGroup.None, 0.5f, Matrix.Identity, new Vector3(4, 3, 0), Vector3.Zero, PrimitiveProperties.MassTypeEnum.Mass, 1);

                Step(pm, 120);
                Assert.Equal(0.5f, box.Position.Y, 0.05f);
                Assert.Equal(0.5f, ball.Position.Y, 0.05f);
                Assert.InRange(box.Velocity.Length(), 0, 0.2f);

                // Force is called once, before 30 frames; the box then moves along x while keeping
                // to the floor.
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
                // The ground's top is at 0.5 and the box's base at 1.0, so the box drops half a
                // unit and touches the ground within 40 frames.
                PhysicMultiObject ground = Dummy(pm, 1, new Vector3(10, 1, 10), Vector3.Zero);
                ground.Body.Immovable = true;
                PhysicMultiObject box = Dummy(pm, 2, Vector3.One, new Vector3(0, 1.5f, 0));

                Step(pm, 40);
                // One contact gives one record on each object, each naming the other; each normal
                // points from the other body toward the owner, up for the box and down for the
                // ground.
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
            // Group names are read without regard to case and may be listed with commas.
            ArchetypePhysic archetype = Archetype("helicopter", "ship,STATICMESH");

            Assert.Equal(PhysicGroup.StaticMesh | PhysicGroup.Ship, archetype.IgnoreGroupCollision);
            Assert.Equal(PhysicGroup.Helicopter, archetype.GroupCollision);
            Func<string, object> name = p => typeof(ArchetypePhysic).GetProperty(p, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(archetype);
            // Written back, the names come in a fixed order, StaticMesh before Ship, not the order
            // they were given in.
            Assert.Equal("StaticMesh,Ship", name("IgnoreCollisionNames"));
            Assert.Equal("Helicopter", name("GroupCollisionName"));

            // IgnoreStaticMesh is read as a set of six groups, listed in the assertion below.
            archetype = Archetype("destroypiece", "IgnoreStaticMesh");
            Assert.Equal(PhysicGroup.DestroyPiece, archetype.GroupCollision);
            Assert.Equal("Islands,StaticMesh,StaticProp,Ship,Plane,DestroyPiece", name("IgnoreCollisionNames"));
        }

        [Fact]
        public void Level_LoadAnswersFloorsAndHeightmaps_HoldsABox_UnloadRemovesThem()
        {
            PhysicAsset level = Shape(
                Prim(PhysicPrimitiveAsset.Primitive.Box, new Vector3(15, 2, 15), 1, 1, 1),
                Prim(PhysicPrimitiveAsset.Primitive.Sphere, new Vector3(15, 2, 5), 0.5f, 0, 0),
                Prim(PhysicPrimitiveAsset.Primitive.Capsule, new Vector3(5, 2, 15), 1, 0.3f, 0),
                Prim(PhysicPrimitiveAsset.Primitive.Cylinder, new Vector3(12, 2, 12), 2, 0.5f, 0));
            level.HeightMaps.Add(Heightmap("Island", Vector3.Zero, 10));
            // A single floor triangle at height 5 over x and z from 2 to 8; its plane has normal
            // Up and d -5, which is the plane y = 5.
            Vector3 a = new Vector3(2, 5, 2), b = new Vector3(2, 5, 8), c = new Vector3(8, 5, 2);
            PhysicFloorAsset floor = new PhysicFloorAsset(1, new BoundingBox(a, new Vector3(8, 5, 8)));
            floor.FloorTriangles.Add(new Triangle(ref a, ref b, ref c));
            floor.FloorTriangles[0].Plane = new Plane(Vector3.Up, -5);
            level.Floors.Add(floor);
            string path = LevelFile(level);

            WithManager(pm =>
            {
                pm.Load(path);
                Vector3 normal;
                // In these calls the second argument acts as a reach below the point: 5.5 down to
                // 5, and 1.5 down to the heightmap at 0, lie within 2, while 9 down to 0 does not,
                // so that call gives null.
                Assert.Equal(5f, pm.GetFloor(new Vector3(3, 5.5f, 3), 2, PhysicManager.FloorSearch.Both, out normal));
                // (15, 15) is off the floor triangle, so the answer comes from the flat Island
                // heightmap at 0, with an Up normal.
                Assert.Equal(0f, pm.GetFloor(new Vector3(15, 1.5f, 15), 2, PhysicManager.FloorSearch.StaticFloor, out normal));
                Assert.Equal(Vector3.Up, normal);
                Assert.Null(pm.GetFloor(new Vector3(15, 9, 15), 2, PhysicManager.FloorSearch.StaticFloor, out normal));
                Assert.Equal(1, pm.GetNumHeightMaps());
                Assert.Equal("Island", pm.GetHeightmapName(0));
                BoundingBox box;
                Assert.True(pm.GetHeightmapBoundingBox(0, out box));
                Assert.Equal(new Vector3(20, 0, 20), box.Max);
                // After Load the level's objects answer to id -1; after Unload they do not.
                Assert.NotNull(pm.GetObjectById(-1));

                // (9, 9) is off the floor triangle and inside the heightmap, so the box settles
                // with its centre 0.5 above 0.
                PhysicMultiObject dropped = Dummy(pm, 1, Vector3.One, new Vector3(9, 3, 9));
                Step(pm, 60);
                Assert.Equal(0.5f, dropped.Position.Y, 0.05f);

                // Objects with two decks, fixed and moving: Clear takes every deck away.
                PhysicAsset decks = Shape(Prim(PhysicPrimitiveAsset.Primitive.Box, Vector3.Zero, 1, 1, 1));
                decks.Floors.AddRange(new[] { Deck(3), Deck(6) });
                // Each object carries two decks, at y 3 and y 6, and is cleared at once; the point
                // (13, 6, 13) lies on the upper deck's triangle, yet neither search finds it after
                // Clear.
                pm.CreatePhysicObject(2, false, new ArchetypePhysic(), decks, Matrix.Identity, Vector3.Zero, "pier", false).Clear();
                pm.CreatePhysicObject(3, false, new ArchetypePhysic(), decks, Matrix.Identity, Vector3.Zero, "raft", true).Clear();
                Assert.Null(pm.GetFloor(new Vector3(13, 6, 13), 1, PhysicManager.FloorSearch.StaticFloor, out normal));
                Assert.Null(pm.GetFloor(new Vector3(13, 6, 13), 1, PhysicManager.FloorSearch.DynamicFloor, out normal));

                pm.Unload();
                // Unload removes the floors, heightmaps and level objects: the same query as
                // before gives null, and the box kept from before falls below 0 with nothing under
                // it.
                Assert.Null(pm.GetFloor(new Vector3(3, 5.5f, 3), 2, PhysicManager.FloorSearch.Both, out normal));
                Assert.Equal(0, pm.GetNumHeightMaps());
                Assert.Null(pm.GetObjectById(-1));
                Step(pm, 30);
                Assert.True(dropped.Position.Y < 0);

                // A second Load into the same manager brings the heightmap back.
                pm.Load(path);
                Step(pm, 5);
                Assert.Equal(1, pm.GetNumHeightMaps());
            });
        }

        [Fact]
        public void DynamicCollisions_SwitchOnTheLevelPrimitivesAroundATrackedObject()
        {
            PhysicAsset level = Shape(
                Prim(PhysicPrimitiveAsset.Primitive.None, Vector3.Zero, 0, 0, 0),
                Prim(PhysicPrimitiveAsset.Primitive.Box, new Vector3(110, 2, 110), 1, 1, 1),
                Prim(PhysicPrimitiveAsset.Primitive.Box, new Vector3(-5, 2, -5), 2, 2, 2),
                Prim(PhysicPrimitiveAsset.Primitive.Box, new Vector3(22, 2, 22), 1, 1, 1));
            // Heightmap A covers x and z from 100 to 120, B from 0 to 40, and C from 15 to 27.
            level.HeightMaps.Add(Heightmap("A", new Vector3(100, 0, 100), 10));
            level.HeightMaps.Add(Heightmap("B", Vector3.Zero, 20));
            // C lies inside B: the box at 22 belongs to both.
            level.HeightMaps.Add(Heightmap("C", new Vector3(15, 0, 15), 6));
            string path = LevelFile(level);

            WithManager(pm =>
            {
                pm.Load(path);
                // The private _primitivesLoaded list holds the level parts; as the assertions
                // show, index 0 is the box at 110, index 1 the box at -5 and index 2 the box at
                // 22.
                List<PhysicObject> prims = (List<PhysicObject>)typeof(PhysicManager).GetField("_primitivesLoaded", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pm);
                PhysicMultiObject tracked = Dummy(pm, 1, Vector3.One, new Vector3(20, 1, 20));
                // Switching happens during a step, so each move is followed by one frame before
                // the flags are read.
                Step(pm, 1);
                Assert.False(prims[0].ActiveCollision);
                Assert.True(prims[1].ActiveCollision);

                // Out of C but still in B: the box in both stays on.
                tracked.SetPosition(new Vector3(5, 10, 5));
                Step(pm, 1);
                Assert.True(prims[2].ActiveCollision);

                tracked.SetPosition(new Vector3(110, 10, 110));
                Step(pm, 1);
                Assert.True(prims[0].ActiveCollision);
                Assert.False(prims[1].ActiveCollision);
                Assert.False(prims[2].ActiveCollision);
            });
        }

        [Fact]
        public void CompoundBody_HasItsPrimitivesAndGroups_MovesUnderAForce_AndFloatsOnTheWaterPlane()
        {
            WithManager(pm =>
            {
                PhysicAsset shape = Shape(
                    Prim(PhysicPrimitiveAsset.Primitive.Box, Vector3.Zero, 2, 1, 4),
                    Prim(PhysicPrimitiveAsset.Primitive.Sphere, new Vector3(0, 1, 0), 0.5f, 0, 0),
                    Prim(PhysicPrimitiveAsset.Primitive.Capsule, new Vector3(0, 0, 2), 1, 0.3f, 0));
                // The boat's archetype ignores the Ship group, and the dummy below is in that
                // group, so its skin appears in the boat's ignore list.
                PhysicMultiObject boat = pm.CreatePhysicObject(1, false, Archetype("DynamicProp", "Ship"), shape, Matrix.Identity, Vector3.Zero, "boat", true);
                PhysicMultiObject ship = pm.CreateDummyPhysicObject(2, Archetype("Ship", ""), Vector3.One, Vector3.Zero, Matrix.Identity, new Vector3(0, 0, 10), "ship");
                Assert.Equal(3, boat.Skin.NumPrimitives);
                Assert.Equal((int)PhysicGroup.DynamicProp, boat.GroupCollision);
                Assert.Contains(ship.Skin, boat.Skin.IgnoreSkins);

                boat.EnableWaterPlane = true;
                // A force of 60 times the mass gives 60 m/s² for one step of 1/60 s, so the x
                // velocity reaches 1 and is still 1 after the second frame.
                boat.Body.AddWorldForce(new Vector3(60 * boat.Body.Mass, 0, 0));
                Step(pm, 2);
                Assert.Equal(1f, boat.Velocity.X, 0.01f);
                // With the water plane on, a water contact is recorded with no other object, a
                // depth of 0.5 and an Up normal.
                Assert.Contains(boat.Collisions, col => col.ObjectCollide == null && col.WaterDepth == 0.5f && col.Normal == Vector3.Up);

                // A box part turned 90 degrees about Z, held at y 0.2: its four lower corners are 0.1 under water.
                PhysicPrimitiveAsset turned = Prim(PhysicPrimitiveAsset.Primitive.Box, Vector3.Zero, 0.6f, 1.5f, 3);
                // Turned about Z, the 0.6 side stands upright, so its half, 0.3, reaches from 0.2
                // down to -0.1.
                turned.Transform = Matrix.CreateRotationZ(MathHelper.PiOver2);
                PhysicMultiObject hull = pm.CreatePhysicObject(3, false, new ArchetypePhysic(), Shape(turned), Matrix.Identity, new Vector3(20, 0.2f, 0), "hull", true);
                hull.EnableWaterPlane = true;
                Step(pm, 1);
                Assert.Equal(4, hull.Collisions.FindAll(col => col.ObjectCollide == null && Math.Abs(col.WaterDepth - 0.1f) < 1e-4f).Count);
            });
        }

        [Fact]
        public void StaticMesh_StopsAFallingBox()
        {
            PhysicStaticMeshAsset mesh = new PhysicStaticMeshAsset();
            mesh.VertexList.AddRange(new[] { new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(5, 0, 5), new Vector3(-5, 0, 5) });
            mesh.IndexList.Add(new TriangleVertexIndicesAsset(0, 1, 2));
            mesh.IndexList.Add(new TriangleVertexIndicesAsset(0, 2, 3));
            // Cube writes the rock's .xnb into the test folder, given a path from that folder to
            // the built content under shaders/model.
            XnbWriter.Cube(Path.Combine(_dir, "rock.xnb"), Path.GetRelativePath(_dir, Path.Combine(AppContext.BaseDirectory, "Content", "shaders", "model")), false);
            // This is the one test here that runs inside Run, so loading the rock goes through the
            // game's content on the thread that owns the GraphicsDevice.
            _gfx.Run(() => WithManager(pm =>
            {
                // The quad spans x and z from -5 to 5 at height 0; moved by (20, 1, 0) its surface
                // is at y 1, so the unit box dropped at (20, 3, 0) rests at 1.5.
                TriangleMeshObject ground = pm.CreateStaticMesh(-1, PhysicGroup.StaticMesh, PhysicGroup.None, Matrix.CreateTranslation(20, 1, 0), mesh);
                TriangleMeshObject rock = pm.CreateStaticMesh(-1, PhysicGroup.StaticMesh, PhysicGroup.None, Path.Combine(Path.GetFileName(_dir), "rock"), Vector3.Zero);
                PhysicMultiObject box = Dummy(pm, 1, Vector3.One, new Vector3(20, 3, 0));
                PhysicMultiObject onRock = Dummy(pm, 2, Vector3.One, new Vector3(0, 4, 0));
                Step(pm, 90);
                Assert.True(ground.Body.Immovable && rock.Body.Immovable);
                Assert.Equal(1.5f, box.Position.Y, 0.05f);
                // The box over the rock also rests at 1.5, which puts the rock's top at y 1.
                Assert.Equal(1.5f, onRock.Position.Y, 0.05f);
            }));
        }

        /// <summary>The game's input for a helicopter: throttle and turn set by the test.</summary>
        class Pilot : HelicopterMovements
        {
            /// <summary>
            /// Picks the GTA4 controller, sets the three powers to 1 and sets the altitude limit to
            /// 500.
            /// </summary>
            public Pilot() : base(true)
            {
                ControllerActive = ControllerType.GTA4;
                AdjustPower = 1;
                AdjustVerticalPower = 1;
                SpinPower = 1;
                MaxAltitude = 500;
            }

            public void Set(float throttle, float turn)
            {
                // Throttle is always flagged as set, while the turn flag is set only for a nonzero
                // turn, so Set(1, 0) climbs without turning.
                _bThrottle = true;
                _valueThrottle = throttle;
                _bTurnRight = turn != 0;
                _valueTurn = turn;
            }
        }

        /// <summary>A 1000 kg helicopter at height 20, with a tow chain when asked.</summary>
        PhysicHelicopter Helicopter(PhysicManager pm, bool chain)
        {
            PhysicHelicopter heli = pm.CreateHelicopter(1, Archetype("Helicopter", ""), Shape(Prim(PhysicPrimitiveAsset.Primitive.Box, Vector3.Zero, 2, 1, 4)), Matrix.Identity, new Vector3(0, 20, 0));
            PhysicHelicopter.MainParams param = new PhysicHelicopter.MainParams();
            param.Mass = 1000;
            param.MaxSpeed = 30;
            param.AdjustPower = 1;
            param.HaveChain = chain;
            param.ChainDistance = 1;
            // The params take effect through this assignment; with HaveChain set, the first
            // helicopter test finds the chain at id 0.
            heli.HelicopterParams = param;
            return heli;
        }

        [Fact]
        public void Helicopter_RisesWithThrottle_TurnsWithTheTurnValue_AndTowsAChain()
        {
            WithManager(pm =>
            {
                PhysicHelicopter heli = Helicopter(pm, true);
                // Assigning the same params a second time still leaves GetChain as the object
                // registered at id 0.
                heli.HelicopterParams = heli.HelicopterParams;
                Assert.Same(heli.GetChain, pm.GetObjectById(0));
                Pilot pilot = new Pilot();
                heli.CreateController(pilot).SetControlMode(true);
                heli.DropChain(true);

                pilot.Set(1, 0);
                // Two seconds at full throttle lift it above 21 from 20, with the chain's last
                // link hanging 5 to 8 below.
                Step(pm, 120, pilot.Update);
                Assert.True(heli.Position.Y > 21);
                Vector3 tail;
                Assert.True(heli.GetChain.LastLinkPosition(out tail));
                Assert.InRange(heli.Position.Y - tail.Y, 5, 8);

                pilot.Set(0, 1);
                Vector3 angles = Vector3.Zero;
                // Half a second with turn 1 and no throttle must yaw it by more than 0.2 rad.
                Step(pm, 30, pilot.Update);
                heli.GetEulerAngles(ref angles);
                Assert.True(Math.Abs(angles.Y) > 0.2f);
            });
        }

        [Fact]
        public void Helicopter_InArcadeMode_RisesWithThrottle_AndHoldsItsHeightWhenCentred()
        {
            WithManager(pm =>
            {
                PhysicHelicopter heli = Helicopter(pm, false);
                Pilot pilot = new Pilot();
                heli.CreateController(pilot).SetControlMode(false);

                pilot.Set(1, 0);
                Step(pm, 120, pilot.Update);
                // climb is kept so the later check can be relative: after centring, the vertical
                // speed must fall within 30 percent of it either way.
                float climb = heli.Velocity.Y;
                Assert.True(heli.Position.Y > 21 && climb > 1);
                // A centred throttle keeps the height it has: the climb dies away.
                pilot.Set(0, 0);
                Step(pm, 120, pilot.Update);
                Assert.InRange(heli.Velocity.Y, -0.3f * climb, 0.3f * climb);

                // The older controller pushes it back down from above its 600 ceiling.
                pilot.ControllerActive = HelicopterMovements.ControllerType.TigerHeli;
                heli.SetPosition(new Vector3(0, 700, 0));
                Step(pm, 30, pilot.Update);
                Assert.True(heli.Velocity.Y < -1);
            });
        }

        class Route : PlaneMoveSensor
        {
            /// <summary>
            /// An empty Update keeps the sensor from changing anything per frame, so the target set
            /// by Goto stays as given.
            /// </summary>
            public override void Update(GameTime time) { }
        }

        [Fact]
        public void Plane_GoesTowardItsDestination()
        {
            WithManager(pm =>
            {
                PhysicPlane plane = pm.CreatePlane(1, Archetype("Plane", ""), Shape(Prim(PhysicPrimitiveAsset.Primitive.Box, Vector3.Zero, 4, 1, 2)), Matrix.Identity, new Vector3(0, 50, 0));
                Route route = new Route();
                plane.CreateController(route);
                route.Goto(new Vector3(200, 60, 0), 10, 1);
                // 240 frames are four seconds; in that time the plane must pass x 20, head mostly
                // along x and gain height toward y 60.
                Step(pm, 240);
                Assert.True(plane.Position.X > 20);
                Assert.True(plane.Velocity.X > Math.Abs(plane.Velocity.Z));
                Assert.True(plane.Position.Y > 50);
            });
        }

        [Fact]
        public void Ship_SteersTowardItsWaypoint_AndBrakes()
        {
            WithManager(pm =>
            {
                PhysicAsset hull = Shape(Prim(PhysicPrimitiveAsset.Primitive.Box, Vector3.Zero, 2, 1, 6));
                // A floor with an empty bounding box; ship.Floor turns out to be this same
                // instance.
                hull.Floors.Add(new PhysicFloorAsset(0, new BoundingBox()));
                ShipObject ship = pm.CreateShip(1, Archetype("Ship", ""), hull, Matrix.Identity, Vector3.Zero);
                ShipObject.MainParams param = new ShipObject.MainParams();
                param.Mass = 1000;
                param.MaxSpeed = 10;
                ship.ShipParams = param;
                ShipMovements route = new ShipMovements();
                // Two waypoints, at (100, 0, 100) and (100, 0, 300); the ship is expected to move
                // away from the origin toward them.
                route.SetPoints(new Vector3(100, 0, 100), 1, new Vector3(100, 0, 300), 1);
                ship.CreateController(route);
                Assert.Same(hull.Floors[0], ship.Floor);

                Step(pm, 300);
                Assert.True(ship.Position.X > 2 && ship.Position.Z > 20);
                float speed = ship.Velocity.Length();
                // With Breaking set, another second must take the speed below 80 percent of what
                // five seconds of steering reached.
                route.Breaking = true;
                Step(pm, 60);
                Assert.True(ship.Velocity.Length() < speed * 0.8f);
            });
        }

        [Fact]
        public void BoxController_HoldsUpright_SetsAVelocityOnce_AndFollows()
        {
            WithManager(pm =>
            {
                // A 3 x 3 x 3 crate rolled 0.4 rad about Z; within a second the controller must
                // bring the roll under 0.1.
                PhysicMultiObject crate = pm.CreatePhysicObject(1, false, Archetype("DynamicProp", ""), Shape(Prim(PhysicPrimitiveAsset.Primitive.Box, Vector3.Zero, 3, 3, 3)),
                                                                Matrix.CreateRotationZ(0.4f), new Vector3(0, -1, 0), "crate", true);
                BoxController control = new BoxController(crate, true);
                crate.CreateController(control);
                Vector3 angles = Vector3.Zero;
                Step(pm, 60);
                crate.GetEulerAngles(ref angles);
                Assert.InRange(Math.Abs(angles.Z), 0, 0.1f);

                // SetVelocity takes effect on the next step: one frame later the z speed is 3.
                control.SetVelocity(new Vector3(0, 0, 3));
                Step(pm, 1);
                Assert.Equal(3f, crate.Velocity.Z, 0.1f);

                // Standing with FollowEnable set pulls the crate toward FollowTo; two seconds
                // bring x to within 0.5 of 5.
                control.Standing = true;
                control.FollowEnable = true;
                control.FollowTo = new Vector3(5, -1, 0);
                Step(pm, 120);
                Assert.Equal(5f, crate.Position.X, 0.5f);
                // The pull goes through the centre, so it does not spin the crate.
                crate.GetEulerAngles(ref angles);
                Assert.InRange(Math.Abs(angles.Y), 0, 0.1f);
            });
        }
    }
}
