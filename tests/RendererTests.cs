/*
 * Runs the engine's scene path on a real graphics device. Instances are created from generated
 * content, placed, added to the scene, updated and drawn. Results are read back from the back
 * buffer, a shadow depth map, bone matrices or instance parameters. The static constructor writes
 * the content files once before any test, and each instance constructor starts the engine through
 * the shared fixture. Most tests remove what they add to the static scene in a finally block,
 * because the scene outlives each test in the Graphics collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core.SceneGraph;
using Core.SceneGraph.Grx;
using Core.SceneGraph.Grx.Animation;
using Core.SceneGraph.Grx.Data;
using Core.SceneGraph.Grx.Widgets;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// Scene jobs on the caller's content: a cube model, a skinned cube, an animation and a map,
    /// written into Content/tests for the engine's loaders.
    /// </summary>
    [Collection("Graphics")]
    public class RendererTests
    {
        /// <summary>
        /// Every model instance created in these tests uses this pair of flags.
        /// </summary>
        const FlagsObject Flags = FlagsObject.Visible | FlagsObject.Standar;
        readonly GraphicsFixture _gfx;

        static RendererTests()
        {
            // Content goes under the test binary's own Content/tests folder, so the loaders find
            // it by the "tests/..." keys.
            string dir = Path.Combine(AppContext.BaseDirectory, "Content", "tests");
            Directory.CreateDirectory(dir);
            XnbWriter.Cube(Path.Combine(dir, "cube.xnb"), "../shaders/model", false);
            // The map refers to its model as tests/map1_mod, so that key needs its own file even
            // though it holds the same cube.
            XnbWriter.Cube(Path.Combine(dir, "map1_mod.xnb"), "../shaders/model", false);
            // Only this cube is written with the flag set to true, and the animation test binds
            // the walk clip to it.
            XnbWriter.Cube(Path.Combine(dir, "skinned.xnb"), "../shaders/model", true);
            // A 1000 ms clip with an offset of (0, 0, 4). The animation test reads this length and
            // offset back and expects the root to have moved 1 unit after 250 ms.
            XnbWriter.Anim(Path.Combine(dir, "walk.xnb"), 1000, new Vector3(0, 0, 4));
            // Two placements of map1_mod at z -20, 30 units apart along x. The map test checks
            // that the second placement lands at (30, 0, -20).
            XnbWriter.Map(Path.Combine(dir, "map.xnb"), "tests/map1_mod", new[] { new Vector3(0, 0, -20), new Vector3(30, 0, -20) },
                new[] { new Vector4(0, 0, -20, 1) });
        }

        public RendererTests(GraphicsFixture gfx)
        {
            _gfx = gfx;
            // xUnit builds a new instance for each test, so every test has the engine started
            // before it creates instances.
            _gfx.EnsureEngine();
        }

        /// <summary>
        /// Only the current camera's view is replaced and its projection is kept, so a target
        /// straight ahead of the eye appears at the viewport centre.
        /// </summary>
        static void Look(Vector3 eye, Vector3 at)
        {
            GrxScene.CurrentCamera.View = Matrix.CreateLookAt(eye, at, Vector3.Up);
        }

        /// <summary>
        /// Only the elapsed time of the GameTime is set. For example, 250 ms moves a playing clip a
        /// quarter of the way through a 1000 ms clip.
        /// </summary>
        static void Update(int ms)
        {
            GrxScene.Instance().Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms)));
        }

        /// <summary>One scene update and draw; returns the back buffer pixel at the centre.</summary>
        Color Frame()
        {
            GraphicsDevice device = _gfx.Game.GraphicsDevice;
            device.SetRenderTarget(null);
            // Magenta is the clear colour, so a centre pixel that is still magenta after the draw
            // means nothing covered it.
            device.Clear(Color.Magenta);
            Update(16);
            GrxScene.Instance().Draw(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
            Color[] pixel = new Color[1];
            // Reads a single pixel at the viewport centre. Because Look aims the camera at the
            // target, this is where an object at the target appears.
            device.GetBackBufferData(new Rectangle(device.Viewport.Width / 2, device.Viewport.Height / 2, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        [Fact]
        public void ModelInstancesShareTheModelAndDrawWithTheirTransformAndParameters()
        {
            _gfx.Run(() =>
            {
                // PreLoadModel only queues the load. After one OnEndDraw followed by one Update,
                // nothing is preloading any more.
                Assert.True(Engine.PreLoadModel("tests/cube"));
                Assert.True(Engine.SomethingPreloading());
                Engine.OnEndDraw();
                Engine.Update(new GameTime());
                Assert.False(Engine.SomethingPreloading());

                InstanceXNAModel cube = Engine.CreateInstanceModel("tests/cube", Flags);
                // Two instances of the same key get different ids. LoadModel then returns false
                // for a key that is already loaded.
                Assert.NotEqual(cube.Id, Engine.CreateInstanceModel("tests/cube", Flags).Id);
                Assert.False(Engine.LoadModel("tests/cube"));
                Model model = new ContentManager(_gfx.Game.Services, "Content").Load<Model>("tests/cube");
                // An instance can also be built from a Model already in memory, registered under
                // the key "memory".
                InstanceXNAModel memory = Engine.CreateInstanceModel("memory", model, Flags);
                Assert.Equal(1, memory.GetMeshCount());
                Assert.False(memory.HaveSkeleton);
                // A parameter the effect lacks is skipped, whatever the value's type.
                Matrix identity = Matrix.Identity;
                memory.SetParameter(0, InstanceParams.ShaderParams.Shiny_F1, ref identity);

                Look(Vector3.Zero, -Vector3.UnitZ);
                GrxScene.SetDefaultMainLights();
                // This frame has nothing at the centre, so it serves as the baseline for showing
                // that the cube changes the pixel.
                Color empty = Frame();
                Vector3 scale = new Vector3(3);
                cube.SetScale(ref scale);
                cube.SetXForm(Matrix.CreateTranslation(0, 0, -20));
                cube.UpdateWorld();
                // The cube is scaled by 3 and moved to z -20, and its sphere has radius 3·√3 ≈
                // 5.196. This means the written cube's own sphere has radius √3 about its origin.
                Assert.Equal(new BoundingSphere(new Vector3(0, 0, -20), 3 * (float)Math.Sqrt(3)), cube.BoundingSphere);
                GrxScene.AddToScene(cube);
                try
                {
                    cube.SetParameter(InstanceParams.ShaderParams.Diffuse_V3, new Vector3(1, 0, 0));
                    Color red = Frame();
                    Assert.NotEqual(empty, red);
                    // A margin of 50 between channels keeps the check from depending on exact
                    // lighting values. The colour string becomes the failure message.
                    Assert.True(red.R > red.G + 50, red.ToString());
                    cube.SetParameter(InstanceParams.ShaderParams.Diffuse_V3, new Vector3(0, 1, 0));
                    Color green = Frame();
                    Assert.True(green.G > green.R + 50, green.ToString());

                    // ShadowWhite writes the depth, the same in every channel.
                    cube.SetRenderTechnique(Shading.ShadingTechnique.ShadowWhite);
                    Color depth = Frame();
                    Assert.True(Math.Abs(depth.R - depth.G) < 8 && depth.R > 100, depth.ToString());
                }
                finally
                {
                    // Removing the cube in finally keeps it out of the shared scene for later
                    // tests, even when an assertion fails.
                    GrxScene.Remove(cube);
                }

                // One two-sided mesh in two parts with their own effects: the sides, then the front
                // and back faces, which alone cover the centre.
                GraphicsDevice device = _gfx.Game.GraphicsDevice;
                ModelMeshPart whole = model.Meshes[0].MeshParts[0];
                List<ModelMeshPart> parts = new List<ModelMeshPart>();
                // Start index 0 with 8 triangles covers the sides. Start index 24 is the first
                // index after those 8 triangles (8 × 3 = 24), and its 4 triangles are the front
                // and back. Both parts reuse the loaded buffers and their 8 vertices.
                foreach (int start in new[] { 0, 24 })
                    parts.Add(new ModelMeshPart { VertexBuffer = whole.VertexBuffer, IndexBuffer = whole.IndexBuffer, NumVertices = 8, StartIndex = start, PrimitiveCount = start == 0 ? 8 : 4 });
                ModelMesh mesh = new ModelMesh(device, parts) { Name = "cube", BoundingSphere = model.Meshes[0].BoundingSphere, ParentBone = model.Bones[0] };
                parts[0].Effect = whole.Effect;
                // The second part gets a cloned effect, so the two parts hold separate effect
                // objects.
                parts[1].Effect = whole.Effect.Clone();
                // The built model carries the loaded model's Tag and its single bone.
                Model twoParts = new Model(device, new List<ModelBone> { model.Bones[0] }, new List<ModelMesh> { mesh }) { Tag = model.Tag };
                InstanceXNAModel split = Engine.CreateInstanceModel("split", twoParts, Flags);
                split.SetXForm(Matrix.CreateTranslation(0, 0, -20));
                split.UpdateWorld();
                split.SetParameter(InstanceParams.ShaderParams.Diffuse_V3, new Vector3(1, 0, 0));
                GrxScene.AddToScene(split);
                Color front = Frame();
                GrxScene.Remove(split);
                // Only the second part, with the cloned effect, covers the centre. Red there
                // therefore shows that the diffuse parameter reached that effect too.
                Assert.True(front.R > front.G + 50, front.ToString());

                // Setting a model again rebuilds its caches, also for a model with more meshes.
                StandardModel standard = new StandardModel(device, new ContentManager(_gfx.Game.Services, "Content").Load<Model>("tests/skinned"));
                // Uploading its own asset fills the parent indices, one entry per bone.
                standard.Upload(standard.ModelAsset);
                Assert.Equal(new[] { -1 }, standard.IdxParents);
                // The same mesh is listed twice, so the new model has more meshes than the one
                // uploaded. The assignment must go through without throwing.
                standard.ModelAsset = new Model(device, new List<ModelBone> { model.Bones[0] }, new List<ModelMesh> { mesh, mesh });

                // After a content reload the in-memory model is taken in again for its key.
                Engine.UnloadContent();
                Engine.LoadContent();
                // Creating the "memory" key again with the same Model after the reload still gives
                // an instance with one mesh.
                Assert.Equal(1, Engine.CreateInstanceModel("memory", model, Flags).GetMeshCount());
            });
        }

        [Fact]
        public void SceneCullsByCameraClampsFovAndHandsTwoLightsByDistance()
        {
            _gfx.Run(() =>
            {
                InstanceXNAModel cube = Engine.CreateInstanceModel("tests/cube", Flags);
                cube.SetXForm(Matrix.CreateTranslation(0, 0, -20));
                cube.UpdateWorld();
                GrxScene.AddToScene(cube);
                List<Build.Assets.Grx.Light> lights = new List<Build.Assets.Grx.Light>();
                // The first light is 120 units from the cube and the other three are 2 units away.
                // Only two lights are handed to the mesh, and the assertion expects indices 1 and
                // 2.
                foreach (Vector3 at in new[] { new Vector3(0, 0, 100), new Vector3(0, 0, -22), new Vector3(0, 0, -18), new Vector3(0, 2, -20) })
                {
                    Build.Assets.Grx.Light light = new Build.Assets.Grx.Light();
                    light.Setup(Build.Assets.Grx.LightType.Omni, "l", Vector4.One, at, Vector3.Down, new Vector2(0, 3), Vector2.Zero, false);
                    lights.Add(light);
                }
                GrxScene.SetLights(lights);
                try
                {
                    Look(Vector3.Zero, -Vector3.UnitZ);
                    Update(16);
                    // The cube's stamp matches the scene's stamp when the update reached it while
                    // it was in view.
                    Assert.Equal(GrxScene.UpdateTimeStamp, cube.UpdateTimeStamp);
                    Assert.Equal(2, cube.MeshParams[0].NumAffectLights);
                    Assert.Equal(new[] { 1, 2 }, cube.MeshParams[0].LightsAffect);

                    // Looking the other way puts the cube behind the camera, so its stamp falls
                    // behind the scene's.
                    Look(Vector3.Zero, Vector3.UnitZ);
                    Update(16);
                    Assert.NotEqual(GrxScene.UpdateTimeStamp, cube.UpdateTimeStamp);
                }
                finally
                {
                    GrxScene.Remove(cube);
                    // Passing null replaces the lights set above, so they do not stay on the
                    // shared scene.
                    GrxScene.SetLights(null);
                }

                float fov = GrxScene.Fov;
                // Fov is given in radians. A value of 10 is above the upper bound and reads back
                // as 170 degrees in radians, and 0 reads back as 0.1 degrees.
                GrxScene.Fov = 10f;
                Assert.Equal(MathHelper.ToRadians(170f), GrxScene.Fov);
                GrxScene.Fov = 0f;
                Assert.Equal(MathHelper.ToRadians(0.1f), GrxScene.Fov);
                // The original values are restored so that other tests keep the engine's camera
                // setup.
                GrxScene.Fov = fov;
                float far = GrxScene.Far;
                GrxScene.Far = 500f;
                Assert.Equal(500f, GrxScene.Far);
                GrxScene.Far = far;
            });
        }

        [Fact]
        public void TestXYPicksUnderTheCentreAndInsideTheRectangleAwayFromTheOrigin()
        {
            _gfx.Run(() =>
            {
                InstanceXNAModel front = Engine.CreateInstanceModel("tests/cube", Flags);
                InstanceXNAModel beside = Engine.CreateInstanceModel("tests/cube", Flags);
                // Both cubes sit 100 units along x, so a pick that only works near the origin
                // would fail. The second cube is 4 units beside the first.
                front.SetXForm(Matrix.CreateTranslation(100, 0, -20));
                beside.SetXForm(Matrix.CreateTranslation(104, 0, -20));
                front.UpdateWorld();
                beside.UpdateWorld();
                GrxScene.AddToScene(front);
                GrxScene.AddToScene(beside);
                try
                {
                    Look(new Vector3(100, 0, 0), new Vector3(100, 0, -20));
                    Viewport viewport = Engine.Viewport;
                    List<Instance> items = new List<Instance>();
                    // A point pick at the viewport centre must return only the front cube, which
                    // the camera looks at directly.
                    Assert.True(GrxScene.TestXY(viewport.Width / 2, viewport.Height / 2, FlagsObject.Visible, ref items));
                    Assert.Equal(new Instance[] { front }, items);

                    // Projects the side cube's centre to screen space with the current camera and
                    // an identity world matrix.
                    Vector3 screen = viewport.Project(new Vector3(104, 0, -20), GrxScene.CurrentCamera.Projection, GrxScene.CurrentCamera.View, Matrix.Identity);
                    items.Clear();
                    // An 8 by 8 rectangle starting at (x − 4, y − 4) is centred on that projection
                    // and must catch the side cube alone.
                    Assert.True(GrxScene.TestXY((int)screen.X - 4, (int)screen.Y - 4, 8, 8, FlagsObject.Visible, ref items));
                    Assert.Equal(new Instance[] { beside }, items);
                }
                finally
                {
                    GrxScene.Remove(front);
                    GrxScene.Remove(beside);
                }
            });
        }

        [Fact]
        public void MapLoadsOneInstancePerStepSetsFogAndUnloads()
        {
            _gfx.Run(() =>
            {
                Assert.True(SceneMap.LoadMap("tests/map"));
                Assert.True(Engine.SomethingPreloading());
                // Map loading is spread over frames. Each OnEndDraw and Update pair advances it
                // until nothing is preloading.
                while (Engine.SomethingPreloading())
                {
                    Engine.OnEndDraw();
                    Engine.Update(new GameTime());
                }
                // Step 0 returns false and leaves one model in the map. Step 1 returns true and
                // adds the second model.
                Assert.False(SceneMap.Load(0));
                Assert.Equal(new Vector4(0.859f, 1f, 1f, 1f), GrxScene.KeyLight.Color);
                Assert.Single(SceneMap.Models);
                Assert.True(SceneMap.Load(1));
                List<InstanceXNAModel> models = new List<InstanceXNAModel>(SceneMap.Models);
                // The second model takes the second placement from the map.
                Assert.Equal(new Vector3(30, 0, -20), models[1].Position);
                // Drawn where the map puts it, not at the origin.
                Look(new Vector3(60, 0, 0), new Vector3(60, 0, -20));
                // With the camera aimed at x 60, nothing is at the centre. Aimed at x 30, the
                // second model must change the pixel.
                Color empty = Frame();
                Look(new Vector3(30, 0, 0), new Vector3(30, 0, -20));
                Assert.NotEqual(empty, Frame());
                // After loading, the first model's lightmap parameter holds a texture.
                Assert.NotNull(models[0].MeshParams[0].Parameters[(int)InstanceParams.ShaderParams.LightmapTexture_Tex2D].GetValueTexture2D());
                Assert.True(SceneMap.IsLoaded());

                SceneMap.SetFogParams(0.5f);
                // After SetFogParams(0.5), the second model's parameters hold a fog near of 400
                // and a fog far of 850.
                Assert.Equal(400f, models[1].MeshParams[0].Parameters[(int)InstanceParams.ShaderParams.FogNear_V1].GetValueSingle());
                Assert.Equal(850f, models[1].MeshParams[0].Parameters[(int)InstanceParams.ShaderParams.FogFar_V1].GetValueSingle());

                SceneMap.Unload();
                Assert.False(SceneMap.IsLoaded());
                // After Unload, the first model is no longer in the scene, so Remove reports
                // false.
                Assert.False(GrxScene.Remove(models[0]));
                GrxScene.SetLights(null);
            });
        }

        [Fact]
        public void AnimationMovesTheBonesOverTimeStopsOnPauseAndEnds()
        {
            _gfx.Run(() =>
            {
                // The clip is preloaded and then drained by one OnEndDraw and Update pair.
                Engine.PreLoadModelAnimation("tests/walk");
                Engine.OnEndDraw();
                Engine.Update(new GameTime());
                Assert.False(Engine.SomethingPreloading());
                float seconds, fps;
                Matrix rot;
                Vector3 offset;
                Assert.True(Engine.GetAnimProperties("tests/walk", out seconds, out fps, out rot, out offset));
                // The 1000 ms clip reads back as one second at 30 fps, with the (0, 0, 4) offset
                // written in the static constructor.
                Assert.Equal(new[] { 1f, 30f }, new[] { seconds, fps });
                Assert.Equal(new Vector3(0, 0, 4), offset);

                InstanceXNAModel model = Engine.CreateInstanceModel("tests/skinned", Flags);
                // The same clip is bound under two numbers, so BlendAnim below has a second clip
                // to blend to.
                Engine.LoadModelAnimation("tests/skinned", 1, "tests/walk");
                Engine.LoadModelAnimation("tests/skinned", 2, "tests/walk");
                model.EnableAnimationModel(1, 1);
                Animator animator = model.GetAnimator();
                animator.PlayAnim(0, 1, 1);
                model.SetXForm(Matrix.CreateTranslation(0, 0, -20));
                model.UpdateWorld();
                GrxScene.AddToScene(model);
                try
                {
                    Look(Vector3.Zero, -Vector3.UnitZ);
                    Matrix first, paused, later;
                    Update(250);
                    model.GetWorldBoneMatrix(0, out first);
                    // 250 ms of a 1000 ms clip that moves 4 units gives 1 unit. A model at z -20
                    // therefore has its first bone at -19.
                    Assert.Equal(-19f, first.Translation.Z, 3);
                    GrxScene.Pause = true;
                    // Updates while paused do not advance the clip, so the bone stays at -19.
                    Update(250);
                    GrxScene.Pause = false;
                    model.GetWorldBoneMatrix(0, out paused);
                    Assert.Equal(first, paused);
                    Update(250);
                    model.GetWorldBoneMatrix(0, out later);
                    // Another 250 ms gives 2 units in total, so z is -18. The paused 250 ms were
                    // not counted.
                    Assert.Equal(-18f, later.Translation.Z, 3);

                    Quaternion locatorRot = Quaternion.Identity;
                    Vector3 locator = Vector3.Zero;
                    Assert.True(animator.GetCurrentLocator(0, ref locatorRot, ref locator));
                    // The locator reports the clip's own offset so far, 2 units, without the
                    // model's translation.
                    Assert.Equal(2f, locator.Z, 3);

                    animator.BlendAnim(0, 2, 100, 1);
                    // After 200 ms of the 100 ms blend, the clip has not ended. A further 900 ms
                    // makes 1100 ms in total, which passes the 1000 ms clip length.
                    Update(200);
                    Assert.False(animator.IsAnimAtEnd(0));
                    Update(900);
                    Assert.True(animator.IsAnimAtEnd(0));
                    // One full frame with the clip at its end must draw without throwing.
                    Frame();

                    // Far away (level 1) the bones are sampled every other call, with the time of both.
                    animator.PlayAnim(0, 1, 0);
                    Matrix root = Matrix.Identity;
                    Matrix[] bones = model.MeshParams[0].Bones;
                    // Starting from time 0, the two level-1 calls add 250 + 250 = 500 ms. That is
                    // half the clip, so the bone is at half of the 4-unit offset.
                    animator.Update(0, ref root, ref bones, 0);
                    animator.Update(250, ref root, ref bones, 1);
                    animator.Update(250, ref root, ref bones, 1);
                    Assert.Equal(2f, bones[0].Translation.Z, 3);

                    // A custom rotation mixed in is applied once, also on the calls between samples.
                    AnimatorCustomRotation custom = animator.CreateCustomBone(0);
                    custom.ComposeWithAnim = true;
                    custom.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, 0.5f);
                    animator.Update(0, ref root, ref bones, 0);
                    Matrix sampled = bones[0];
                    animator.Update(0, ref root, ref bones, 1);
                    // A level-1 call right after a level-0 sample leaves the matrix unchanged, so
                    // the custom rotation is not composed a second time.
                    Assert.Equal(sampled, bones[0]);
                }
                finally
                {
                    GrxScene.Remove(model);
                }
            });
        }

        [Fact]
        public void ShadowOccluderIsDrawnIntoTheDepthMap()
        {
            _gfx.Run(() =>
            {
                InstanceXNAModel occluder = Engine.CreateInstanceModel("tests/cube", Flags);
                // A second cube instance is set as the occluder's shadow model. The scale of 5
                // makes the occluder cover the centre of the light's view.
                occluder.ShadowModel = Engine.CreateInstanceModel("tests/cube", Flags);
                Vector3 scale = new Vector3(5);
                occluder.SetScale(ref scale);
                occluder.SetXForm(Matrix.CreateTranslation(0, 0, -20));
                occluder.UpdateWorld();
                // The light looks straight down on the cube from 50 units above. Forward is used
                // as the up vector because Up would be parallel to the view direction.
                Matrix light = Matrix.CreateLookAt(new Vector3(0, 50, -20), new Vector3(0, 0, -20), Vector3.Forward);
                GrxScene.ShadowManager1.SetViewMatrix(ref light);
                Look(Vector3.Zero, -Vector3.UnitZ);

                Func<float> centre = () =>
                {
                    Frame();
                    RenderTarget2D map = GrxScene.ShadowManager1.GetTextureDepth();
                    float[] texel = new float[1];
                    // The depth map is read as floats, one texel at its centre.
                    map.GetData(0, new Rectangle(map.Width / 2, map.Height / 2, 1, 1), texel, 0, 1);
                    return texel[0];
                };
                // With no occluder the centre texel is 0. With the cube added it must become
                // positive.
                Assert.Equal(0f, centre());
                GrxScene.ShadowManager1.AddInstanceOcclusor(occluder);
                try
                {
                    Assert.True(centre() > 0f);
                }
                finally
                {
                    // Removing the occluder in finally keeps it out of the shadow manager for
                    // later tests.
                    GrxScene.ShadowManager1.RemoveInstanceOcclusor(occluder);
                }
            });
        }

        [Fact]
        public void WidgetsDrawIconsByStateTexturesTextAndPressThenFadeAway()
        {
            _gfx.Run(() =>
            {
                GraphicsDevice device = _gfx.Game.GraphicsDevice;
                WidgetManager manager = Engine.Widgets2D;
                // Resource ids 7 and 8 are the ones the widget's icon and texture refer to below.
                manager.AddIconResource(7, "art/fonts/myriadProSmall.texture");
                manager.AddTexture(8, "art/screens/blank");
                // The widget sits at (10, 10). The icon at offset 0, the texture at 30 and the
                // text at 100 land near x 10, 40 and 110, where the sampled pixels are taken.
                Widget widget = new Widget(10, 10, 1, 1, Widget.DrawingType.Opaque);
                // Red is the colour for the first state and green for the second.
                widget.AddTwoStateIcon(7, "A", 0, 0, 7, "B", 0, 0, new Vector4(1, 0, 0, 1), new Vector4(0, 1, 0, 1), 0, 0, 0);
                widget.AddTexture(8, 30, 0, new Vector4(0, 0, 1, 1), 0);
                widget.AddText(0, " A", 100, 0, Vector4.One, 0);
                manager.AddWidget(widget);

                Func<int, Color[]> draw = ms =>
                {
                    manager.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(ms)));
                    device.SetRenderTarget(null);
                    device.Clear(Color.Black);
                    manager.Draw();
                    int width = device.PresentationParameters.BackBufferWidth;
                    Color[] all = new Color[width * device.PresentationParameters.BackBufferHeight];
                    device.GetBackBufferData(all);
                    // Pixels are indexed row-major as y × width + x. They sample the icon at (12,
                    // 12), the texture at (41, 11), the text at (121, 12) and a point deeper in
                    // the icon at (16, 18).
                    return new[] { all[12 * width + 12], all[11 * width + 41], all[12 * width + 121], all[18 * width + 16] };
                };
                // While the widget is off, both icon points are red, the texture takes its blue
                // colour and the text is white.
                Assert.Equal(new[] { Color.Red, Color.Blue, Color.White, Color.Red }, draw(250));
                widget.Status = Widget.WidgetStatus.On;
                // Lime is XNA's full green (0, 255, 0), so the On status draws the icon in its
                // second colour.
                Assert.Equal(Color.Lime, draw(250)[0]);
                // The press effect shrinks the icon, then grows it back.
                widget.StartPressEffect();
                // After 16 ms the shrunk icon no longer reaches (16, 18). After a further 16 + 100
                // ms it is back to full size.
                Assert.Equal(Color.Black, draw(16)[3]);
                draw(16);
                Assert.Equal(Color.Lime, draw(100)[3]);

                // Halfway through the fade-out the icon is drawn at half its colour.
                widget.Reset(true);
                Color half = draw(100)[0];
                // Halfway through the fade, green is about 128 of 255 and red stays 0.
                Assert.True(half.R == 0 && Math.Abs(half.G - 128) < 16, half.ToString());
                // After 100 + 150 ms of fading, nothing of the widget is drawn and its text is
                // cleared.
                Assert.Equal(new[] { Color.Black, Color.Black, Color.Black, Color.Black }, draw(150));
                Assert.Null(widget.Text);
            });
        }
    }
}
