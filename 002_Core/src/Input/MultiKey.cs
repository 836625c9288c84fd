using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Core.States;

namespace Core.Input
{
    /// <summary>
    /// Codigos MultiKey para cada botón
    /// http://xboxforums.create.msdn.com/forums/p/31556/357209.aspx#357209
    /// 
    /// El mando MultiKe ofrece los siguientes valores para cada boton
    //      buttonB = 0
    //      buttonA = 1
    //      buttonX = 2
    //      buttonY = 3
    //      buttonStart = 4
    //      buttonBack = 5
    //      dpadRight = 6
    //      dpadLeft = 7
    //      dpadUp = 8
    //      dpadDown = 9
    //      dpadUpRight = 10
    //      dpadDownRight = 11
    //      dpadUpLeft = 12
    //      dpadDownLeft = 13
    /// </summary>
    public enum MultiKey : int
    {
        ButtonB = 0,
        ButtonA = 1,
        ButtonX = 2,
        ButtonY = 3,
        ButtonStart = 4,
        ButtonBack = 5,
        DPAD_Right = 6,
        DPAD_Left = 7,
        DPAD_Up = 8,
        DPAD_Down = 9

    }
}
