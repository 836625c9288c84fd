using Core.SceneGraph.Grx.Widgets;

namespace Core.UI.Controls
{
    /// <summary>
    /// Base of the controls that ControlMgr pools by type; each control shows one widget of
    /// Widgets2D, built by the control's own Build methods.
    /// </summary>
    public abstract class Control
    {
        public enum ControlType
        {
            Button,
            Label,
            Canvas,
            Picture
        }

        private ControlType _type;
        protected Widget _widget;
        protected float _depth;

        protected Control(ControlType type)
        {
            _type = type;
        }

        public ControlType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Hides the widget, with a fade when asked; the widget leaves Widgets2D once hidden.
        /// </summary>
        public virtual void Reset(bool bFade)
        {
            if (_widget != null)
                _widget.Reset(bFade);
        }

        public abstract void Update();

        /// <summary>
        /// x and y are percentages of the view size, as Widget.SetPosition takes them.
        /// </summary>
        public virtual void SetPosition(int x, int y)
        {
            _widget.SetPosition(x, y);
        }
    }
}
