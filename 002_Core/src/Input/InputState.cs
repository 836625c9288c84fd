/*
 * A game component that snapshots the keyboard and all four gamepads once per Update. It keeps the
 * previous snapshot so callers can tell "is down" from "was just pressed" or "just released".
 * Initialize creates the single instance and registers it with the game's components at the given
 * update order. Instance returns it and is null before Initialize. MultiKey queries map an
 * abstract button to one key and one pad button and test both. It also keeps a decaying rumble
 * level per player, sent to connected pads while vibration is enabled. Mouse queries return fixed
 * values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Core.Input
{
    public class InputState : GameComponent
    {
        /// <summary>
        /// Set by Initialize. A second call replaces it, but the earlier instance stays in the
        /// game's component list.
        /// </summary>
        private static InputState _instance = null;
        private bool _bEnableVibration = false;

        //KEyboard && PAD STATES
        private PlayerIndex _masterPlayer;
        /// <summary>
        /// When false, GetMasterPlayer still hands back the last index but returns false.
        /// </summary>
        private bool _bHaveMasterPlayer;

        /// <summary>
        /// Both start as default states with no keys down, and the keyboard is first read in
        /// Update. A key already held at start therefore counts as just pressed on the first frame.
        /// </summary>
        private KeyboardState m_keyCurrentState;
        private KeyboardState m_keyPrevState;

        /// <summary>
        /// Indexed by (int)PlayerIndex. Both are seeded with the same live state so no pad press or
        /// release is reported before the first Update.
        /// </summary>
        private GamePadState[] m_padCurrentState;
        private GamePadState[] m_padPrevState;

        //VIBRATION
        private Vector4 _rumblerPlayers = Vector4.Zero;

        private InputState(Game game, int order):
            base(game)
        {
            _masterPlayer = PlayerIndex.One;
            _bHaveMasterPlayer = false;

            m_padCurrentState = new GamePadState[4];
            m_padPrevState = new GamePadState[4];
            for (int i = 0; i < 4; i++)
            {
                m_padCurrentState[i] = GamePad.GetState((PlayerIndex)i);
                m_padPrevState[i] = m_padCurrentState[i];
            }

            _rumblerPlayers = Vector4.Zero;   

            _bEnableVibration = false;

            // Components with a lower UpdateOrder run first, so code reading input in the same
            // frame should use a higher order.
            base.UpdateOrder = order;
            game.Components.Add(this);
        }

        public static void Initialize(Game game, int order)
        {
            _instance = new InputState(game, order);
        }

        public static InputState Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Returns whether a master player is set; mp is filled in either way.
        /// </summary>
        public bool GetMasterPlayer(out PlayerIndex mp) 
        {
            mp = _masterPlayer;
            return _bHaveMasterPlayer;
        }
        public void DisableMasterPlayer()
        {
            _bHaveMasterPlayer = false;
        }
        public void SetMasterPlayer(PlayerIndex index)
        {
            _bHaveMasterPlayer = true;
            _masterPlayer = index;
        }

        public bool MultiKeyIsDown(PlayerIndex idxPlayer, MultiKey keys)
        {
            Keys k;
            Buttons b;
            // A pad is checked only for idxPlayer, but the keyboard counts for any player.
            GetMapKey(keys, out k, out b);
            return KeyIsDown(k) || IsPadButtonDown(idxPlayer, b);
        }

        private static void GetMapKey(MultiKey keys, out Keys k, out Buttons b)
        {
            k = Keys.None;
            b = Buttons.Start;
            // Face buttons map to M, K, H and U, Back to Backspace, Start to Enter, and the D-pad
            // to the arrow keys. Any value not listed leaves Keys.None with Buttons.Start, so only
            // the pad's Start button answers.
            switch (keys)
            {
                case MultiKey.ButtonA:
                    k = Keys.M;
                    b = Buttons.A;
                    break;
                case MultiKey.ButtonB:
                    k = Keys.K;
                    b = Buttons.B;
                    break;
                case MultiKey.ButtonX:
                    k = Keys.H;
                    b = Buttons.X;
                    break;
                case MultiKey.ButtonY:
                    k = Keys.U;
                    b = Buttons.Y;
                    break;
                case MultiKey.ButtonBack:
                    k = Keys.Back;
                    b = Buttons.Back;
                    break;

                case MultiKey.ButtonStart:
                    k = Keys.Enter;
                    b = Buttons.Start;
                    break;

                case MultiKey.DPAD_Down:
                    k = Keys.Down;
                    b = Buttons.DPadDown;
                    break;
                case MultiKey.DPAD_Up:
                    k = Keys.Up;
                    b = Buttons.DPadUp;
                    break;
                case MultiKey.DPAD_Right:
                    k = Keys.Right;
                    b = Buttons.DPadRight;
                    break;
                case MultiKey.DPAD_Left:
                    k = Keys.Left;
                    b = Buttons.DPadLeft;
                    break;

            }
        }

        public bool MultiKeyWasPressed(PlayerIndex idxPlayer, MultiKey keys)
        {
            Keys k;
            Buttons b;
            GetMapKey(keys, out k, out b);

            // Keyboard and pad edges are tested separately, so either one counts. && binds tighter
            // than ||, so the pad half needs no brackets.
            return (m_keyCurrentState.IsKeyDown(k) && m_keyPrevState.IsKeyUp(k)) ||
                    m_padCurrentState[(int)idxPlayer].IsButtonDown(b) && m_padPrevState[(int)idxPlayer].IsButtonUp(b);
        }

        public bool MultiKeyWasReleased(PlayerIndex idxPlayer, MultiKey keys)
        {
            Keys k;
            Buttons b;
            GetMapKey(keys, out k, out b);

            return (m_keyCurrentState.IsKeyUp(k) && m_keyPrevState.IsKeyDown(k)) ||
                   m_padCurrentState[(int)idxPlayer].IsButtonUp(b) && m_padPrevState[(int)idxPlayer].IsButtonDown(b);
        }

        /// <summary>
        /// Reads the snapshot from the last Update rather than the live keyboard, so every caller
        /// in one frame sees the same state.
        /// </summary>
        public bool KeyIsDown(Keys keys)
        {
            return m_keyCurrentState.IsKeyDown(keys);
        }

        public bool KeyWasPressed(Keys keys)
        {
            return m_keyCurrentState.IsKeyDown(keys) && m_keyPrevState.IsKeyUp(keys);
        }

        public bool KeyWasReleased(Keys keys)
        {
            return m_keyCurrentState.IsKeyUp(keys) &&
                   m_keyPrevState.IsKeyDown(keys);
        }

        public bool IsPadButtonDown(PlayerIndex idxPlayer, Buttons button)
        {
            return m_padCurrentState[(int)idxPlayer].IsButtonDown(button);
        }

        public bool PadButtonWasPressed(PlayerIndex idxPlayer, Buttons button)
        {
            return m_padCurrentState[(int)idxPlayer].IsButtonDown(button) &&
                   m_padPrevState[(int)idxPlayer].IsButtonUp(button);
        }

        public bool PadButtonWasReleased(PlayerIndex idxPlayer, Buttons button)
        {
            return m_padCurrentState[(int)idxPlayer].IsButtonUp(button) &&
                   m_padPrevState[(int)idxPlayer].IsButtonDown(button);
        }

        public Vector2 PadThumbStickLeft(PlayerIndex index)
        {
            return m_padCurrentState[(int)index].ThumbSticks.Left;
        }

        public Vector2 PadThumbStickRight(PlayerIndex index)
        {
            return m_padCurrentState[(int)index].ThumbSticks.Right;
        }

        public float RightTrigger(PlayerIndex index)
        {
            return m_padCurrentState[(int)index].Triggers.Right;
        }

        public float LeftTrigger(PlayerIndex index)
        {
            return m_padCurrentState[(int)index].Triggers.Left;
        }

        //----- MOUSE -------------
        public Vector2 MousePosition
        {
            get { return Vector2.Zero; }
        }
        public bool MouseRightButtonIsDown()
        {
            return false;
        }
        public bool MouseRightButtonWasPressed()
        {
            return false;
        }
        public bool MouseRightButtonWasReleased()
        {
            return false;
        }
        public bool MouseLeftButtonIsDown()
        {
            return false;
        }
        public bool MouseLeftButtonWasPressed()
        {
            return false;
        }
        public bool MouseLeftButtonWasReleased()
        {
            return false;
        }
        public bool MouseMiddleButtonIsDown()
        {
            return false;
        }
        public bool MouseMiddleButtonWasPressed()
        {
            return false;
        }
        public bool MouseMiddleButtonWasReleased()
        {
            return false;
        }

        /// <summary>
        /// Unlike the other pad queries, this polls the gamepad now instead of using the snapshot.
        /// </summary>
        public bool PadIsConnected(PlayerIndex playerIndex)
        {
            return GamePad.GetState(playerIndex).IsConnected;
        }

        public bool EnableVibration
        {
            get
            {
                return _bEnableVibration;
            }

            set
            {
                _bEnableVibration = value;
            }
        }
        //-----------------------------

        public override void Update(GameTime gameTime)
        {
            // Current moves to previous before the new read. Reversing these steps would make both
            // equal, and no press or release would ever be seen.
            m_keyPrevState = m_keyCurrentState;
            m_keyCurrentState = Keyboard.GetState();
            for (int i = 0; i < 4; i++)
            {
                m_padPrevState[i] = m_padCurrentState[i];
                m_padCurrentState[i] = GamePad.GetState((PlayerIndex)i);
            }

            // Runs after the new snapshot, so only pads seen as connected this frame are driven.
            UpdateVibration(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Adds 30% of fValue to the player's level; X to W hold players One to Four. e.g. 1.0 adds
        /// 0.3. The sum is sent as it stands on the next Update, and only then clamped and decayed.
        /// </summary>
        public void AddVibration(PlayerIndex index, float fValue)
        {
            switch (index)
            {
                case PlayerIndex.One: _rumblerPlayers.X += fValue * 0.3f; break;
                case PlayerIndex.Two: _rumblerPlayers.Y += fValue * 0.3f; break;
                case PlayerIndex.Three: _rumblerPlayers.Z += fValue * 0.3f; break;
                case PlayerIndex.Four: _rumblerPlayers.W += fValue * 0.3f; break;
            }
        }

        private void UpdateVibration(GameTime gameTime)
        {
            if (_bEnableVibration)
            {
                if (m_padCurrentState[0].IsConnected)
                {
                    // Both motors of a pad get the same level.
                    GamePad.SetVibration(PlayerIndex.One, _rumblerPlayers.X, _rumblerPlayers.X);
                }
                if (m_padCurrentState[1].IsConnected)
                {
                    GamePad.SetVibration(PlayerIndex.Two, _rumblerPlayers.Y, _rumblerPlayers.Y);
                }

                if (m_padCurrentState[2].IsConnected)
                {
                    GamePad.SetVibration(PlayerIndex.Three, _rumblerPlayers.Z, _rumblerPlayers.Z);
                }

                if (m_padCurrentState[3].IsConnected)
                {
                    GamePad.SetVibration(PlayerIndex.Four, _rumblerPlayers.W, _rumblerPlayers.W);
                }
            }

            // Decay runs whether or not vibration is enabled, so levels added while it is off fade
            // out rather than firing later.
            _rumblerPlayers.X = UpdateVibration(_rumblerPlayers.X, gameTime);
            _rumblerPlayers.Y = UpdateVibration(_rumblerPlayers.Y, gameTime);
            _rumblerPlayers.Z = UpdateVibration(_rumblerPlayers.Z, gameTime);
            _rumblerPlayers.W = UpdateVibration(_rumblerPlayers.W, gameTime);
        }

        private float UpdateVibration(float fCurrent, GameTime gameTime)
        {
            // Drops one unit per second and clamps to 0–0.5. e.g. 0.5 after a 16 ms frame becomes
            // 0.484 and reaches zero after about 31 such frames. Milliseconds is only the
            // millisecond component of the elapsed TimeSpan.
            float fUpdate = fCurrent - gameTime.ElapsedGameTime.Milliseconds * 0.001f;
            return System.Math.Max(0.0f, System.Math.Min(fUpdate, 0.5f));
        }
    }
}
