/*
 * Every test runs inside the graphics fixture and samples single back-buffer pixels through Frame.
 * Most tests compare a pixel before and after an engine call, and only expect fixed colours such
 * as black or white. The engine and GrxScene are shared statics, so changes such as the camera
 * world are set back at the end of a test.
 */
using System;
using Core.SceneGraph;
using Core.SceneGraph.Grx;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Core.Tests
{
    /// <summary>Engine jobs that need its content: lifecycle, fade, text, bloom, lines, water and glows.</summary>
    [Collection("Graphics")]
    public class EngineTests
    {
        readonly GraphicsFixture _gfx;

        public EngineTests(GraphicsFixture gfx)
        {
            _gfx = gfx;
            // The engine must exist before any test draws through it.
            _gfx.EnsureEngine();
        }

        /// <summary>
        /// Clears the back buffer to magenta, runs one scene Update and Draw of 16 ms and returns
        /// the back buffer pixel at (x, y), the centre by default.
        /// </summary>
        Color Frame(int x = -1, int y = -1)
        {
            GraphicsDevice device = _gfx.Game.GraphicsDevice;
            device.SetRenderTarget(null);
            device.Clear(Color.Magenta);
            GameTime time = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
            GrxScene.Instance().Update(time);
            GrxScene.Instance().Draw(time);
            Color[] pixel = new Color[1];
            PresentationParameters pp = device.PresentationParameters;
            // A negative coordinate picks the centre; for example, an 800-wide back buffer is
            // sampled at x = 400.
            device.GetBackBufferData(new Rectangle(x < 0 ? pp.BackBufferWidth / 2 : x, y < 0 ? pp.BackBufferHeight / 2 : y, 1, 1), pixel, 0, 1);
            return pixel[0];
        }

        [Fact]
        public void EngineDrawsFramesAcrossAContentReloadAndARestart()
        {
            _gfx.Run(() =>
            {
                // The centre pixel of this first frame is compared after a content reload and
                // after a full End and Initialize; both must give the same colour.
                _gfx.Game.RunOneFrame();
                Engine.OnEndDraw();
                Color first = Frame();
                Assert.NotEqual(Color.Magenta, first);

                Engine.UnloadContent();
                Engine.LoadContent();
                Assert.Equal(first, Frame());

                Engine.End();
                Engine.Initialize(_gfx.Game, _gfx.Game.GraphicsDevice, "Content", false, true);
                Engine.LoadContent();
                Assert.Equal(first, Frame());
            });
        }

        [Fact]
        public void FadeOutReachesBlackAndFadeInClears()
        {
            _gfx.Run(() =>
            {
                Engine.FadeOutScreen(100);
                Assert.True(Engine.IsFading());
                // Each Frame advances 16 ms. The loop stops when fading ends and gives up after 20
                // frames, 320 ms in all.
                for (int i = 0; i < 20 && Engine.IsFading(); i++)
                    Frame();
                Assert.True(Engine.IsFadeBlack());
                Assert.Equal(Color.Black, Frame());

                Engine.FadeInScreen(100, 0);
                for (int i = 0; i < 20 && Engine.IsFading(); i++)
                    Frame();
                Assert.False(Engine.IsFadeBlack());
                Assert.NotEqual(Color.Black, Frame());
            });
        }

        [Fact]
        public void TextIsMeasuredAndDrawn()
        {
            _gfx.Run(() =>
            {
                Vector2 size;
                Engine.GetTextSize(Engine.DbgFontIdHigh, "MMM", out size);
                // Three M's measure 24 by 12, so each glyph of this font is 8 pixels wide.
                Assert.Equal(new Vector2(24, 12), size);

                Engine.DrawText(Engine.DbgFontIdHigh, 100, 100, Color.White, 1, "{0}", "MMM");
                // Text is drawn for one frame only: the pixel inside the text is white in the
                // first frame and is not white in the next.
                Assert.Equal(Color.White, Frame(100, 105));
                Assert.NotEqual(Color.White, Frame(100, 105));
            });
        }

        [Fact]
        public void BloomTurnsOffBlendsPresetsAndShowsItsBuffers()
        {
            _gfx.Run(() =>
            {
                Color normal = Frame();
                Engine.BloomEffect = false;
                Assert.NotEqual(normal, Frame());
                Engine.BloomEffect = true;

                Engine.GammaCorrection = 3;
                // A gamma of 3 is clamped to 2.
                Assert.Equal(2, Engine.GammaCorrection);
                Engine.GammaCorrection = 0.5f;

                Engine.BloomInterpolateParams(0, 1, 1);
                Assert.True(Frame().G > normal.G);
                Engine.BloomInterpolateParams(0, 0, 0);
                Engine.NextBloomEffect();
                // Each NextBloomEffect moves on by one preset. One step here and Length - 1 steps
                // in the loop make a full cycle, back to the preset the test started with.
                Assert.True(Frame().G > normal.G);

                for (int i = 1; i < Core.SceneGraph.Grx.PostProcess.BloomSettings.PresetSettings.Length; i++)
                    Engine.NextBloomEffect();
                Assert.Equal(normal, Frame());

                Engine.NextBloomShowBuffer();
                // The first buffer shown is black; three more steps, four in all, return to the
                // normal image.
                Assert.Equal(Color.Black, Frame());
                for (int i = 0; i < 3; i++)
                    Engine.NextBloomShowBuffer();
                Assert.Equal(normal, Frame());
            });
        }

        [Fact]
        public void DebugLineIsDrawnWithTheCamera()
        {
            _gfx.Run(() =>
            {
                Camera camera = GrxScene.CurrentCamera;
                camera.World = Matrix.Identity;
                Engine.Primitives.Clear();
                // A red line at z = -10 in front of the identity camera; its midpoint is projected
                // to the screen to find the pixel to sample.
                Engine.Primitives.DrawLine(new Vector3(-5, 0.5f, -10), new Vector3(5, 0.5f, -10), 0xFFFF0000);
                Vector3 p = _gfx.Game.GraphicsDevice.Viewport.Project(new Vector3(0, 0.5f, -10), camera.Projection, camera.View, Matrix.Identity);
                Color c = Frame((int)p.X, (int)p.Y);
                Assert.True(c.R > 200 && c.G < 100, c.ToString());
                // The line shows in one frame only: the next frame differs at the same pixel.
                Assert.NotEqual(c, Frame((int)p.X, (int)p.Y));
            });
        }

        [Fact]
        public void WaterAndGlowAreDrawn()
        {
            _gfx.Run(() =>
            {
                GrxScene.CurrentCamera.World = Matrix.CreateTranslation(0, 50, 0);
                // The camera is raised to y = 50, and pixel (400, 400) is sampled without the
                // water and then with it.
                Color sky = Frame(400, 400);
                InstanceWater water = Engine.CreateWater("water", "");
                Assert.False(water.IsDisposed);
                GrxScene.AddToScene(water);
                Assert.NotEqual(sky, Frame(400, 400));
                GrxScene.Remove(water);
                // A water target of size 0, the config's default, is refused.
                Assert.ThrowsAny<ArgumentException>(() => Engine.CreateRenderData(64, Shading.ShadingTechnique.ShadingModelVertex, 0, 0, false, SurfaceFormat.Color, DepthFormat.Depth16));

                Vector3 position = new Vector3(0, 50, -200);
                // The glow sits 200 units straight ahead of the raised camera, so it covers the
                // centre pixel.
                InstanceGlow glow = Engine.CreateGlow("art/glows/glow", ref position);
                GrxScene.AddToScene(glow);
                Color lit = Frame();
                GrxScene.Remove(glow);
                Engine.RemoveGlow(glow);
                Assert.True(glow.IsDisposed);
                // A glow whose art is missing throws ContentLoadException rather than returning an
                // object.
                Assert.Throws<ContentLoadException>(() => Engine.CreateGlow("art/glows/none", ref position));
                Assert.True(lit.R > 200 && lit.G > 200 && lit.B > 200, lit.ToString());
                Assert.NotEqual(lit, Frame());
                // Puts the shared camera back for the other tests.
                GrxScene.CurrentCamera.World = Matrix.Identity;
            });
        }
    }
}
