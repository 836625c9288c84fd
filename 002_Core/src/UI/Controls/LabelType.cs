using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Core.States;

namespace Core.UI.Controls
{
    /// <summary>
    /// Define las distintas tipologias de labels
    /// </summary>
    public enum LabelType : int
    {
        /// <summary>
        /// Transparent is 0, so it is the default value of a LabelType.
        /// </summary>
        Transparent = 0,
        Large,
        Medium,
        Short
    }
}
