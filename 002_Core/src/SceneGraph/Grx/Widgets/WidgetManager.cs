/*
 * Owns the widgets drawn over the scene and the icon fonts and textures they look up by integer
 * id. Resources sit in lists of id/value pairs searched linearly, so the first entry with a given
 * id wins. Widgets are split by DrawingType into an opaque and a translucent list; AddWidget gives
 * each a key from a counter, Update refreshes the shared Widget.ViewSize from the viewport before
 * updating every widget, and Draw renders the opaque list in one SpriteBatch pass, then the
 * translucent list in a second pass with its own depth state. ClearWidgets empties both lists and
 * restarts the key counter.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Core.MathEx;
using Build.Assets.Grx;

namespace Core.SceneGraph.Grx.Widgets
{
    public class WidgetManager
    {
        ContentManager _content;
        SpriteBatch _spb;
        List<KeyValuePair<int, CustomFontTexture>> _iconResources;
        List<KeyValuePair<int, Texture2D>> _textureResources;
        /// <summary>
        /// Textures created from streams, kept apart so RemoveTexture can tell which textures this
        /// manager must dispose itself.
        /// </summary>
        List<Texture2D> _streamTextures;

        List<Widget> _opaqueWidgets;
        List<Widget> _traslucentWidgets;

        GraphicsDevice _gdevice;
        /// <summary>
        /// Last key handed out; keys start at 1 after construction or after ClearWidgets.
        /// </summary>
        private int _keyGenerator;

        #region Constructors

        public WidgetManager(GraphicsDevice gdevice, ContentManager content)
        {
            _keyGenerator = 0;
            _content = content;
            _spb = new SpriteBatch(gdevice);
            _gdevice = gdevice;
            _opaqueWidgets = new List<Widget>(128);
            _traslucentWidgets = new List<Widget>(32);
            _iconResources = new List<KeyValuePair<int, CustomFontTexture>>(8);
            _textureResources = new List<KeyValuePair<int, Texture2D>>(8);
            _streamTextures = new List<Texture2D>(8);
        }

        #endregion

        public void AddIconResource(int id, string path)
        {
            CustomFontTexture icon = _content.Load<CustomFontTexture>(path);
            _iconResources.Add(new KeyValuePair<int, CustomFontTexture>(id , icon));
        }

        internal CustomFontTexture GetIconResource(int id)
        {
            foreach (var item in this._iconResources)
            {
                if (item.Key == id)
                    return item.Value;
            }
            return null;
        }

        /// <summary>
        /// Finds the character str[0] in the icon font's character list and returns the Cropping
        /// entry at the same index, truncated to integers, so a cropping of 12.7 by 9.2 gives 12 by
        /// 9. Cropping is read as parallel to Characters. An unknown id or character gives zero;
        /// str must not be empty.
        /// </summary>
        public Vector2i GetIconSize(int idIconResource, string str)
        {
            CustomFontTexture tex = this.GetIconResource(idIconResource);
            if (tex != null)
            {
                for (int i = 0; i < tex.SpriteFont.Characters.Count; i++)
                {
                    if (tex.SpriteFont.Characters[i] == str[0])
                    {
                        Vector2 cropping = tex.Cropping[i];
                        return new Vector2i((int)cropping.X, (int)cropping.Y);
                    }
                }
            }
            return Vector2i.Zero;
        }

        /// <summary>
        /// Same lookup as GetIconSize, but keeps the cropping values as floats.
        /// </summary>
        public Vector2 GetIconSizeFloat(int idIconResource, string chr)
        {
            CustomFontTexture tex = this.GetIconResource(idIconResource);
            if (tex != null)
            {
                for (int i = 0; i < tex.SpriteFont.Characters.Count; i++)
                {
                    if (tex.SpriteFont.Characters[i] == chr[0])
                    {
                        Vector2 cropping = tex.Cropping[i];
                        return cropping;
                    }
                }
            }
            return Vector2.Zero;
        }
        public void AddTexture(int id, string path)
        {
            var tex = _content.Load<Texture2D>(path);
            _textureResources.Add(new KeyValuePair<int, Texture2D>(id, tex));
        }

        /// <summary>
        /// The texture is created on the graphics device rather than loaded by the content manager,
        /// so it is also listed in _streamTextures.
        /// </summary>
        public void AddTexture(int id, Stream textureStream)
        {
            var tex = Texture2D.FromStream(this._gdevice, textureStream);
            _streamTextures.Add(tex);
            _textureResources.Add(new KeyValuePair<int, Texture2D>(id, tex));
        }
        /// <summary>
        /// Removes only the first entry with the id; later duplicates stay. A texture made from a
        /// stream is disposed; one from the content manager stays in its cache.
        /// </summary>
        public void RemoveTexture(int id)
        {
            for (int i = 0; i < _textureResources.Count; i++)
            {
                if (_textureResources[i].Key == id)
                {
                    if (_streamTextures.Remove(_textureResources[i].Value))
                        _textureResources[i].Value.Dispose();
                    _textureResources.RemoveAt(i);
                    return;
                }
            }
        }

        internal Texture2D GetTexture(int id)
        {
            foreach (var item in this._textureResources)
            {
                if (item.Key == id)
                    return item.Value;
            }
            return null;
        }

        /// <summary>
        /// Text fonts are looked up through Engine, not in the icon list filled by AddIconResource.
        /// </summary>
        internal CustomFontTexture GetTextureFont(int id)
        {
            return Engine.GetTextureFont(id);
        }
        /// <summary>
        /// Same character lookup as GetIconSize, against an Engine font and a single char.
        /// </summary>
        internal Vector2i GetFontSize(int idFont, char chr)
        {
            CustomFontTexture tex = Engine.GetTextureFont(idFont);
            if (tex != null)
            {
                for (int i = 0; i < tex.SpriteFont.Characters.Count; i++)
                {
                    if (tex.SpriteFont.Characters[i] == chr)
                    {
                        Vector2 cropping = tex.Cropping[i];
                        return new Vector2i((int)cropping.X, (int)cropping.Y);
                    }
                }
            }
            return Vector2i.Zero;
        }
        /// <summary>
        /// Each widget's Clear runs before the lists are emptied; keys issued afterwards start
        /// again at 1, so they can repeat keys given out before.
        /// </summary>
        public void ClearWidgets()
        {
            _keyGenerator = 0;
            foreach (Widget widget in _opaqueWidgets)
            {
                //recursively clearing items
                widget.Clear();
            }
            foreach (Widget widget in _traslucentWidgets)
            {
                //recursively clearing items
                widget.Clear();
            }
            _opaqueWidgets.Clear();
            _traslucentWidgets.Clear();
        }

        /// <summary>
        /// Drawing is read here to pick the list, and RemoveWidget looks only in the list matching
        /// the Drawing value at removal time.
        /// </summary>
        public void AddWidget(Widget w)
        {
            int key = GetNewKey();
            w.SetKey(key);

            if (w.Drawing == Widget.DrawingType.Opaque)
                _opaqueWidgets.Add(w);
            else
                _traslucentWidgets.Add(w);
        }

        internal void RemoveWidget(Widget w)
        {
            if (w.Drawing == Widget.DrawingType.Opaque)           
                _opaqueWidgets.Remove(w);            
            else
                _traslucentWidgets.Remove(w);            
        }

        public void Update(GameTime time)
        {
            // ViewSize is static, so every widget sees the viewport size from the latest Update.
            Widget.ViewSize.X = _gdevice.Viewport.Width;
            Widget.ViewSize.Y = _gdevice.Viewport.Height;

            //update widgets
            if (_opaqueWidgets.Count > 0)
            {
                // A copy is enumerated, since a fading Reset removes its widget from inside Update.
                foreach (Widget widget in _opaqueWidgets.ToArray())
                {               
                    widget.Update(time);
                }
            }
            if (_traslucentWidgets.Count > 0)
            {
                foreach (Widget widget in _traslucentWidgets.ToArray())
                {
                    widget.Update(time);
                }
            }
        }

        /// <summary>
        /// Deferred sort mode draws sprites in call order, so list order is draw order within each
        /// pass, and all opaque widgets are drawn before any translucent one. The lists are
        /// enumerated directly here, so widgets must not be added or removed while drawing.
        /// </summary>
        public void Draw()
        {
            if (_opaqueWidgets.Count > 0)
            {
                //Opaque widgets
                _spb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
                    RenderStates.WidgetsOpaqueDepthState, RasterizerState.CullNone);
                foreach (Widget widget in _opaqueWidgets)
                {
                    widget.Draw(_spb);
                }
                _spb.End();
            }
            if (_traslucentWidgets.Count > 0)
            {
                //Tranlucent widgets
                _spb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp,
                    RenderStates.WidgetsTraslucentDepthState, RasterizerState.CullNone);

                foreach (Widget widget in _traslucentWidgets)
                {
                    widget.Draw(_spb);
                }
                _spb.End();
            }
        }

        private int GetNewKey()
        {
            return ++_keyGenerator;
        }
    }
}
