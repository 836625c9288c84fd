/*
 * A label control that owns one widget registered with Widgets2D and forwards text and colour
 * changes to it. Build creates the widget, so after the parameterless constructor Build must be
 * called before SetText or ChangeColor.
 */
using static Core.SceneGraph.Grx.Engine;
using Core.SceneGraph.Grx.Widgets;
using System.Text;


using Microsoft.Xna.Framework;

namespace Core.UI.Controls
{
    /// <summary>
    /// Summary description for Label.
    /// </summary>
    public class Label : Control
    {
        private LabelType   _LabelType;

        public Label()
            : base( ControlType.Label)
        {
        }

        public Label(LabelType type, float depth, bool bOpaque )
            : base(ControlType.Label)
		{
            _LabelType = type;
            Build(depth, bOpaque);
        }

        public override void Update()
        {
        }

        public void Build(float depth, bool bOpaque)
        {
            // Rebuilding first removes and drops the previous widget, so a label keeps at most one
            // registered widget.
            if (_widget != null)
            {
                Widgets2D.RemoveWidget(_widget);
                _widget = null;
            }
            _depth = depth;
            _widget =  new Widget(0, 0, 0, 0, bOpaque ? Widget.DrawingType.Opaque : Widget.DrawingType.Traslucent);
            Widgets2D.AddWidget(_widget);

        }

        /// <summary>
        /// This overload adds text with a font, a colour and the depth stored by Build; the other
        /// two overloads only change the text.
        /// </summary>
        public void SetText(string text, int font, Vector4 color)
        {
            _widget.AddText(font, text, 0, 0, color, _depth);

        }

        public void SetText(string text)
        {
            _widget.ChangeText(text);
        }

        public void SetText(StringBuilder text)
        {
            _widget.ChangeText(text);
        }

        public void ChangeColor(Vector4 color)
        {
            _widget.ChangeColor(color);
        }

        public LabelType LabelType
        {
            get
            {
                return _LabelType;
            }
            set
            {
                _LabelType = value;
            }
        }
    }
}
