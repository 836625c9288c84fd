using System;
using Build.Assets.Grx;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Core.Tests
{
    /// <summary>The content that Content/ContentBuilder writes next to the test assembly.</summary>
    [Collection("Graphics")]
    public class ContentTests
    {
        readonly GraphicsFixture _gfx;

        public ContentTests(GraphicsFixture gfx)
        {
            _gfx = gfx;
        }

        /// <summary>Draws into a 4x4 target cleared black and returns its pixels.</summary>
        Color[] Render(GraphicsDevice device, Action draw)
        {
            using (RenderTarget2D target = new RenderTarget2D(device, 4, 4))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                draw();
                device.SetRenderTarget(null);
                Color[] pixels = new Color[16];
                target.GetData(pixels);
                return pixels;
            }
        }

        [Fact]
        public void EveryEffectCompilesAndDraws()
        {
            _gfx.Run(() =>
            {
                GraphicsDevice device = _gfx.Game.GraphicsDevice;
                ContentManager content = new ContentManager(_gfx.Game.Services, "Content");
                VertexPositionColorTexture[] quad =
                {
                    new VertexPositionColorTexture(new Vector3(-1, -1, 0), Color.White, Vector2.Zero),
                    new VertexPositionColorTexture(new Vector3(-1, 3, 0), Color.White, new Vector2(0, 2)),
                    new VertexPositionColorTexture(new Vector3(3, -1, 0), Color.White, new Vector2(2, 0)),
                };
                foreach (string name in new[] { "shaders/color", "shaders\\nomaterial", "shaders\\glows\\gloweffect", "Shaders/Water/Water", "shaders\\particles\\particleeffect" })
                {
                    Effect effect = content.Load<Effect>(name);
                    Render(device, () =>
                    {
                        effect.CurrentTechnique.Passes[0].Apply();
                        device.DrawUserPrimitives(PrimitiveType.TriangleList, quad, 0, 1);
                    });
                }
                Texture2D blank = content.Load<Texture2D>("art/screens/blank");
                SpriteBatch batch = new SpriteBatch(device);
                foreach (string name in new[] { "shaders/bloom/bloomextract", "shaders/bloom/gaussianblur", "shaders/bloom/bloomcombine" })
                {
                    Effect effect = content.Load<Effect>(name);
                    Render(device, () =>
                    {
                        batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                        effect.CurrentTechnique.Passes[0].Apply();
                        batch.Draw(blank, new Rectangle(0, 0, 4, 4), Color.White);
                        batch.End();
                    });
                }
                Effect extract = content.Load<Effect>("shaders/bloom/bloomextract");
                extract.Parameters["BloomThreshold"].SetValue(0.5f);
                Color[] bright = Render(device, () =>
                {
                    batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                    extract.CurrentTechnique.Passes[0].Apply();
                    batch.Draw(blank, new Rectangle(0, 0, 4, 4), Color.White);
                    batch.End();
                });
                Assert.Equal(Color.White, bright[5]);
                content.Unload();
            });
        }

        [Fact]
        public void ColorEffectDrawsALine()
        {
            _gfx.Run(() =>
            {
                GraphicsDevice device = _gfx.Game.GraphicsDevice;
                ContentManager content = new ContentManager(_gfx.Game.Services, "Content");
                Effect effect = content.Load<Effect>("shaders/color");
                effect.Parameters["worldViewProjMatrix"].SetValue(Matrix.CreateTranslation(0, 0.1f, 0));
                VertexPositionColor[] line = { new VertexPositionColor(new Vector3(-1, 0, 0), Color.Red), new VertexPositionColor(new Vector3(1, 0, 0), Color.Red) };
                Color[] pixels = Render(device, () =>
                {
                    effect.CurrentTechnique.Passes[0].Apply();
                    device.DrawUserPrimitives(PrimitiveType.LineList, line, 0, 1);
                });
                Assert.Contains(Color.Red, pixels);
                Assert.Contains(Color.Black, pixels);
                content.Unload();
            });
        }

        [Fact]
        public void FontAndGlowSettingsAreRead()
        {
            _gfx.Run(() =>
            {
                ContentManager content = new ContentManager(_gfx.Game.Services, "Content");
                CustomFontTexture font = content.Load<CustomFontTexture>("art\\fonts\\myriadProSmall.texture");
                Assert.Equal(95, font.Cropping.Count);
                Assert.Equal(new Vector2(24, 12), font.SpriteFont.MeasureString("a~Z"));
                GlowSettings glow = content.Load<GlowSettings>("art/glows/glow");
                Assert.NotNull(content.Load<Texture2D>(glow.TextureName));
                content.Unload();
            });
        }
    }
}
