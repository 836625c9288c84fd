/*
 * Tests that controls made by ControlMgr draw through the shared Engine.Widgets2D, running on the
 * shared graphics fixture. Each check renders Widgets2D into a tiny black target and looks at its
 * brightest pixel to tell whether anything was drawn at all. Creating a control must make
 * something appear and raise the manager's per-kind count. Destroying it must lower that count and
 * leave the target black again.
 */
using System;
using System.Linq;
using Core.SceneGraph.Grx;
using Core.UI;
using Core.UI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// GraphicsFixture is supplied by the "Graphics" collection, so this class shares one game and
    /// device with the other classes in that collection.
    /// </summary>
    [Collection("Graphics")]
    public class UITests
    {
        readonly GraphicsFixture _gfx;

        public UITests(GraphicsFixture gfx)
        {
            _gfx = gfx;
        }

        /// <summary>Draws Widgets2D into a 4x4 target cleared black; gives its brightest pixel.</summary>
        static Color DrawWidgets(GraphicsDevice device)
        {
            using (RenderTarget2D target = new RenderTarget2D(device, 4, 4))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                Engine.Widgets2D.Draw();
                // Unbinding the target before GetData sends drawing back to the back buffer.
                device.SetRenderTarget(null);
                Color[] pixels = new Color[16];
                target.GetData(pixels);
                // Brightness is R+G+B, so the result equals Color.Black only when no pixel
                // brighter than the clear colour was drawn.
                return pixels.OrderBy(c => c.R + c.G + c.B).Last();
            }
        }

        [Fact]
        public void ControlsDrawThroughWidgets2DUntilDestroyed()
        {
            _gfx.EnsureEngine();
            _gfx.Run(() =>
            {
                GraphicsDevice device = _gfx.Game.GraphicsDevice;
                // Clearing first keeps widgets left by earlier tests from brightening the draws.
                Engine.Widgets2D.ClearWidgets();
                // Only the "on" look (icon resource 0) of the state button exists.
                Engine.Widgets2D.AddIconResource(0, "art\\fonts\\myriadProSmall.texture");
                Engine.Widgets2D.AddTexture(5, "art/screens/blank");
                ControlMgr mgr = new ControlMgr();
                mgr.AddControlTable(new[] { "A", "B" });

                // A canvas on texture 5 placed at 0,0 with size 4 by 4, matching the target.
                Canvas canvas = mgr.CreateCanvas(5, 0, 0, 4, 4, false);
                Assert.NotEqual(Color.Black, DrawWidgets(device));
                mgr.DestroyControl(canvas, false);
                Assert.Equal(Color.Black, DrawWidgets(device));

                // 100 ms into its 200 ms fade-in, green text shows at half its colour.
                Label label = mgr.CreateLabel(0.5f, false);
                label.SetText("hola", 0, new Vector4(0, 1, 0, 1));
                Engine.Widgets2D.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100)));
                Color dim = DrawWidgets(device);
                // Half of 255 is about 128; a tolerance of 15 either side allows for rounding and
                // blending.
                Assert.True(Math.Abs(dim.G - 128) < 16, dim.ToString());

                Button button = mgr.CreateButton(Button.ButtonType.StateButton, 0, 1, true);
                button.SetText("ok", 0, Vector4.One, 0, 0);
                button.ChangeText("go");
                button.SetStatus(Button.ButtonStatus.OnStatus);
                label.SetText("adios");
                Picture picture = mgr.CreatePicture(0, 0, 0, false);
                // Counts are in the order buttons, labels, pictures, canvases; the canvas was
                // already destroyed, so its count is 0.
                Assert.Equal(new[] { 1, 1, 1, 0 }, new[] { mgr.Buttons, mgr.Labels, mgr.Pictures, mgr.Canvases });
                Engine.Widgets2D.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(200)));
                Assert.NotEqual(Color.Black, DrawWidgets(device));

                mgr.DestroyControl(button, false);
                mgr.DestroyControl(label, false);
                mgr.DestroyControl(picture, false);
                // Every control is destroyed, so all counts return to zero and the drawn target
                // must be black again.
                Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { mgr.Buttons, mgr.Labels, mgr.Pictures, mgr.Canvases });
                Assert.Equal(Color.Black, DrawWidgets(device));
            });
        }
    }
}
