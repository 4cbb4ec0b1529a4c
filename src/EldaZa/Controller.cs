using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using HeightmapCollision;

namespace EldaZa
{
    /// <summary>
    /// Handles gamepad and keyboard input
    /// </summary>
    public class Controller
    {
        /// <summary>
        /// Enum representing the state of a button on a controller
        /// </summary>
        public enum eState { Up, Down, Held, NotHeld };

        /// <summary>
        /// Represents a button on the controller with basic press functionality
        /// </summary>
        public class Button
        {
            /// <summary>
            /// Starts as Up, so IsUp reports true before the first Update even though nothing was
            /// released.
            /// </summary>
            eState m_State = eState.Up;

            /// <summary>
            /// Queries if the button is up
            /// </summary>
            /// <returns>True if button is currently up. False otherwise.</returns>
            public bool IsUp()
            {
                return (m_State == eState.Up);
            }

            /// <summary>
            /// Queries if the button is down
            /// </summary>
            /// <returns>True if button is currently down. False otherwise.</returns>
            public bool IsDown()
            {
                return m_State == eState.Down;
            }

            /// <summary>
            /// Queries if the key has been held down
            /// </summary>
            /// <returns>True if key is held or just now pressed. False otherwise.</returns>
            public bool IsHeld()
            {
                // Down counts as held so callers polling IsHeld react on the very first frame of a
                // press.
                return (m_State == eState.Held || m_State == eState.Down);
            }

            /// <summary>
            /// Set the state of the button
            /// </summary>
            /// <param name="InState">Controller.eState that adequately represents the button's state</param>
            public void SetState(eState InState)
            {
                m_State = InState;
            }
        }


        /// <summary>
        /// Represents the analog stick on the controller along with functionality to query the current state of the stick
        /// </summary>
        public class Stick : Button
        {
            Vector2 _normPrevDir = Vector2.Zero;

            /// <summary>
            /// Queries if the Stick has any value assigned, which would indicate the user is holding it in a direction
            /// </summary>
            public bool HasValue { get { return (this.m_vVal.X != 0 || this.m_vVal.Y != 0); } }

            /// <summary>
            /// Queries the direction of the stick on the X plane
            /// </summary>
            public float X { get { return m_vVal.X; } }

            /// <summary>
            /// Queries the direction of the stick on the Y plane
            /// </summary>
            public float Y { get { return m_vVal.Y; } }

            /// <summary>
            /// Queries if the stick has changed directions between the previous Update and the current
            /// </summary>
            public bool ChangedDir
            {
                get
                {
                    // A zero vector cannot be normalized, so a centred stick never reports a
                    // direction change. Length is never negative, so only the first bound matters.
                    if (m_vVal.Length() < 0.01f &&
                        m_vVal.Length() > -0.01f) return false;
                    // Compares unit vectors so only the angle counts, not how far the stick is
                    // pushed.
                    Vector2 normCurDir = Vector2.Normalize(this.m_vVal);
                    float dot = Vector2.Dot(_normPrevDir, normCurDir);
                    // Directions more than about 18 degrees apart (cosine below 0.95) count as a
                    // change; a previous direction of zero gives a dot of 0 and so always counts
                    // as a change.
                    if (dot < 0.95) return true;
                    return false;
                }
            }
            private Vector2 m_vVal;

            /// <summary>
            /// Sets the stick's value to a Vector2 direction. Automatically snaps to a single axis if a threshold
            /// isn't met in one direction to imitate a D-Pad.
            /// </summary>
            /// <param name="InVal">Direction Vector2</param>
            public void SetVal(Vector2 InVal)
            {
                // Dead zone per axis: a raw (0.9, 0.2) becomes (0.9, 0), snapping near-straight
                // pushes onto one axis.
                if (InVal.X < 0.25f && InVal.X > -0.25f) InVal.X = 0.0f;
                if( InVal.Y < 0.25f && InVal.Y > -0.25f) InVal.Y = 0.0f;
                // Normalizing a zero vector yields NaN components, so a centred stick leaves a
                // previous direction of zero.
                this._normPrevDir = this.m_vVal == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(this.m_vVal);
                this.m_vVal = InVal;
            }
        }

