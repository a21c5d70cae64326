// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.GamerServicesComponent: a plain
// GameComponent the game registers. The console always had a pad for the signed-in profile; when
// none is connected here, it attaches one virtual pad through the SDL that MonoGame ships and
// drives it from the keyboard each frame.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public sealed class GamerServicesComponent : GameComponent
    {
        const string Sdl = "libSDL2-2.0.so.0";
        const int VirtualGameController = 1;

        // SDL's game controller order: A, B, X, Y, Back, Guide, Start, then (after the stick and
        // shoulder buttons) the D-pad up, down, left and right at 11 to 14.
        static readonly Keys[] buttonKeys =
        {
            Keys.A, Keys.B, Keys.X, Keys.Y, Keys.Escape, Keys.None, Keys.Enter, Keys.None, Keys.None,
            Keys.None, Keys.None, Keys.Up, Keys.Down, Keys.Left, Keys.Right
        };

        IntPtr pad;

        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            if (!GamePad.GetCapabilities(PlayerIndex.One).IsConnected)
            {
                int index = SDL_JoystickAttachVirtual(VirtualGameController, 6, buttonKeys.Length, 0);
                if (index >= 0)
                {
                    pad = SDL_JoystickOpen(index);
                }
            }

            base.Initialize();
        }

        // The stick follows the arrow keys, the left trigger Q and the right trigger E. The state is
        // pushed to SDL at once, so the game reads key and pad in the same frame.
        public override void Update(GameTime gameTime)
        {
            if (pad != IntPtr.Zero)
            {
                KeyboardState keys = Keyboard.GetState();

                for (int i = 0; i < buttonKeys.Length; i++)
                {
                    SDL_JoystickSetVirtualButton(pad, i, (byte)(buttonKeys[i] != Keys.None && keys.IsKeyDown(buttonKeys[i]) ? 1 : 0));
                }

                SDL_JoystickSetVirtualAxis(pad, 0, Axis(keys, Keys.Left, Keys.Right));
                SDL_JoystickSetVirtualAxis(pad, 1, Axis(keys, Keys.Up, Keys.Down));
                SDL_JoystickSetVirtualAxis(pad, 4, Trigger(keys, Keys.Q));
                SDL_JoystickSetVirtualAxis(pad, 5, Trigger(keys, Keys.E));
                SDL_JoystickUpdate();
            }

            base.Update(gameTime);
        }

        // SDL reads a trigger over the axis's whole range, so released is its lowest value.
        static short Trigger(KeyboardState keys, Keys key)
        {
            return keys.IsKeyDown(key) ? short.MaxValue : short.MinValue;
        }

        static short Axis(KeyboardState keys, Keys negative, Keys positive)
        {
            return (short)((keys.IsKeyDown(positive) ? short.MaxValue : 0) - (keys.IsKeyDown(negative) ? short.MaxValue : 0));
        }

        [DllImport(Sdl)]
        static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);

        [DllImport(Sdl)]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(Sdl)]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [DllImport(Sdl)]
        static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        [DllImport(Sdl)]
        static extern void SDL_JoystickUpdate();
    }
}
