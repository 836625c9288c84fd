/*
 * A UI control that shows textures through one Widget registered with Engine.Widgets2D. Build must
 * run first, because AddTexture, ReplaceTexture and Alpha all use the widget it creates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Core.MathEx;
using Core.SceneGraph.Grx;
using Core.SceneGraph.Grx.Widgets;

namespace Core.UI.Controls
{
    public class Canvas : Control
    {
        private int    _idTexture;

        public Canvas()  : base( Control.ControlType.Canvas )
        {
            _idTexture  = 0;
        }

        /// <summary>
        /// Mise à jour du controle
        /// </summary>
        public override void Update()
        {
          
        }

        public int IdTexture
        {
            get { return _idTexture; }
        }

        public override void SetPosition(int x, int y)
        {
            base.SetPosition(x, y);
        }

        public void Build(int idTexture, int nOffsetX, int nOffsetY, int nSizeX, int nSizeY, float fDepth, bool bOpaque)
        {
            // Build passes any previous widget to RemoveWidget before creating the new one, so
            // calling Build again replaces the widget instead of adding a second.
            if (_widget != null)
            {
                Engine.Widgets2D.RemoveWidget(_widget);
                _widget = null;
            }

            _idTexture = idTexture;
            // bOpaque picks the widget's drawing type. The first texture gets a view rectangle at
            // 0,0 with the given size and a white tint.
            _widget = new Widget(0, 0, 0, 1, bOpaque == true ? Widget.DrawingType.Opaque : Widget.DrawingType.Traslucent);
            Engine.Widgets2D.AddWidget(_widget);
            Rectangle rViewSize = new Rectangle(0, 0, nSizeX, nSizeY);
            _widget.AddTexture(idTexture, nOffsetX, nOffsetY, rViewSize, Color.White.ToVector4(), fDepth);
        }

        public void AddTexture(int idTexture, int nOffsetX, int nOffsetY, int nSizeX, int nSizeY, float fDepth)
        {
            TextureSection section = _widget.GetTextureSection(idTexture);
            // A texture is added only when GetTextureSection returns a section for this id;
            // otherwise the call does nothing.
            if (section != null)
            {
                Rectangle rViewSize = new Rectangle(0, 0, nSizeX, nSizeY);
                    _widget.AddTexture(idTexture, nOffsetX, nOffsetY, rViewSize, Color.White.ToVector4(), fDepth);
            }
        }

        public void ReplaceTexture(int idTexture)
        {
            _idTexture = idTexture;
            // IdTexture reports the id last given to Build or ReplaceTexture, never ids added
            // through AddTexture.
            _widget.SetTexture(0, idTexture);
        }

        public float Alpha
        {
            set { _widget.Alpha = value; }
        }
    }
}
