using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Core.States
{
    /// <summary>
    /// Define the delegate for the method used from the Fader machine
    /// </summary>
    public delegate void BeginDelegate();
    /// <summary>
    /// These delegates take no parameters and return nothing, and they are used as the begin, end
    /// and run steps of the fader.
    /// </summary>
    public delegate void EndDelegate();
    public delegate void RunDelegate();
    
}
