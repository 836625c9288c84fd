using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Core.Tests
{
    /// <summary>The effects that Content/ContentBuilder writes next to the test assembly.</summary>
    [Collection("Graphics")]
    public class ContentTests
    {
        readonly GraphicsFixture _gfx;

        public ContentTests(GraphicsFixture gfx)
        {
            _gfx = gfx;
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
                Color[] pixels = new Color[16];
                using (RenderTarget2D target = new RenderTarget2D(device, 4, 4))
                {
                    foreach (string name in new[] { "shaders/color", "shaders\\glows\\gloweffect", "Shaders/Water/Water", "shaders\\particles\\particleeffect", "shaders\\nomaterial" })
                    {
                        Effect effect = content.Load<Effect>(name);
                        if (name == "shaders\\nomaterial")
                            effect.Parameters["WorldViewProjection"].SetValue(Matrix.Identity);
                        device.SetRenderTarget(target);
                        device.Clear(Color.Black);
                        effect.CurrentTechnique.Passes[0].Apply();
                        device.DrawUserPrimitives(PrimitiveType.TriangleList, quad, 0, 1);
                        device.SetRenderTarget(null);
                    }
                    target.GetData(pixels);
                }
                Assert.Equal(Color.White, pixels[5]);
                content.Unload();
            });
        }
    }
}
