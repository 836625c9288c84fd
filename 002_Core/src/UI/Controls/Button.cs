/*
 * Button control that owns one 2D widget registered with the engine's Widgets2D list.
 * BuildSingleButton and BuildStateButton first remove any earlier widget from that list. They then
 * create a widget with one plain icon or one two-state icon, register it, and record the depth and
 * ID code. SetStatus, SetText and ChangeText act on that widget, so they belong after a build
 * call. The behaviour list holds id and key pairs for callers and is emptied by Reset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Core.UI.Controls
{
    public class Button : Control
    {
        public enum ButtonType
        {
            SingleButton,
            StateButton,
        }

        public enum ButtonStatus
        {
            OnStatus = 0,
            OffStatus = 1,
        }

        /// <summary>
        /// Behaviours are kept in the order AddBehaviour received them; GetBehaviour indexes that
        /// order and throws ArgumentOutOfRangeException for an index outside it.
        /// </summary>
        public struct ButtonBehaviour
        {
            public int _id;
            public int _key;
        }

        private int                                 _WidgetID;
        private List<ButtonBehaviour>               _Behaviours;

        public Button() : base( ControlType.Button )
        {
            // -1 marks a button not yet built; a build call replaces it with nCode.
            _WidgetID = -1;
            _Behaviours = new List<ButtonBehaviour>();
        }

        public override void Reset( bool bFade )
        {
            _Behaviours.Clear();
            base.Reset( bFade );
        }

		// Called to update button status, called per frame
		public override void Update()
		{
		}

        // Status of the button 
        public void SetStatus( ButtonStatus buttonStatus )
        {
            // Values other than the two members fall through and leave the widget status
            // unchanged.
            switch ( buttonStatus )
            {
                case ButtonStatus.OnStatus:
                    _widget.Status = Core.SceneGraph.Grx.Widgets.Widget.WidgetStatus.On;
                    break;
                case ButtonStatus.OffStatus:
                    _widget.Status = Core.SceneGraph.Grx.Widgets.Widget.WidgetStatus.Off;
                    break;
            }
        }

        public void SetText(string text, int font, Vector4 color, int offx, int offy )
        {
            // Text is drawn at the depth stored by the last build call.
            _widget.AddText( font, text, offx, offy, color, _depth );
        }

        public void ChangeText(string text)
        {
            _widget.ChangeText( text );
        }

        public ButtonBehaviour GetBehaviour( int index )
        {
            return _Behaviours[ index ];
        }

        public void AddBehaviour( ButtonBehaviour behaviour )
        {
            _Behaviours.Add( behaviour );
        }

        /// <summary>
        /// Returns the live list, so changes made through it affect the button directly.
        /// </summary>
        public List<ButtonBehaviour> BehaviourList
        {
            get { return _Behaviours; }
        }

        public void BuildSingleButton( int nTexture, 
		                               string code, 
		                               float depth, 
		                               int nCode, 
		                               bool bOpaque )
        {
            // Without this removal a rebuild would leave the old widget registered with Widgets2D
            // next to the new one; BuildStateButton does the same.
            if (_widget != null)
            {
                Core.SceneGraph.Grx.Engine.Widgets2D.RemoveWidget( _widget );
                _widget = null;
            }
            _depth = depth;
            _WidgetID = nCode;
            _widget = new Core.SceneGraph.Grx.Widgets.Widget( 0, 
				0, 
				1, // Single Icon but two Text
                0,
                bOpaque?Core.SceneGraph.Grx.Widgets.Widget.DrawingType.Opaque:
				   Core.SceneGraph.Grx.Widgets.Widget.DrawingType.Traslucent );
            Core.SceneGraph.Grx.Engine.Widgets2D.AddWidget( _widget );
			_widget.AddIcon( nTexture,
					   code,
					   0, // offx
					   0, // offy
					   Color.White.ToVector4(),
					   0,
					   depth );
        }

        public void BuildStateButton( int nTextureOn, 
			string codeOn,
			int nTextureOff,
			string codeOff,
			float depth,
			int nCode,
			bool bOpaque )
        {
            if (_widget != null)
            {
                Core.SceneGraph.Grx.Engine.Widgets2D.RemoveWidget( _widget );
                _widget = null;
            }
            _depth = depth;
            _WidgetID = nCode;
            _widget = new Core.SceneGraph.Grx.Widgets.Widget( 0, 
				0, 
				2, // Two Icon but Two Text
                0,
                bOpaque?Core.SceneGraph.Grx.Widgets.Widget.DrawingType.Opaque:
				   Core.SceneGraph.Grx.Widgets.Widget.DrawingType.Traslucent );
            Core.SceneGraph.Grx.Engine.Widgets2D.AddWidget( _widget );
			// The off texture and code are passed first, then the on pair, both with zero offsets
			// and a white tint.
			_widget.AddTwoStateIcon( nTextureOff,
					   codeOff,
					   MathEx.Vector2i.Zero, // offset
					   nTextureOn,
					   codeOn,
					   MathEx.Vector2i.Zero, // offset
					   Color.White.ToVector4(),
					   Color.White.ToVector4(),
					   0,
					   0,
					   depth );
        }
        
        public int WidgetID
        {
            get { return _WidgetID; }
            set { _WidgetID = value; }
        }
    }
}
