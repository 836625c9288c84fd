/*
 * Checks InputState's key and multi-key edges over three updates by putting Keys.M straight into
 * MonoGame's held-key list, which Keyboard.GetState reads, so no window is needed. The whole test
 * runs through the fixture's Run, on the thread that created the Game.
 */
using System.Collections.Generic;
using System.Reflection;
using Core.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Core.Tests
{
    [Collection("Graphics")]
    public class InputTests
    {
        readonly GraphicsFixture _gfx;

        public InputTests(GraphicsFixture gfx)
        {
            _gfx = gfx;
        }

        /// <summary>The list of held keys that MonoGame's window fills and Keyboard.GetState reads.</summary>
        public static List<Keys> HeldKeys
        {
            // Reflection on the non-public static _keys field; the list is shared by the whole
            // process, so a key added here stays held until it is removed.
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        [Fact]
        public void KeyboardAndMultiKeyEdgesAcrossUpdates()
        {
            _gfx.Run(() =>
            {
                InputState.Initialize(_gfx.Game, 0);
                InputState input = InputState.Instance;
                HeldKeys.Add(Keys.M);
                input.Update(new GameTime());
                Assert.True(input.KeyIsDown(Keys.M));
                Assert.True(input.KeyWasPressed(Keys.M));
                Assert.True(input.MultiKeyWasPressed(PlayerIndex.One, MultiKey.ButtonA));
                Assert.False(input.MultiKeyIsDown(PlayerIndex.One, MultiKey.ButtonB));

                input.Update(new GameTime());
                Assert.False(input.KeyWasPressed(Keys.M));
                Assert.True(input.MultiKeyIsDown(PlayerIndex.Two, MultiKey.ButtonA));

                // Taking M out again makes the third update see a release, and leaves the shared
                // list as it was for later tests.
                HeldKeys.Remove(Keys.M);
                input.Update(new GameTime());
                Assert.True(input.KeyWasReleased(Keys.M));
                Assert.True(input.MultiKeyWasReleased(PlayerIndex.One, MultiKey.ButtonA));
                Assert.False(input.MultiKeyIsDown(PlayerIndex.One, MultiKey.ButtonA));
            });
        }
    }
}