        /// <summary>
        /// Represents a trigger on the controller along with functionality to query the current state of the trigger
        /// </summary>
        public class Trigger : Button
        {
            /// <summary>
            /// Range follows the gamepad trigger value; SetVal does not clamp.
            /// </summary>
            private float m_fVal; //0 to 1

            /// <summary>
            /// Gets the amount of pressure on the trigger
            /// </summary>
            /// <returns>Float ranging from 0 to 1. 1 represents full depression of trigger</returns>
            public float Value() { return m_fVal; }

            /// <summary>
            /// Sets the amount of pressure applied to the trigger
            /// </summary>
            /// <param name="InVal">Float between 0 and 1 representing amount of pressure applied</param>
            public void SetVal(float InVal)
            {
                m_fVal = InVal;
            }
        }

	    public Button	B		= new Button();
	    public Button	A		= new Button();
	    public Button	X		= new Button();
	    public Button	Y		= new Button();
	    public Button	Back	= new Button();
	    public Button	Start	= new Button();

	    public Button	Up		= new Button();
	    public Button	Down	= new Button();
	    public Button	Left	= new Button();
	    public Button	Right	= new Button();

	    public Button	LB		= new Button();
	    public Button	RB		= new Button();

	    public Stick	LStick	= new Stick();
	    public Stick	RStick	= new Stick();

	    public Trigger	RT		= new Trigger();
	    public Trigger	LT		= new Trigger();

        /// <summary>
        /// Holds last frame's pad so each FigureState call can tell a fresh press from a held one;
        /// it must only be replaced at the end of Update.
        /// </summary>
        GamePadState previousGamePadState = GamePad.GetState(PlayerIndex.One);

        /// <summary>
        /// Last frame's keyboard, so a key held over several frames reports Down once, then Held.
        /// </summary>
        KeyboardState previousKeyboardState = Keyboard.GetState();

        /// <summary>
        /// Update the Controller's state
        /// </summary>
        /// <param name="InGameTime">GameTime of current update</param>
        public void Update(GameTime InGameTime)
        {
            // Reads whichever physical pad is mapped to logical gamer One, while the initial
            // previous state was read from pad One directly.
            GamePadState GP = GamePad.GetState(LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));

            KeyboardState KS = Keyboard.GetState();

            A.SetState(FigureState(previousGamePadState.Buttons.A, GP.Buttons.A));
            B.SetState(FigureState(previousGamePadState.Buttons.B, GP.Buttons.B));
            X.SetState(FigureState(previousGamePadState.Buttons.X, GP.Buttons.X));
            Y.SetState(FigureState(previousGamePadState.Buttons.Y, GP.Buttons.Y));

            Back.SetState(FigureState(previousGamePadState.Buttons.Back, GP.Buttons.Back));
            Start.SetState(FigureState(previousGamePadState.Buttons.Start, GP.Buttons.Start));

            LB.SetState(FigureState(previousGamePadState.Buttons.LeftShoulder, GP.Buttons.LeftShoulder));
            RB.SetState(FigureState(previousGamePadState.Buttons.RightShoulder, GP.Buttons.RightShoulder));

            // The D-pad and the left stick past 0.25 both drive Up, so either one produces press
            // and release edges.
            Up.SetState(FigureDirectionalState(previousGamePadState.DPad.Up, GP.DPad.Up,
                (previousGamePadState.ThumbSticks.Left.Y > 0.25f), (GP.ThumbSticks.Left.Y > 0.25f)));
            Down.SetState(FigureDirectionalState(previousGamePadState.DPad.Down, GP.DPad.Down,
                (previousGamePadState.ThumbSticks.Left.Y < -0.25f), (GP.ThumbSticks.Left.Y < -0.25f)));
            Left.SetState(FigureDirectionalState(previousGamePadState.DPad.Left, GP.DPad.Left,
                (previousGamePadState.ThumbSticks.Left.X < -0.25f), (GP.ThumbSticks.Left.X < -0.25f)));
            Right.SetState(FigureDirectionalState(previousGamePadState.DPad.Right, GP.DPad.Right,
                (previousGamePadState.ThumbSticks.Left.X > 0.25f), (GP.ThumbSticks.Left.X > 0.25f)));

