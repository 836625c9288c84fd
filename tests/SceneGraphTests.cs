/*
 * Checks scene-graph maths and geometry without the graphics fixture: camera projection, frustum
 * and box, plane tests of a moved instance, and the extents of the vertex builders. A second class
 * joins the Graphics collection and starts the engine for device-backed work. It builds custom
 * models from bounds or from sections and draws them to small targets. It also checks texture
 * preloading, particle emission and widgets that outlive a fade and a clear.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Core.SceneGraph.Grx;
using Core.SceneGraph.Grx.Data;
using Core.SceneGraph.Grx.Widgets;
using Core.SceneGraph.Helpers;

namespace Core.Tests
{
    public class SceneGraphTests
    {
        [Fact]
        public void ProjectionViewAndFrustumAgree()
        {
            // The field of view is in degrees, with aspect 4:3, near 1 and far 100.
            Camera camera = new Camera(60f, 4f / 3f, 1f, 100f);
            camera.View = Matrix.CreateLookAt(new Vector3(0, 0, 10), Vector3.Zero, Vector3.Up);
            Assert.Equal(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60f), 4f / 3f, 1f, 100f), camera.Projection);
            // The world matrix reads back the eye position given to the view.
            Assert.Equal(new Vector3(0, 0, 10), camera.World.Translation);

            BoundingFrustum frustum;
            camera.Frustum(out frustum);
            Assert.Equal(ContainmentType.Contains, frustum.Contains(Vector3.Zero));
            // (0, 0, 20) lies behind the eye at z 10, and (0, 0, -200) is 210 units ahead, past
            // the far plane at 100.
            Assert.Equal(ContainmentType.Disjoint, frustum.Contains(new Vector3(0, 0, 20)));
            Assert.Equal(ContainmentType.Disjoint, frustum.Contains(new Vector3(0, 0, -200)));

            // A narrower projection set later gives a narrower frustum.
            camera.SetPerspective(20f, 4f / 3f, 1f, 100f);
            camera.Frustum(out frustum);
            // At 20 degrees, the half-height 10 units ahead is 10·tan 10° ≈ 1.76, and the
            // half-width is ≈ 1.76 × 4/3 ≈ 2.35, so x 3 is outside.
            Assert.Equal(ContainmentType.Disjoint, frustum.Contains(new Vector3(3, 0, 0)));

            // The far half-height is tan 10° × 100 ≈ 17.63 and the half-width is ≈ 23.51. The box
            // runs from depth 1 to 100, with positive depth along z.
            float y = (float)Math.Tan(MathHelper.ToRadians(10f)) * 100f;
            BoundingBox box = camera.GetBox();
            Assert.True(Vector3.Distance(new Vector3(-y * 4f / 3f, -y, 1f), box.Min) < 1e-3f && Vector3.Distance(new Vector3(y * 4f / 3f, y, 100f), box.Max) < 1e-3f, box.ToString());
        }

        [Fact]
        public void PlaneTestsFindAnInstanceAwayFromTheOrigin()
        {
            Instance dummy = Engine.CreateDummy();
            dummy.SetXForm(Matrix.CreateTranslation(100, 0, 0));
            dummy.UpdateWorld();
            // Both updates run before the test, so the bound reflects the move to x 100.
            dummy.UpdateBound();
            // An XNA plane holds the points where normal·p + d = 0, so these two planes keep x
            // between 99 and 101 on their front sides, which encloses x 100. The next pair, 199 to
            // 201, does not.
            Plane[] around = { new Plane(Vector3.UnitX, -99), new Plane(-Vector3.UnitX, 101) };
            Assert.Equal(PlaneIntersectionType.Front, dummy.Test(around));
            Plane[] beside = { new Plane(Vector3.UnitX, -199), new Plane(-Vector3.UnitX, 201) };
            Assert.Equal(PlaneIntersectionType.Back, dummy.Test(beside));
        }

        /// <summary>
        /// Checks the points' bounding box against the expected corners within 1e-4. It also checks
        /// that the indices form whole triangles and that none points past the vertex array.
        /// </summary>
        static void AssertShape(VertexTypePositionUnlightVertex[] v, ushort[] indices, Vector3 min, Vector3 max)
        {
            BoundingBox box = BoundingBox.CreateFromPoints(v.Select(p => p.Pos));
            Assert.True(Vector3.Distance(min, box.Min) < 1e-4f && Vector3.Distance(max, box.Max) < 1e-4f, box.ToString());
            Assert.Equal(0, indices.Length % 3);
            Assert.All(indices, i => Assert.True(i < v.Length));
        }

        [Fact]
        public void VertexBuildersGiveShapesOfTheirSize()
        {
            Cube cube = new Cube(2, 2);
            // Scaled by 2, the cube spans -1 to 1, so unscaled it spans ±0.5, like the identity
            // sphere.
            AssertShape(cube.CreateCubeVertex_PNT(Matrix.CreateScale(2f)), cube.CreateCubeIndices_PNT(), -Vector3.One, Vector3.One);
            Sphere sphere = new Sphere(4);
            AssertShape(sphere.CreateSphereVertex_PNT(Matrix.Identity), sphere.CreateSphereIndices_PNT(), new Vector3(-0.5f), new Vector3(0.5f));
            Cone cone = new Cone(4, 1f, 3f);
            // The cone's extents show radius 1 in x and z and height 3 along y, starting at y 0.
            AssertShape(cone.CreateConeVertex_PNT(Matrix.Identity), cone.CreateConeIndices_PNT(), new Vector3(-1, 0, -1), new Vector3(1, 3, 1));
            Cylinder cylinder = new Cylinder(4, 1f, 2f);
            VertexTypePositionUnlightVertex[] tube = cylinder.CreateCylinderVertex_PNT(Matrix.CreateTranslation(10, 0, 0));
            // Moved 10 along x, the radius-1, height-2 cylinder spans 9 to 11 in x and 0 to 2 in
            // y.
            AssertShape(tube, cylinder.CreateCylinderIndices_PNT(), new Vector3(9, 0, -1), new Vector3(11, 2, 1));
            Assert.Equal(tube[0].Normal, tube[1].Normal);
            StripPlane plane = new StripPlane(3, 3);
            // The 1 by 1 strip plane lies flat at y 0, centred on the origin.
            AssertShape(plane.CreatePlaneVertex_PNT(1f, 1f, Matrix.Identity), plane.CreateIndices_PNT(), new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f));
        }
    }

    [Collection("Graphics")]
    public class SceneGraphGpuTests
    {
        readonly GraphicsFixture _gfx;

        public SceneGraphGpuTests(GraphicsFixture gfx)
        {
            _gfx = gfx;
            // As in the renderer tests, every test here has the engine started first.
            _gfx.EnsureEngine();
        }

        [Fact]
        public void CustomModelFromBoundsBuildsAndDrawsLineSections()
        {
            _gfx.Run(() =>
            {
                GraphicsDevice device = _gfx.Game.GraphicsDevice;
                CustomModel box = CustomModel.FromBoundingBox(device, new BoundingBox(-Vector3.One, new Vector3(1, 2, 3)), Vector4.One);
                // The box becomes a single line-list section of 12 lines, one per edge, and keeps
                // the bounds it was given.
                Assert.Equal(1, box.NumSections);
                Assert.Equal(PrimitiveType.LineList, box.GetPrimitiveType(0));
                Assert.Equal(12, box.GetPrimitiveCount(0));
                Assert.Equal(new BoundingBox(-Vector3.One, new Vector3(1, 2, 3)), box.BBox);

                CustomModel sphere = CustomModel.FromBoundingSphere(device, Vector4.One, 2f, 3);
                // With 3 as the last argument, the sphere has 4·3·3 + 2 = 38 vertices, and its box
                // spans ±2 from the radius.
                Assert.Equal(4 * 3 * 3 + 2, sphere.GetVertexCount(0));
                Assert.Equal(PrimitiveType.TriangleList, sphere.GetPrimitiveType(0));
                Assert.Equal(new BoundingBox(new Vector3(-2), new Vector3(2)), sphere.BBox);

                RenderDataContext context = new RenderDataContext();
                context.ViewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, 10), Vector3.Zero, Vector3.Up);
                context.ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(1f, 1f, 1f, 100f);
                // The view-projection product is set by hand, because Draw receives all three
                // matrices in the context.
                context.ViewProjectionMatrix = context.ViewMatrix * context.ProjectionMatrix;
                Matrix world = Matrix.Identity;
                foreach (CustomModel model in new[] { box, sphere })
                {
                    model.Upload(device, new ContentManager(_gfx.Game.Services, "Content"));
                    // Each model is drawn to its own 32 by 32 target, which is disposed after
                    // being read back. Any pixel that is not black shows the model drew.
                    using (RenderTarget2D target = new RenderTarget2D(device, 32, 32))
                    {
                        device.SetRenderTarget(target);
                        device.Clear(Color.Black);
                        model.Draw(ref world, context, new[] { new InstanceParams(false, 0) }, 0);
                        device.SetRenderTarget(null);
                        Color[] pixels = new Color[32 * 32];
                        target.GetData(pixels);
                        Assert.Contains(pixels, p => p != Color.Black);
                    }
                }
            });
        }

        [Fact]
        public void UploadGivesEachSectionItsOwnTexCoordAndColorIndices()
        {
            _gfx.Run(() =>
            {
                GraphicsDevice device = _gfx.Game.GraphicsDevice;
                Vector3[] pos = new Vector3[3];
                Vector2[] uv = new Vector2[3];
                Vector4[] color = new Vector4[3];
                ushort[] indices = { 0, 1, 2 };
                CustomModel model = new CustomModel(device);
                // The first section has one set of texture coordinates and no colours. The second
                // section has two of each.
                model.AddSection(PrimitiveType.TriangleList, pos, pos, uv, null, null, null, indices, null, null, false);
                model.AddSection(PrimitiveType.TriangleList, pos, pos, uv, uv, color, color, indices, null, null, false);
                model.Upload(device, null);

                VertexElement[] second = model.GetVextexElements(1);
                // Repeated usages take index 1 within the second section, while the first
                // section's third element keeps index 0, so indices are counted per section.
                Assert.Equal(new[] { 0, 0, 0, 1, 0, 1 }, second.Select(e => e.UsageIndex).ToArray());
                Assert.Equal(0, model.GetVextexElements(0)[2].UsageIndex);
            });
        }

        [Fact]
        public void SomethingPreloadingWhileARequestIsPending()
        {
            _gfx.Run(() =>
            {
                string dir = Path.Combine(AppContext.BaseDirectory, "Content", "tests");
                Directory.CreateDirectory(dir);
                // Writes a one-pixel white PNG into Content/tests, where LoadTexture2D finds it
                // under tests/white.
                using (Texture2D white = new Texture2D(_gfx.Game.GraphicsDevice, 1, 1))
                using (FileStream file = File.Create(Path.Combine(dir, "white.png")))
                {
                    white.SetData(new[] { Color.White });
                    white.SaveAsPng(file, 1, 1);
                }
                Assert.False(Engine.SomethingPreloading());
                // The first request returns null and queues the load. One OnEndDraw and Update
                // pair completes it.
                Assert.Null(Engine.LoadTexture2D("tests/white", false));
                Assert.True(Engine.SomethingPreloading());
                Engine.OnEndDraw();
                Engine.Update(new GameTime());
                Assert.False(Engine.SomethingPreloading());
            });
        }

        [Fact]
        public void ParticlesEmitWhilePlayingAndRetireAfterTheirLife()
        {
            _gfx.Run(() =>
            {
                Matrix at = Matrix.Identity;
                InstanceParticleEmitter emitter = Engine.CreateParticleEmitter("art/particles/particles", ref at, 20f);
                emitter.Update(100);
                // While not playing, the emitter shows nothing after 100 ms.
                Assert.False(emitter.IsSomethingVisible);
                emitter.Playing = true;
                emitter.Update(100);
                Assert.True(emitter.IsSomethingVisible);
                emitter.Playing = false;
                emitter.Update(1000);
                // After 1000 ms without emitting, nothing is visible, so the emitted particles
                // have all expired.
                Assert.False(emitter.IsSomethingVisible);
                emitter.Playing = true;
                emitter.Update(100);
                // HardStop leaves nothing visible straight after particles were emitted, without
                // waiting for them to expire.
                emitter.HardStop();
                Assert.False(emitter.IsSomethingVisible);
                // A content reload uploads the emitter's system again.
                Engine.UnloadContent();
                Engine.LoadContent();
                emitter.Playing = true;
                emitter.Update(100);
                // After the reload, playing emits visible particles again.
                Assert.True(emitter.IsSomethingVisible);
                Engine.RemoveParticleEmitter(emitter);
                // Removing the emitter disposes it.
                Assert.True(emitter.IsDisposed);
            });
        }

        [Fact]
        public void WidgetsKeepWorkingAfterFadingResetAndClear()
        {
            _gfx.Run(() =>
            {
                WidgetManager manager = Engine.Widgets2D;
                Widget fading = new Widget(0, 0, 1, 1, Widget.DrawingType.Opaque);
                manager.AddWidget(fading);
                manager.AddWidget(new Widget(0, 0, 1, 1, Widget.DrawingType.Opaque));
                // The fade runs through 400 ms of updates while a second widget stays in the
                // manager.
                fading.Reset(true);
                for (int i = 0; i < 4; i++)
                    manager.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100)));

                manager.ClearWidgets();
                Widget after = new Widget(0, 0, 1, 1, Widget.DrawingType.Traslucent);
                // A widget created after ClearWidgets still accepts an icon, which returns
                // Vector2.Zero here.
                Assert.Equal(Vector2.Zero, after.AddIcon(1, "a", 0, 0, Vector4.One, 0f, 0f));
            });
        }
    }
}
