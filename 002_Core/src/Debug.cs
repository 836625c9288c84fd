using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace Core
{
    public class Debug
    {
        [Conditional("DEBUG")]
        public static void Assert(bool condition)
        {
        }
        [Conditional("DEBUG")]
        public static void Exception(string msg, params object[] p)
        {
            // Formats msg with p through string.Format and throws, so in DEBUG builds any call
            // stops the caller with that message.
            throw (new System.Exception(string.Format(msg, p)));
        }
        [Conditional("DEBUG")]
        public static void ODS(string msg, params object[] p)
        {
        }

        #region TODO
        public static void TODO(string whats)
        {
        }
        #endregion

        /// <summary>
        /// For debug purposes, walks through all the constructed game components.
        /// </summary>
        public static void ShowComponentsInfo(Game game)
        {
            foreach (var c in game.Components)
            {
                GameComponent gmcomp = (GameComponent)c;
            }
        }
    }
}
