/*
 * Picture control that shows one icon through a 2D widget: Build replaces any existing widget with
 * a new opaque or translucent one registered in Widgets2D and puts the icon in slot 0 at the given
 * depth, and SetPicture later swaps that icon in place.
 */
using System.Linq;
using static Core.SceneGraph.Grx.Engine;
using Core.SceneGraph.Grx.Widgets;
using Microsoft.Xna.Framework;

namespace Core.UI.Controls
{
    public class Picture : Control
    {
        private int _WidgetID;

        public Picture() : base( ControlType.Picture )
        {
            // -1 until Build or SetPicture records a code.
            _WidgetID = -1;
        }
        public override void Update()
        {
            
        }
        public void Build(int nTexture, string code, float depth, int nCode, bool bOpaque)
        {
            //remove widget from scene
            if( _widget != null )
            {
                Widgets2D.RemoveWidget(_widget);
                _widget = null;
            }
            _depth = depth;
            _WidgetID = nCode;
            //create widget
            _widget = new Widget(0, 0, 1, 0, bOpaque ? Widget.DrawingType.Opaque : Widget.DrawingType.Traslucent );
            Widgets2D.AddWidget(_widget);
            //add picture to widget
            _widget.AddIcon(nTexture, code, 0, 0, Color.White.ToVector4(), 0, depth);
        }
        public bool SetPicture(int nTexture, string code, int nCode )
        {
            bool bChange = false;
            // Requires Build to have run first, as _widget is only assigned there in this class;
            // WidgetID changes only when ChangeIcon reports true.
            if (_widget.ChangeIcon(0, nTexture, code, 0, 0, Color.White.ToVector4(), 0, _depth) == true)
            {
                _WidgetID = nCode;
                bChange = true;
            }
            return bChange;
        }
        public float Alpha
        {
            get { return _widget.Alpha; }
            set { _widget.Alpha = value; }
        }

        public int WidgetID
        {
            get { return _WidgetID; }
            set { _WidgetID = value; }
        }
    }
}
