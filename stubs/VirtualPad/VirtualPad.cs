/*
 * STAND-IN for the Xbox 360 controller, which this machine does not have. It starts the same
 * HeightmapCollisionGame that Program.Main starts, with a virtual SDL game controller attached as
 * the first pad, whose Start button follows the keyboard's Enter key. (The game's Controller maps
 * the other keys itself; only "Press Start" reads the pad alone.)
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using HeightmapCollision;

namespace VirtualPad
{
    public class VirtualController : GameComponent
    {
        // SDL_GameControllerButton and SDL_GameControllerAxis values.
        public const int A = 0, B = 1, Back = 4, Start = 6, DPadUp = 11, DPadDown = 12, DPadLeft = 13, DPadRight = 14;
        public const int LeftX = 0, LeftY = 1, RightX = 2, RightY = 3;

        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl, CallingConvention = CallingConvention.Cdecl)]
        static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        IntPtr m_Joystick;
        bool m_EnterWasDown;

        /// <summary>
        /// Attaches the controller; SDL reports it to the game on its next frame.
        /// </summary>
        public VirtualController(Game game) : base(game)
        {
            m_Joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
        }

        public void SetButton(int button, bool pressed)
        {
            SDL_JoystickSetVirtualButton(m_Joystick, button, (byte)(pressed ? 1 : 0));
        }

        /// <summary>
        /// value runs from -1 to 1; as on a real pad, up on a stick is negative.
        /// </summary>
        public void SetAxis(int axis, float value)
        {
            SDL_JoystickSetVirtualAxis(m_Joystick, axis, (short)(value * short.MaxValue));
        }

        /// <summary>
        /// Start follows Enter whenever Enter changes, so a press made through SetButton stays.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            bool enterDown = Keyboard.GetState().IsKeyDown(Keys.Enter);
            if (enterDown != m_EnterWasDown)
            {
                SetButton(Start, enterDown);
                m_EnterWasDown = enterDown;
            }
        }

        static void Main()
        {
            using (HeightmapCollisionGame game = new HeightmapCollisionGame())
            {
                game.Components.Add(new VirtualController(game));
                game.Run();
            }
        }
    }
}
