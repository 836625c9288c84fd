/*
 * Two tests of the start program. The first launches Game.dll as a separate dotnet process with
 * START_FRAMES set to 90, and expects it to exit on its own with code 0. The second writes a cube
 * model, a two-instance map and a one-heightmap level as .xnb files under Content/start. It then
 * runs StartGame in-process frame by frame and checks the fade, the loaded content, picking,
 * drawing and camera movement from the keyboard.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Build.Assets.Physic;
using Core.Physic;
using Core.SceneGraph;
using Core.SceneGraph.Grx;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Start;
using Xunit;

namespace Core.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_RunsFramesAndExitsByItself()
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "Game.dll");
            info.WorkingDirectory = AppContext.BaseDirectory;
            info.Environment["START_FRAMES"] = "90";
            using (Process game = Process.Start(info))
            {
                // WaitForExit returns false if the process is still running after 60 seconds, so a
                // hang fails the test instead of blocking the run.
                Assert.True(game.WaitForExit(60000), "the start program did not exit");
                Assert.Equal(0, game.ExitCode);
            }
        }

        [Fact]
        public void Start_WithMapAndLevel_FadesInLoadsThemAndMovesTheCameraWithKeys()
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Content", "start");
            Directory.CreateDirectory(dir);
            XnbWriter.Cube(Path.Combine(dir, "box.xnb"), "../shaders/model", false);
            // Two instances of start/box, at x=0 and x=8, with no static lights.
            XnbWriter.Map(Path.Combine(dir, "map.xnb"), "start/box", new[] { Vector3.Zero, new Vector3(8, 0, 0) }, new Vector4[0]);
            PhysicAsset level = new PhysicAsset();
            // A 2 by 2 heightmap takes 4 heights, all zero here.
            level.HeightMaps.Add(new PhysicHeightMapAsset("island", 2, 2, new float[4]));
            XnbWriter.Write(Path.Combine(dir, "level.xnb"), level);

            using (StartGame game = new StartGame(new[] { "start/map", "start/level" }))
            {
                bool black = false;
                // Frames run until the fade has been black at least once and has then fully
                // cleared, capped at 300 frames so a stuck fade ends the loop and the asserts
                // below fail.
                for (int i = 0; i < 300 && (!black || Engine.IsFading() || Engine.IsFadeBlack()); i++)
                {
                    game.RunOneFrame();
                    black |= Engine.IsFadeBlack();
                }
                Assert.True(black);
                Assert.False(Engine.IsFading());
                Assert.False(Engine.IsFadeBlack());
                Assert.Equal(2, SceneMap.Models.Count);
                Assert.Equal("island", PhysicManager.Instance.GetHeightmapName(0));
                List<Instance> hits = new List<Instance>();
                Viewport view = game.GraphicsDevice.Viewport;
                // Picking through the screen centre must hit a visible instance.
                Assert.True(GrxScene.TestXY(view.Width / 2, view.Height / 2, FlagsObject.Visible, ref hits));
                // The second cube is drawn where the map puts it: its place differs from the
                // empty one opposite.
                Func<float, Color> pixel = x =>
                {
                    // Projects a point on the x axis to screen pixels with the current camera and
                    // an identity world matrix.
                    Vector3 at = view.Project(new Vector3(x, 0, 0), GrxScene.CurrentCamera.Projection, GrxScene.CurrentCamera.View, Matrix.Identity);
                    Color[] seen = new Color[1];
                    game.GraphicsDevice.GetBackBufferData(new Rectangle((int)at.X, (int)at.Y, 1, 1), seen, 0, 1);
                    return seen[0];
                };
                Assert.NotEqual(pixel(-8), pixel(8));

                Matrix before = GrxScene.CurrentCamera.View;
                // Keys.W is added to Keyboard's private static key list to act as held for ten
                // frames. It is removed afterwards so that later frames do not still see it
                // pressed.
                List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                keys.Add(Keys.W);
                for (int i = 0; i < 10; i++)
                    game.RunOneFrame();
                keys.Remove(Keys.W);
                Assert.NotEqual(before, GrxScene.CurrentCamera.View);

                game.Exit();
                // One more frame lets the game act on the exit request before the using block
                // disposes it.
                game.RunOneFrame();
            }
        }
    }
}
