using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Build.Assets.Grx;

namespace Core.SceneGraph.Grx.Fonts
{
    /// <summary>
    /// Fonts by id, loaded through the engine's content manager and drawn with one SpriteBatch
    /// between BeginDraw and EndDraw.
    /// </summary>
    internal class TextureFonts
    {
        private Engine _engine;
        private SpriteBatch _spriteBatch;
        private Dictionary<int, CustomFontTexture> _fonts;
        private CustomFontTexture _current;

        public TextureFonts(Engine engine, GraphicsDevice device)
        {
            _engine = engine;
            _spriteBatch = new SpriteBatch(device);
            _fonts = new Dictionary<int, CustomFontTexture>(4);
        }

        public void Add(int id, string asset)
        {
            _fonts[id] = _engine.MainContentManager.Load<CustomFontTexture>(asset);
        }

        /// <summary>
        /// Null when no font has the id.
        /// </summary>
        public CustomFontTexture GetTextureFont(int id)
        {
            CustomFontTexture font;
            _fonts.TryGetValue(id, out font);
            return font;
        }

        public void GetTextSize(int id, string msg, out Vector2 size)
        {
            size = _fonts[id].SpriteFont.MeasureString(msg);
        }

        public void GetTextSize(int id, StringBuilder msg, out Vector2 size)
        {
            size = _fonts[id].SpriteFont.MeasureString(msg);
        }

        public void BeginDraw(int id)
        {
            _current = _fonts[id];
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
        }

        /// <summary>
        /// originX -1 puts x at the left of the text, 0 at its centre and 1 at its right.
        /// </summary>
        public void DrawText(float x, float y, StringBuilder text, float scale, Color color, float originX)
        {
            Vector2 size = _current.SpriteFont.MeasureString(text);
            Vector2 origin = new Vector2((originX + 1f) * 0.5f * size.X, 0f);
            _spriteBatch.DrawString(_current.SpriteFont, text, new Vector2(x, y), color, 0f, origin, scale, SpriteEffects.None, 0f);
        }

        public void EndDraw()
        {
            _spriteBatch.End();
            _current = null;
        }
    }
}
