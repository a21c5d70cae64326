using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Avoider
{
    /// <summary>
    /// Helper for reading input from keyboard and gamepad. This class tracks both
    /// the current and previous state of both input devices, and implements query
    /// properties for high level input actions such as "move up through the menu"
    /// or "pause the game".
    /// </summary>
    public sealed class InputState
    {
        //people to control...
        public readonly KeyboardState[] currentKeyboard;
        /// <summary>
        /// Four slots, indexed by PlayerIndex, hold this frame's state and the previous frame's
        /// state.
        /// </summary>
        public readonly GamePadState[] currentGamePad;

        public readonly KeyboardState[] previousKeyboard;
        public readonly GamePadState[] previousGamePad;
     
        /// <summary>
        /// Constructs a new input state.
        /// </summary>
        public InputState()
        {
            currentKeyboard = new KeyboardState[4];
            currentGamePad = new GamePadState[4];

            previousKeyboard = new KeyboardState[4];
            previousGamePad = new GamePadState[4];
        }


        #region Check if a specific input was pressed


        /// <summary>
        /// Helper for checking if a key was pressed during this update. Without a
        /// player it accepts input from any player. The out overload reports
        /// which player pressed it.
        /// </summary>
        public bool IsKeyPressed(Keys key)
        {
            // True if any of the four players pressed the key this frame.
            for (int i = 0; i < 4; i++)
            {
                if (IsKeyPressed(key, (PlayerIndex)i))
                    return true;
            }

            return false;
        }

        public bool IsKeyPressed(Keys key, PlayerIndex player)
        {
            // A press counts only on the frame the key goes down, so holding it fires once.
            return currentKeyboard[(int)player].IsKeyDown(key) &&
                   previousKeyboard[(int)player].IsKeyUp(key);
        }

        public bool TryFindKeyPressed(Keys key, out PlayerIndex player)
        {
            for (int i = 0; i < 4; i++)
            {
                if (IsKeyPressed(key, (PlayerIndex)i))
                {
                    player = (PlayerIndex)i;
                    return true;
                }
            }

            // On failure the out value is PlayerIndex.One and must not be used to mean that player
            // pressed anything.
            player = PlayerIndex.One;
            return false;
        }

        public bool IsKeyHeld(Keys key, PlayerIndex player)
        {
            return currentKeyboard[(int)player].IsKeyDown(key);
        }

        /// <summary>
        /// Same as IsKeyPressed, but checks a gamepad button instead of a keyboard key.
        /// </summary>
        public bool IsButtonPressed(Buttons button)
        {
            for (int i = 0; i < 4; i++)
            {
                if (IsButtonPressed(button, (PlayerIndex)i))
                    return true;
            }

            return false;
        }

        public bool IsButtonPressed(Buttons button, PlayerIndex player)
        {
            return currentGamePad[(int)player].IsButtonDown(button) &&
                   previousGamePad[(int)player].IsButtonUp(button);
        }

        public bool TryFindButtonPressed(Buttons button, out PlayerIndex player)
        {
            for (int i = 0; i < 4; i++)
            {
                if (IsButtonPressed(button, (PlayerIndex)i))
                {
                    player = (PlayerIndex)i;
                    return true;
                }
            }

            player = PlayerIndex.One;
            return false;
        }

        public bool IsButtonHeldByAny(Buttons button)
        {
            for (int i = 0; i < 4; i++)
            {
                // Reads only the current state, so this stays true for as long as the button is
                // held.
                if (currentGamePad[i].IsButtonDown(button))
                    return true;
            }

            return false;
        }

        public bool IsButtonHeld(Buttons button, PlayerIndex player)
        {
            return currentGamePad[(int)player].IsButtonDown(button);
        }

        #endregion
        #region input shortcuts
        /// <summary>
        /// returns if up was pressed
        /// </summary>
        public bool UpPressed()
        {
            return IsKeyPressed(Keys.Up) || IsButtonPressed(Buttons.DPadUp) || IsButtonPressed(Buttons.LeftThumbstickUp);
        }

        public bool UpPressed(PlayerIndex _player)
        {
            return IsKeyPressed(Keys.Up, _player) || IsButtonPressed(Buttons.DPadUp, _player) || IsButtonPressed(Buttons.LeftThumbstickUp, _player);
        }

        /// <summary>
        /// returns if down was pressed
        /// </summary>
        public bool DownPressed()
        {
            return IsKeyPressed(Keys.Down) || IsButtonPressed(Buttons.DPadDown) || IsButtonPressed(Buttons.LeftThumbstickDown);
        }

        public bool DownPressed(PlayerIndex _player)
        {
            return IsKeyPressed(Keys.Down, _player) || IsButtonPressed(Buttons.DPadDown, _player) || IsButtonPressed(Buttons.LeftThumbstickDown, _player);
        }

        /// <summary>
        /// returns if right was pressed
        /// </summary>
        public bool RightPressed()
        {
            return IsKeyPressed(Keys.Right) || IsButtonPressed(Buttons.DPadRight) || IsButtonPressed(Buttons.LeftThumbstickRight);
        }

        public bool RightPressed(PlayerIndex _player)
        {
            return IsKeyPressed(Keys.Right, _player) || IsButtonPressed(Buttons.DPadRight, _player) || IsButtonPressed(Buttons.LeftThumbstickRight, _player);
        }

        /// <summary>
        /// returns if left was pressed
        /// </summary>
        public bool LeftPressed()
        {
            return IsKeyPressed(Keys.Left) || IsButtonPressed(Buttons.DPadLeft) || IsButtonPressed(Buttons.LeftThumbstickLeft);
        }

        public bool LeftPressed(PlayerIndex _player)
        {
            return IsKeyPressed(Keys.Left, _player) || IsButtonPressed(Buttons.DPadLeft, _player) || IsButtonPressed(Buttons.LeftThumbstickLeft, _player);
        }

        /// <summary>
        /// returns if the confirm action was performed
        /// </summary>
        public bool ConfirmPressed()
        {
            // The keyboard A key also confirms, alongside Space and Enter.
            return IsKeyPressed(Keys.Space) || IsKeyPressed(Keys.Enter) || IsKeyPressed(Keys.A) || IsButtonPressed(Buttons.A) || IsButtonPressed(Buttons.Start);
        }

        public bool ConfirmPressed(PlayerIndex _player)
        {
            return IsKeyPressed(Keys.Space, _player) || IsKeyPressed(Keys.Enter, _player) || IsKeyPressed(Keys.A, _player) || IsButtonPressed(Buttons.A, _player) || IsButtonPressed(Buttons.Start, _player);
        }

        /// <summary>
        /// returns if the back action was pressed
        /// </summary>
        public bool BackPressed()
        {
            return IsKeyPressed(Keys.Escape) || IsKeyPressed(Keys.B) || IsButtonPressed(Buttons.B) || IsButtonPressed(Buttons.Back);
        }

        public bool BackPressed(PlayerIndex _player)
        {
            return IsKeyPressed(Keys.Escape, _player) || IsKeyPressed(Keys.B, _player) || IsButtonPressed(Buttons.B, _player) || IsButtonPressed(Buttons.Back, _player);
        }

        /// <summary>
        /// returns if the pause action was pressed
        /// </summary>
        public bool PausePressed()
        {
            // Pause is Escape or Start, from any player or, in the overload below, from the given
            // one.
            return IsKeyPressed(Keys.Escape) || IsButtonPressed(Buttons.Start);
        }

        public bool PausePressed(PlayerIndex _player)
        {
            return IsKeyPressed(Keys.Escape, _player) || IsButtonPressed(Buttons.Start, _player);
        }
        #endregion

        /// <summary>
        /// Reads the latest state of the keyboard and gamepad.
        /// </summary>
        public void UpdateState(float timeDelta)
        {
            for (int i = 0; i < 4; i++)
            {
                // The current state must be copied to previous before reading the new one, or
                // press edges would never be seen.
                previousKeyboard[i] = currentKeyboard[i];
                previousGamePad[i] = currentGamePad[i];

                currentKeyboard[i] = Keyboard.GetState((PlayerIndex)i);
                currentGamePad[i] = GamePad.GetState((PlayerIndex)i);
            }
        }
    }
}
