using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;


namespace HeightmapCollision
{
    class Menu
    {
        public class Entry
	    {
            /// <summary>
		    /// What is the text that will be drawn for this entry?
		    /// </summary>
		    public string m_String;

		    /// <summary>
		    /// What method will be called if someone selects this entry?
		    /// </summary>
            public MenuEvent Event;

            /// <summary>
            /// Will this entry appear darker, therefore acting as a disabled entry?
            /// </summary>
            public bool Enabled = true;

		    public Entry(string text, MenuEvent menuEvent)
		    {
			    m_String = text;
                Event = menuEvent;
		    }

	    };

        /// <summary>
        /// Static, so every Menu shares the game passed to the most recently constructed one.
        /// </summary>
        static HeightmapCollisionGame m_Game;

        public Vector2 m_Position;

        /// <summary>
	    /// Used when transitioning between menu layers; will fade out the old menu 
	    /// and fade in the new one.
	    /// </summary>
        public static float m_TotalTransitionTime = 0.25f;
        /// <summary>
        /// While positive, Update only counts this down and ignores input, so a freshly shown menu
        /// cannot react to the press that opened it.
        /// </summary>
        public static float m_CurTransitionTime = 0.0f;

        public List<Entry> m_Entries = new List<Entry>();
        public int m_CurActive = 0;
        public int m_Spacing = 60;

        public static SpriteFont m_Font;
        public static SpriteFont m_DisabledFont;

        public Menu(HeightmapCollisionGame game)
        {
            m_Game = game;
        }

        /// <summary>
	    /// Handles all updates, namely entry selection/activation and scrolling
	    /// </summary>
	    /// <param name="gameTime">GameTime to figure out how long it's been since the last update</param>
	    public virtual void Update(GameTime gameTime)
	    {
		    float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
		    bool changedVal = false;
		    if(m_CurTransitionTime > 0.0f)
		    {
			    m_CurTransitionTime -= dt;
			    return;
		    }

            // The shared delay throttles repeats while Up is held; one move per delay period
            // rather than per frame.
            if (HeightmapCollisionGame.m_Controller.Up.IsHeld() && HeightmapCollisionGame.m_CurDPadDelay <= 0.0f)
            {
                HeightmapCollisionGame.m_CurDPadDelay = HeightmapCollisionGame.m_TotalDPadDelay;
                // Skips disabled entries and wraps around. It loops forever if every entry is
                // disabled, and an empty list throws on the index.
                do
                {
                    m_CurActive--;
                    if (m_CurActive < 0) m_CurActive = m_Entries.Count - 1;
                }
                while (!m_Entries[m_CurActive].Enabled);
                changedVal = true;
            }

            if( HeightmapCollisionGame.m_Controller.Down.IsHeld() && HeightmapCollisionGame.m_CurDPadDelay <= 0.0f)
            {
                HeightmapCollisionGame.m_CurDPadDelay = HeightmapCollisionGame.m_TotalDPadDelay;
                do
                {
                    m_CurActive++;
                    if (m_CurActive > (m_Entries.Count - 1)) m_CurActive = 0;
                }
                while (!m_Entries[m_CurActive].Enabled);
                changedVal = true;
            }

            // The sound plays once even if Up and Down both moved the selection this frame.
            if (changedVal)
            {
                m_Game.m_MenuSelectionChanged.Play();
            }

            if (HeightmapCollisionGame.m_Controller.A.IsDown())
            {
                // Entry must have a non-null Event; invoking it may change menus, yet the B and
                // Back check below still runs this frame.
                m_Entries[m_CurActive].Event.Invoke();
            }

            if (HeightmapCollisionGame.m_Controller.B.IsDown() ||
                HeightmapCollisionGame.m_Controller.Back.IsDown())
            {
                // Backing out of the title drops the save device and returns to the press-start
                // screen.
                if (m_Game.m_MenuState == HeightmapCollisionGame.MenuState.Title)
                {
                    m_Game.AwaitingStartPress = true;
                    m_Game.m_SaveDataExists = false;
                    Global.SaveDevice = null;
                    m_Game.CloseMenu();
                    return;
                }
                else if (m_Game.m_MenuState == HeightmapCollisionGame.MenuState.Settings)
                {
                    m_Game.OnOptionsReturn();
                    return;
                }
                else m_Game.CloseMenu();
            }
	    }

        /// <summary>
	    /// Handles the drawing of all of the entries
	    /// </summary>
	    /// <param name="spriteBatch">Spritebatch used to draw</param>
	    public virtual void Draw(SpriteBatch spriteBatch)
	    {
		    Vector2 offset = new Vector2(20, 20);
		    int i=0;

		    foreach(Entry entry in m_Entries)
		    {
			    // The selected entry is white; others are dark grey, and disabled ones are further
			    // dimmed to 65 percent.
			    Color color = (i == m_CurActive)? Color.White : new Color(0.25f, 0.25f, 0.25f, 0.9f);
                spriteBatch.DrawString(entry.Enabled? m_Font : m_DisabledFont, entry.m_String, (m_Position + offset), 
                    entry.Enabled? color : color * 0.65f);

                // Entries stack downward m_Spacing pixels apart starting 20 pixels in from
                // m_Position.
                offset.Y += m_Spacing;
                i++;
		    }
	    }
    }
}