            LStick.SetState(FigureState(previousGamePadState.Buttons.LeftStick, GP.Buttons.LeftStick));
            // The sticks' directions are set once, after the keys below, so each SetVal compares
            // with last frame's direction.
            Vector2 LVal = GP.ThumbSticks.Left;
            RStick.SetState(FigureState(previousGamePadState.Buttons.RightStick, GP.Buttons.RightStick));
            Vector2 RVal = GP.ThumbSticks.Right;

            // Triggers use the float overload, so any nonzero pressure counts as pressed.
            LT.SetState(FigureState(previousGamePadState.Triggers.Left, GP.Triggers.Left));
            LT.SetVal(GP.Triggers.Left);

            RT.SetState(FigureState(previousGamePadState.Triggers.Right, GP.Triggers.Right));
            RT.SetVal(GP.Triggers.Right);

            // Keyboard overrides run after the pad so a held key replaces the pad-derived state.
            // The one-argument FigureState is given the button's previous state from pad or key,
            // so a held key reports Down once, then Held.
            if (KS.IsKeyDown(Keys.LeftControl)) X.SetState(FigureState(previousKeyboardState.IsKeyDown(Keys.LeftControl) ? ButtonState.Pressed : previousGamePadState.Buttons.X));
            if (KS.IsKeyDown(Keys.LeftShift)) Y.SetState(FigureState(previousKeyboardState.IsKeyDown(Keys.LeftShift) ? ButtonState.Pressed : previousGamePadState.Buttons.Y));
            if (KS.IsKeyDown(Keys.LeftAlt)) B.SetState(FigureState(previousKeyboardState.IsKeyDown(Keys.LeftAlt) ? ButtonState.Pressed : previousGamePadState.Buttons.B));
            if (KS.IsKeyDown(Keys.Space)) A.SetState(FigureState(previousKeyboardState.IsKeyDown(Keys.Space) ? ButtonState.Pressed : previousGamePadState.Buttons.A));

            if (KS.IsKeyDown(Keys.Escape)) Back.SetState(FigureState(previousKeyboardState.IsKeyDown(Keys.Escape) ? ButtonState.Pressed : previousGamePadState.Buttons.Back));
            if (KS.IsKeyDown(Keys.Q)) Start.SetState(FigureState(previousKeyboardState.IsKeyDown(Keys.Q) ? ButtonState.Pressed : previousGamePadState.Buttons.Start));

            if (KS.IsKeyDown(Keys.Left)) Left.SetState(FigureState(previousKeyboardState.IsKeyDown(Keys.Left) ? ButtonState.Pressed : previousGamePadState.DPad.Left));
            if (KS.IsKeyDown(Keys.Right)) Right.SetState(FigureState(previousKeyboardState.IsKeyDown(Keys.Right) ? ButtonState.Pressed : previousGamePadState.DPad.Right));
            if (KS.IsKeyDown(Keys.Up)) Up.SetState(FigureState(previousKeyboardState.IsKeyDown(Keys.Up) ? ButtonState.Pressed : previousGamePadState.DPad.Up));
            if (KS.IsKeyDown(Keys.Down)) Down.SetState(FigureState(previousKeyboardState.IsKeyDown(Keys.Down) ? ButtonState.Pressed : previousGamePadState.DPad.Down));

            // Later lines win: holding Up and Right leaves the left stick at (1, 0), never a
            // diagonal.
            if (KS.IsKeyDown(Keys.Up) || KS.IsKeyDown(Keys.W)) LVal = new Vector2(0, 1);
            if (KS.IsKeyDown(Keys.Left) || KS.IsKeyDown(Keys.A)) LVal = new Vector2(-1, 0);
            if (KS.IsKeyDown(Keys.Down) || KS.IsKeyDown(Keys.S)) LVal = new Vector2(0, -1);
            if (KS.IsKeyDown(Keys.Right) || KS.IsKeyDown(Keys.D)) LVal = new Vector2(1, 0);

