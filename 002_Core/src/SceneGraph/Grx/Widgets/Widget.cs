/*
 * Draws a screen widget built from rotatable glyph icons that each have an Off and an On look,
 * textured sprites and one text message, all placed relative to one pixel position. A static
 * manager supplies glyph and font sizes, fonts and textures, and it is told when the widget drops
 * its content. SetManager must run before icons or text are added, because those calls use the
 * manager without a null check. Each frame, Update advances three timers: the press scale pulse,
 * the Off/On cross-fade and the show/hide fade. Draw turns those timers into alpha and scale for
 * SpriteBatch calls. Reset hides the widget and drops its content, either at once or when the hide
 * fade ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Build;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core.MathEx;

namespace Core.SceneGraph.Grx.Widgets
{
    public class Widget
    {
        /// <summary>
        /// Shared by every widget.
        /// </summary>
        private static WidgetManager _manager;

        public enum DrawingType
        {
            Opaque = 0,
            Traslucent
        } 

        /// <summary>
        /// Layer depths from 0 to 1 in tenths, the range SpriteBatch takes for layerDepth, which is
        /// where the depth arguments of the Add methods end up.
        /// </summary>
        public const float Depth_10 = 1.0f;
        public const float Depth_9  = 0.9f;
        public const float Depth_8  = 0.8f;
        public const float Depth_7  = 0.7f;
        public const float Depth_6  = 0.6f;
        public const float Depth_5  = 0.5f;
        public const float Depth_4  = 0.4f;
        public const float Depth_3  = 0.3f;
        public const float Depth_2  = 0.2f;
        public const float Depth_1  = 0.1f;
        public const float Depth_0  = 0.0f;

        /// <summary>
        /// Off and On have the values 0 and 1, the same indices Draw passes to DrawIcons to pick an
        /// icon's Off or On slot.
        /// </summary>
        public enum WidgetStatus
        {
            Off = 0,
            On
        };

        /// <summary>
        /// Pixel position on screen; Draw adds every icon, texture and text offset to it.
        /// </summary>
        Vector2i _position;
        private List<IconSection> _icons;
        private List<TextureSection> _textures;   
        private int _idFont;
        private StringBuilder _message;
        private float _messageDepth;
        private Color _textColor;
        private Vector2i _messageOffset;
        private Vector2i _vTextSize;   
        private WidgetStatus _status;
        /// <summary>
        /// The two FadeTime fields are milliseconds counted toward their blend times, and the
        /// factor and visible alpha are those times divided by the blend times, so both stay in
        /// 0..1; _fAlpha is a separate caller-set multiplier.
        /// </summary>
        private float _fStatusFadeTime, _fStatusFadeFactor, _fVisibleFadeTime, _fAlphaVisible, _fAlpha;
        private Vector2 _vScaleIcon;
        /// <summary>
        /// Current press scale, kept between 0.75 and 1 and multiplied into the icon scale in
        /// DrawIcons.
        /// </summary>
        private float _fScaleAnim;
        /// <summary>
        /// Target the press scale moves toward; 1 means the pulse is idle.
        /// </summary>
        private float _fPressEffectGoto;
        /// <summary>
        /// Stays -1 until SetKey assigns a key.
        /// </summary>
        private int _key;
        private bool _bEnable, _bVisible;
        private float _statusBlendTime, _visibleBlendTime;
        /// <summary>
        /// Set by Reset(true) so the hide fade removes the content once it reaches zero.
        /// </summary>
        private bool _bShutdownWhenFade;
        private DrawingType _drawingType;

        /// <summary>
        /// Size that SetPosition multiplies percentage coordinates by.
        /// </summary>
        internal static Vector2 ViewSize;

        public Widget(int posx, int posy, int numIcons, int numTextures, DrawingType dt)
        {                       
            _drawingType = dt;
            _icons = new List<IconSection>(numIcons);
            _textures = new List<TextureSection>(numTextures);           
            _position = new Vector2i(posx,posy);
            _status = WidgetStatus.Off;
            _bEnable = true;
            _bVisible = true;
            _key = -1;
            _fStatusFadeTime = 0;
            _fVisibleFadeTime = 0;
            _fStatusFadeFactor = 0;
            _fAlphaVisible = 1.0f;
            _fAlpha = 1.0f;
            // Both blend times are in milliseconds, since the transition steps add
            // ElapsedGameTime.TotalMilliseconds to the fade timers.
            _statusBlendTime = 150;
            _visibleBlendTime = 200;
            _bShutdownWhenFade = false;
            _vTextSize = Vector2i.Zero;
            _vScaleIcon = Vector2.One;
            _fScaleAnim = 1.0f;
            _fPressEffectGoto = 1;

        }

        internal void Clear()
        { 
        }

        /// <summary>
        /// When bFade is true and the widget is visible, only the flag is set and Visible is
        /// cleared, so UpdateVisibleTransition fades it out and removes the content at zero. A 200
        /// ms blend at 16 ms frames takes 13 Updates. Without a fade, or when the widget is already
        /// hidden and no fade would run, the content is dropped at once.
        /// </summary>
        public void Reset(bool bFade)
        {
            _bShutdownWhenFade = bFade;

            if(!bFade || !Visible)
            {
                RemoveResources();
            }

            Visible = false;
        }       

        /// <summary>
        /// Extra multiplier that Draw applies on top of both fades.
        /// </summary>
        public float Alpha
        {
            get { return _fAlpha; }
            set { _fAlpha = value; }
        }

        public WidgetStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public DrawingType Drawing
        {
            get { return _drawingType; }
            set { _drawingType = value; }
        }

        public bool Enable
        {
            get { return _bEnable; }
            set { _bEnable = value; }
        }

        public bool Visible
        {
            get { return _bVisible; }
            set { _bVisible = value; }
        }       

        public float StatusBlendTime
        {
            get { return _statusBlendTime; }
            set { 
                // Setting a blend time restarts the Off/On timer from zero, so a widget whose
                // status is On fades its On layer in again over the new time.
                _statusBlendTime = value; 
                _fStatusFadeTime=0; 
                _fStatusFadeFactor=0;
            }
        }

        public float VisibleBlendTime
        {
            get { return _visibleBlendTime; }
            set { 
                // Restarts the show fade from fully transparent, so a visible widget fades back in
                // over the new time.
                _visibleBlendTime = value;
                _fVisibleFadeTime=0;
                _fAlphaVisible=0;
            }
        }

        internal void SetKey(int key)
        {
            _key = key;
        }
       
        internal static void SetManager(WidgetManager mgr)
        {
            _manager = mgr;
        }

        public int Key
        {
            get{ return _key; }
        }

        /// <summary>
        /// Writes the same values into both the Off and On slots, so a two-state icon becomes
        /// single-state. idxIcon must be a valid index, because the List indexer throws otherwise.
        /// Rotation is given in degrees, and the size is fetched again from the manager for the new
        /// glyph.
        /// </summary>
        public bool ChangeIcon(int idxIcon,
                               int idTexture, string str, 
                               int offsetX, int offsetY,
                               Vector4 color, float rotation, float depth)
        {
            bool changed = false;
            IconSection icon = _icons[idxIcon];

            if (icon != null)
            {
                icon.IdTexture[0] = idTexture;
                icon.IdTexture[1] = idTexture;
                icon.Chrs[0] = str;
                icon.Chrs[1] = str;
                icon.Offsets[0] = new Vector2i(offsetX, offsetY);
                icon.Offsets[1] = new Vector2i(offsetX, offsetY);
                icon.Colors[0] = color;
                icon.Colors[1] = color;
                icon.Rotation[0] = MathHelper.ToRadians(rotation);
                icon.Rotation[1] = MathHelper.ToRadians(rotation);
                icon.Depth = depth;

                Vector2 size = _manager.GetIconSizeFloat(idTexture, str);
                icon.Size[0] = size;
                icon.Size[1] = size;
                changed = true;
            }

            return changed;
        }


        /// <summary>
        /// Creates an icon whose Off and On slots are identical, so status changes don't alter how
        /// it looks. Returns the glyph size from the manager, which DrawIcons halves to use as the
        /// rotation origin.
        /// </summary>
        public Vector2 AddIcon(int idTexture, string str, 
                        int offsetX, int offsetY, 
                        Vector4 color, float rotation, float depth)
        {            
            IconSection icon = new IconSection();
            icon.IdTexture[0] = idTexture;
            icon.IdTexture[1] = idTexture;
            icon.Chrs[0] = str;
            icon.Chrs[1] = str;
            icon.Offsets[0] = new Vector2i(offsetX, offsetY);
            icon.Offsets[1] = new Vector2i(offsetX, offsetY);
            icon.Colors[0] = color;
            icon.Colors[1] = color;
            icon.Rotation[0] = MathHelper.ToRadians(rotation);
            icon.Rotation[1] = MathHelper.ToRadians(rotation);
            icon.Depth = depth;

            Vector2 size = _manager.GetIconSizeFloat(idTexture, str);
            icon.Size[0] = size;
            icon.Size[1] = size;
           
            _icons.Add(icon);        
            return size;           
        }
        /// <summary>
        /// Unpacks the offset vectors and forwards to the integer overload.
        /// </summary>
        public void AddTwoStateIcon(int idTextureOff, string strOff, Vector2i offOffset,
                                    int idTextureOn, string strON, Vector2i onOffset,
                                    Vector4 colorOff, Vector4 colorOn,
                                    float offRotation, float onRotation, float depth)
        {
            AddTwoStateIcon(idTextureOff, strOff, offOffset.X, offOffset.Y,
                idTextureOn, strON, onOffset.X, onOffset.Y,
                colorOff, colorOn,
                offRotation, onRotation, depth);
        }

        /// <summary>
        /// Slot 0 holds the Off look and slot 1 the On look. Each slot's size is measured on its
        /// own, so each glyph rotates and scales about its own centre.
        /// </summary>
        public void AddTwoStateIcon(int idTextureOff, string strOff, int offOffsetX, int offOffsetY,
                                    int idTextureOn, string strON, int onOffsetX, int onOffsetY,
                                    Vector4 colorOff, Vector4 colorOn,
                                    float offRotation, float onRotation, float depth)
        {

            IconSection icon = new IconSection();
            icon.IdTexture[0] = idTextureOff;
            icon.IdTexture[1] = idTextureOn;
            icon.Chrs[0] = strOff;
            icon.Chrs[1] = strON;
            icon.Offsets[0] = new Vector2i(offOffsetX, offOffsetY);
            icon.Offsets[1] = new Vector2i(onOffsetX, onOffsetY);
            icon.Colors[0] = colorOff;
            icon.Colors[1] = colorOn;
            icon.Rotation[0] = MathHelper.ToRadians(offRotation);
            icon.Rotation[1] = MathHelper.ToRadians(onRotation);
            icon.Depth = depth;

            Vector2 size = _manager.GetIconSizeFloat(idTextureOff, strOff);
            icon.Size[0] = size;
            Vector2 sizeOn = _manager.GetIconSizeFloat(idTextureOn, strON);
            icon.Size[1] = sizeOn;
            _icons.Add(icon);
        }

        /// <summary>
        /// A null Source makes SpriteBatch draw the whole texture. Textures are drawn without
        /// rotation and take only ScaleIcon, not the press pulse.
        /// </summary>
        public void AddTexture(int idTexture,
                               int offsetX, int offsetY,
                               Vector4 color, float depth)
        {
            TextureSection texture = new TextureSection();
            texture.idTexture = idTexture;
            texture.Source = null;
            texture.Offset = new Vector2i(offsetX,offsetY);
            texture.Color = new Color(color);
            texture.Depth = depth;
            _textures.Add(texture);
        }

        public void AddTexture(int idTexture,
                               int offsetX, int offsetY,
                               Rectangle? source,
                               Vector4 color, float depth)
        {

            TextureSection texture = new TextureSection();
            texture.idTexture = idTexture;
            texture.Source = source;
            texture.Offset = new Vector2i(offsetX, offsetY);
            texture.Color = new Color(color);
            texture.Depth = depth;
            _textures.Add(texture);
        }

        public void SetTexture(int idx, int idTexture)
        {
            // An index at or past the end is ignored.
            if (idx < _textures.Count)
            {
                _textures[idx].idTexture = idTexture;
            }
        }

        public void RemoveTexture(int idTexture)
        {
            // Removes every entry with that texture id, not just the first.
            _textures.RemoveAll(t => t.idTexture == idTexture);
        }

        /// <summary>
        /// The loop does not stop at a match, so with duplicate ids the last matching section is
        /// returned; returns null when none match.
        /// </summary>
        public TextureSection GetTextureSection(int idTexture)
        {
            TextureSection ts = null;

            foreach (TextureSection t in _textures)
            {
                if (t.idTexture == idTexture)
                {
                    ts = t;
                }
            }

            return ts;
        }    

        /// <summary>
        /// One message per widget: a later call replaces the builder, font, colour, depth and
        /// offset. AddTextSize adds onto _vTextSize, which this method does not reset.
        /// </summary>
        public void AddText(int idFont, string message, int messageOffX,
                            int messageOffY, Vector4 color, float depth)
        { 
            _message = new StringBuilder(message);
            _idFont = idFont;
            _textColor = new Color(color);
            _messageDepth = depth;
            AddTextSize(message);
            _messageOffset = new Vector2i(messageOffX,messageOffY);
        }

        /// <summary>
        /// Does nothing until AddText has created the builder. The text is uppercased and written
        /// into the existing builder, so a StringBuilder obtained from Text sees the new content.
        /// The size is measured again from zero.
        /// </summary>
        public void ChangeText(string message)
        {          
            if(_message != null)
            {
                _message.Remove(0, _message.Length);
                string msg = message.ToUpper();
                _vTextSize = Vector2i.Zero;
                AddTextSize(msg);
                _message.Append(msg);
            }
        }

        /// <summary>
        /// Keeps the caller's builder rather than a copy, so later edits to it show up when drawn,
        /// but its size is measured only here.
        /// </summary>
        public void ChangeText(StringBuilder message)
        {
            _message = message;
            _vTextSize = Vector2i.Zero;
            AddTextSize(_message);
        }

        public void ChangeColor(Vector4 color)
        {
            // Each component from 0 to 1 is scaled to a byte and truncated; for example 0.5 gives
            // 127.
            _textColor.R = (byte)(color.X * 255.0f);
            _textColor.G = (byte)(color.Y * 255.0f);
            _textColor.B = (byte)(color.Z * 255.0f);
            _textColor.A = (byte)(color.W * 255.0f);
        }

        public StringBuilder Text
        {
            get { return _message; }
        }

        public Vector2 ScaleIcon
        {
            get { return _vScaleIcon; }
            set { _vScaleIcon = value;  }
        }

        /// <summary>
        /// UpdateScaleAnim shrinks the icons toward this target, then sets the target back to 1 so
        /// they grow again.
        /// </summary>
        public void StartPressEffect()
        {
            _fPressEffectGoto = 0.75f;
        }

        public void GetTextSize(out Vector2 v)
        {
            v = new Vector2(_vTextSize.X, _vTextSize.Y);            
        }

        public Vector2i TextOffset
        {
            get { return _messageOffset; }
            set { _messageOffset = value;  }
        }      

        /// <summary>
        /// x and y are percentages of ViewSize, truncated to whole pixels; for example x = 50 with
        /// a ViewSize width of 1280 gives 640.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            Vector2 pos = new Vector2(x, y);
            pos *= 0.01f;
            pos *= ViewSize;
            _position.X = (int)pos.X;
            _position.Y = (int)pos.Y;
        }

        public void SetIconLocalRotation(float degrees)
        {
            foreach (IconSection ics in _icons)
            {
                ics.Rotation[0] = MathHelper.ToRadians(degrees);
                ics.Rotation[1] = MathHelper.ToRadians(degrees);
            }
        }

        /// <summary>
        /// Takes pixel coordinates directly, with no ViewSize scaling.
        /// </summary>
        public void SetScreenPosition(int x, int y)
        {
            _position.X = x;
            _position.Y = y;
        }

        internal void Update(GameTime time)
        {
            // After RemoveResources has nulled the lists, this check stops all animation for the
            // widget.
            if(_icons != null && _textures != null)
            {
                UpdateScaleAnim(time);
                UpdateStatusTransition(time);
                UpdateVisibleTransition(time);
            }                       
        }
       
        /// <summary>
        /// The scale moves 0.01 per elapsed millisecond. With 16 ms frames after StartPressEffect,
        /// 1 falls to 0.84 and then to 0.68. Since 0.68 is at or below 0.75, the target returns to
        /// 1 and the clamp lifts the scale to 0.75. It then rises to 0.91 and to 1.07, which is
        /// clamped to 1, where scale and target match and movement stops.
        /// </summary>
        private void UpdateScaleAnim(GameTime time)
        {
            if (_fPressEffectGoto != _fScaleAnim)
            {
                if (_fPressEffectGoto < _fScaleAnim)
                {
                    _fScaleAnim -= (float)(time.ElapsedGameTime.TotalMilliseconds) * 0.01f;
                    if (_fScaleAnim <= _fPressEffectGoto)
                    {
                        _fPressEffectGoto = 1.0f;
                    }
                }
                else
                {
                    _fScaleAnim += (float)(time.ElapsedGameTime.TotalMilliseconds) * 0.01f;
                }
            }

            // Keeps the scale between the press low point and 1, so a large frame time cannot
            // overshoot.
            _fScaleAnim = MathHelper.Clamp(_fScaleAnim, 0.75f, 1);
        }
       
        /// <summary>
        /// Showing counts the timer up and hiding counts it down, and the alpha is the timer over
        /// the blend time: with a 200 ms blend and 50 ms elapsed from zero it becomes 0.25. The
        /// clamp keeps the alpha in 0..1 however long a frame is.
        /// </summary>
        private void UpdateVisibleTransition(GameTime time)
        {
            if (Visible)
            {
                if (_fVisibleFadeTime < _visibleBlendTime)
                {
                    _fVisibleFadeTime += (float)(time.ElapsedGameTime.TotalMilliseconds);
                }
            }
            else
            {
                if (_fVisibleFadeTime > 0)
                {
                    _fVisibleFadeTime -= (float)(time.ElapsedGameTime.TotalMilliseconds);
                }
            }

            _fVisibleFadeTime = MathHelper.Clamp(_fVisibleFadeTime,0, _visibleBlendTime);
            _fAlphaVisible = _fVisibleFadeTime / _visibleBlendTime;

            // This is where the removal deferred by Reset(true) happens, once the widget is fully
            // faded out.
            if(_bShutdownWhenFade && _fAlphaVisible <= 0.0f)
            {
                RemoveResources();
            }
        }

        /// <summary>
        /// Uses the same timer scheme as the visible fade, but it is driven by Status and produces
        /// the Off/On cross-fade factor instead of an alpha.
        /// </summary>
        private void UpdateStatusTransition(GameTime time)
        {
            if (_status == WidgetStatus.On)
            {
                if (_fStatusFadeTime < _statusBlendTime)
                {
                    _fStatusFadeTime += (float)(time.ElapsedGameTime.TotalMilliseconds);
                }
            }
            else
            {
                if (_fStatusFadeTime > 0)
                {
                    _fStatusFadeTime -= (float)(time.ElapsedGameTime.TotalMilliseconds);
                }
            }

            _fStatusFadeTime = MathHelper.Clamp(_fStatusFadeTime, 0, _statusBlendTime);
            _fStatusFadeFactor = _fStatusFadeTime / _statusBlendTime;
        }
     
        internal void Draw(SpriteBatch spb)
        {
            // Nothing is drawn once the show fade is fully out.
            if (_fAlphaVisible > 0)
            {           
                Vector2 posBase = new Vector2(_position.X, _position.Y);
                Color color;
                Vector2 pos = Vector2.Zero;
                // While the status timer is strictly between 0 and its blend time, both icon
                // layers are drawn and cross-fade: with a factor of 0.4 and both alphas at 1, Off
                // draws at 0.6 and On at 0.4. Otherwise only the layer matching Status is drawn.
                bool transit = (_fStatusFadeTime > 0) && (_fStatusFadeTime < _statusBlendTime);
                
                if (_status == WidgetStatus.Off || transit)
                {
                    DrawIcons(0, ref posBase, _fAlpha * (1.0f - _fStatusFadeFactor) * _fAlphaVisible, spb);
                }

                if (_status == WidgetStatus.On || transit)
                {
                    DrawIcons(1, ref posBase, _fAlpha * _fStatusFadeFactor * _fAlphaVisible, spb);
                }

                //Texturas.
                Texture2D resource;
                // Textures are drawn after the icons, at the widget position plus their own
                // offset, and a disabled widget tints them gray.
                foreach(TextureSection tex in _textures)
                {
                    resource = _manager.GetTexture(tex.idTexture);
                    pos.X = posBase.X + tex.Offset.X;
                    pos.Y = posBase.Y + tex.Offset.Y;

                    if (_bEnable)
                    {
                        color = tex.Color;
                    }
                    else
                    {
                        color = Color.Gray;
                    }

                    // The tint is premultiplied by the alpha, as BlendState.AlphaBlend expects.
                    color = Color.FromNonPremultiplied(color.R, color.G, color.B, (int)(_fAlpha * 255 * _fAlphaVisible));
                    spb.Draw(resource, pos, tex.Source, color, 0, Vector2.Zero, _vScaleIcon, SpriteEffects.None, tex.Depth);
                }

                {
                    Vector2 textPosition = Vector2.Zero;

                    if (_message != null)
                    {
                        textPosition.X = posBase.X + _messageOffset.X;
                        textPosition.Y = posBase.Y + _messageOffset.Y;
                        // The font is looked up from the manager by _idFont on every draw.
                        Build.Assets.Grx.CustomFontTexture font = _manager.GetTextureFont(_idFont);

                        if (_bEnable)
                        {
                            color = _textColor;
                        }
                        else
                        {
                            color = Color.Gray;
                        }

                        // As with textures, the text colour's own alpha is replaced by _fAlpha
                        // times the show alpha.
                        color = Color.FromNonPremultiplied(color.R, color.G, color.B, (int)(_fAlpha * 255 * _fAlphaVisible));
                        spb.DrawString(font.SpriteFont, _message, textPosition, color, 0.0f, Vector2.Zero, 1f, SpriteEffects.None, _messageDepth);                       
                    }
                } 
            }         
        }

        /// <summary>
        /// status picks slot 0 or 1 of each icon's arrays. The origin is half the glyph size, so
        /// the offset places the glyph centre and rotation and scaling pivot there. The scale is
        /// the press pulse times ScaleIcon.
        /// </summary>
        internal void DrawIcons(int status, ref Vector2 posBase, float fAlpha, SpriteBatch spb)
        {
            Color c;
            Vector2 pos = Vector2.Zero;

            foreach (IconSection icon in _icons)
            {               
                Build.Assets.Grx.CustomFontTexture iconFont = _manager.GetIconResource(icon.IdTexture[status]);
                pos.X = posBase.X + icon.Offsets[status].X;
                pos.Y = posBase.Y + icon.Offsets[status].Y;

                if (_bEnable)
                {
                    c = new Color(icon.Colors[status]);
                    c = Color.FromNonPremultiplied(c.R, c.G, c.B, (int)(255 * fAlpha));
                }
                else
                {
                    c = Color.Gray;
                }

                spb.DrawString(iconFont.SpriteFont, icon.Chrs[status], pos, c, icon.Rotation[status], icon.Size[status]*0.5f,
                               _fScaleAnim * _vScaleIcon, SpriteEffects.None, icon.Depth);
            }
        }

        /// <summary>
        /// The lists are cleared and then nulled, and Update's null check then stops the widget. If
        /// a manager is set, it is passed this widget through RemoveWidget.
        /// </summary>
        private void RemoveResources()
        {
            _icons.Clear();
            _textures.Clear();
            _icons = null;
            _textures = null;
            _message = null;
            _vTextSize = Vector2i.Zero;

            if(_manager != null)
            {
                _manager.RemoveWidget(this);
            }
        }

        /// <summary>
        /// Adds each character's size from the manager onto _vTextSize component by component, so
        /// two characters of size (10, 12) add (20, 24). Callers reset _vTextSize first when they
        /// need a fresh measurement.
        /// </summary>
        private void AddTextSize(string msg)
        {
            Vector2i size;

            foreach (char c in msg)
            {
                size = _manager.GetFontSize(_idFont, c);
                _vTextSize.X += size.X;
                _vTextSize.Y += size.Y;
            }
        }

        /// <summary>
        /// Same measurement for a StringBuilder, read one character at a time by index.
        /// </summary>
        private void AddTextSize(StringBuilder msg)
        {
            Vector2i size;
            for (int i = 0; i < msg.Length; i++)
            {
                size = _manager.GetFontSize(_idFont, msg[i]);
                _vTextSize.X += size.X;
                _vTextSize.Y += size.Y;
            }
        }        
    }
}