            // Diagonal keys give (0.5, 0.5), which passes the 0.25 dead zone on both axes and
            // keeps its diagonal direction.
            if (KS.IsKeyDown(Keys.U)) RVal = new Vector2(-0.5f, 0.5f);
            if (KS.IsKeyDown(Keys.I)) RVal = new Vector2(0, 1);
            if (KS.IsKeyDown(Keys.O)) RVal = new Vector2(0.5f, 0.5f);
            if (KS.IsKeyDown(Keys.J)) RVal = new Vector2(-1, 0);
            if (KS.IsKeyDown(Keys.L)) RVal = new Vector2(1, 0);
            if (KS.IsKeyDown(Keys.M)) RVal = new Vector2(-0.5f, -0.5f);
            if (KS.IsKeyDown(Keys.OemComma)) RVal = new Vector2(0, -1);
            if (KS.IsKeyDown(Keys.OemPeriod)) RVal = new Vector2(0.5f, -0.5f);
            LStick.SetVal(LVal);
            RStick.SetVal(RVal);

            // Must stay last; any read of previousGamePadState after this would see the current
            // frame.
            previousGamePadState = GP;
            previousKeyboardState = KS;
        }

        /// <summary>
        /// Figures the current state of the button given the previous ButtonState
        /// </summary>
        /// <param name="Prev">Previous ButtonState</param>
        /// <param name="Cur">Current ButtonState</param>
        /// <returns>Proper state of the button</returns>
        eState FigureState(ButtonState Prev, ButtonState Cur)
        {
            // Edges only: Down and Up last a single frame, and Held is reported only while the
            // button is pressed on two frames in a row.
            if (Prev == ButtonState.Released && Cur == ButtonState.Pressed)
                return eState.Down;
            if (Prev == ButtonState.Pressed && Cur == ButtonState.Released)
                return eState.Up;
            if (Prev == ButtonState.Pressed && Cur == ButtonState.Pressed)
                return eState.Held;
            // Released on both frames.
            return eState.NotHeld;
        }

        /// <summary>
        /// Figures the current state of the button given the previous directional state
        /// </summary>
        /// <param name="Prev">Previous ButtonState</param>
        /// <param name="Cur">Current ButtonState</param>
        /// <param name="PrevAn">Was the button previously acting as a direction</param>
        /// <param name="CurAn">Is the button currently acting as a direction</param>
        /// <returns>Proper state of the button</returns>
        eState FigureDirectionalState(ButtonState Prev, ButtonState Cur, bool PrevAn, bool CurAn)
        {
            eState eResult = FigureState(Prev, Cur);
            // Only when the D-pad gives no press and no release does the stick threshold decide,
            // so a D-pad edge always wins over the stick.
            if (eResult == eState.NotHeld)
            {
                if (CurAn && PrevAn)
                    eResult = eState.Held;
                else if( CurAn )
                    eResult = eState.Down;
                else if( PrevAn ) 
                    eResult = eState.Up;
            }
            return eResult;
        }

        /// <summary>
        /// Figures the current state of the button given the previous ButtonState
        /// </summary>
        /// <param name="Prev">Previous ButtonState</param>
        /// <returns>Proper state of the button</returns>
        eState FigureState(ButtonState Prev)
        {
            if (Prev == ButtonState.Released)
                return eState.Down;
            if (Prev == ButtonState.Pressed)
                return eState.Held;
            return eState.NotHeld;
        }

        /// <summary>
        /// Figures the current state of the button given the previous float state
        /// </summary>
        /// <param name="Prev">Previous float state</param>
        /// <param name="Cur">Current float state</param>
        /// <returns>Proper state of the button</returns>
        eState FigureState(float Prev, float Cur)
        {
            // Exact comparison with zero: any nonzero value, however small, counts as pressed.
            if (Prev == 0.0f && Cur != 0.0f)
                return eState.Down;
            if (Prev != 0.0f && Cur == 0.0f)
                return eState.Up;
            if (Prev != 0.0f && Cur != 0.0f)
                return eState.Held;
            return eState.NotHeld;
        }
        

    }
    
}
