/*
 * Shows end-game credits in a dark band across the lower third of the screen, one title and one
 * name at a time. Update first waits out an initial delay. It then runs the fade timers and a hold
 * timer, moving to the next name in a group or, after a group's last name, fading title and name
 * out and in again for the next group. Draw reads the group index, name index and colors that
 * Update leaves, so Update should run first each frame. Once the last group is current, a
 * controller button returns the game from the credits.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace HeightmapCollision
{
    public class MazeCredits
    {
        /// <summary>
        /// One heading with its names split on '|'; each name is held m_Duration seconds and
        /// m_CurName indexes the one on screen.
        /// </summary>
        private class Group
        {
            public string m_Title = "";
            public string[] m_Names;
            public float m_Duration;
            public int m_CurName;
            public Group(string title, string names)
            {
                m_Title = title;
                m_Names = names.Split('|');
                m_Duration = m_SecondsPerName;
            }
            public Group(string title, string names, float time)
            {
                m_Title = title;
                m_Names = names.Split('|');
                m_Duration = time;
            }
        }
        public const float m_SecondsPerName = 2.5f;

        // We start off with a few seconds of delay between the "play again and beating your opponent" screen and these credits.
        private float m_InitialDelayTime = 3.0f;

        // Seconds to undo the fade to black
        private const float fadeTime = 1.0f;
        /// <summary>
        /// Both title and name fade to black, matching the black backing band.
        /// </summary>
        Color VISIBLE_TITLE = new Color(0.35f, 0.35f, 1.0f, 1.0f);
        Color INVISIBLE_TITLE = Color.Black;

        Color VISIBLE_NAME = Color.White;
        Color INVISIBLE_NAME = Color.Black;

        Vector2 m_TitlePos;
        Vector2 m_NamesPos;

        // current stuff
        float m_CurGroupTime;
        int m_CurGroup;
        Color m_CurTitleColor;
        Color m_CurNameColor;

        /// <summary>
        /// Fade-ins start pending so the first group appears once the delay ends; zero fade-out
        /// timers mean inactive.
        /// </summary>
        float m_TitleFadeTime_In = fadeTime;
        float m_TitleFadeTime_Out;
        float m_NameFadeTime_In = fadeTime;
        float m_NameFadeTime_Out;

        Rectangle m_CreditsArea;

        Texture2D m_BlackTexture;
        SpriteFont m_Font;

        HeightmapCollisionGame m_Game;

        /// <summary>
        /// The final group has one blank name and a 10-second hold, then stays until a button is
        /// pressed.
        /// </summary>
        Group[] m_Groups = {
                new Group( "Game Design","Nora Fenwick|Owen Fenwick|Tessa Fenwick"),
                new Group( "Programming","Owen Fenwick"),
                new Group( "Music","Reid Calloway|Jonah Pryce|Leah Marsh"),
                new Group( "Play Testing","Tessa Fenwick|Nora Fenwick"),
                new Group( "Special Thanks","Evan Rooke"),
                new Group( "Thank you for playing!"," ",10.0f)
                          }; 

        public MazeCredits(HeightmapCollisionGame game, SpriteFont font)
        {
            m_BlackTexture = game.Content.Load<Texture2D>("Textures/black_FadedTop");
            // Bottom third of the viewport: a 720-high view gives Top 720 - 240 = 480 and Height
            // 240.
            m_CreditsArea = new Rectangle(0, game.GraphicsDevice.Viewport.Height - game.GraphicsDevice.Viewport.Height / 3, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height / 3);

            m_Font = font;
            m_TitlePos = new Vector2(game.GraphicsDevice.Viewport.TitleSafeArea.Left + 10, m_CreditsArea.Top + 100);
            m_NamesPos = m_TitlePos + new Vector2(0, 45);
            m_CurGroupTime = m_Groups[0].m_Duration;

            m_CurNameColor = INVISIBLE_NAME;
            m_CurTitleColor = INVISIBLE_TITLE;

            m_Game = game;
        }

        public void Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Leftover frame time beyond zero is not carried into the fades.
            if (m_InitialDelayTime > 0.0f)
            {
                m_InitialDelayTime -= elapsedTime;

                return;
            }

            Group curGroup = m_Groups[m_CurGroup];
            bool fading = false;

            if (m_NameFadeTime_In > 0.0f)
            {
                // The weight rises from 0 to 1 as the timer falls, e.g. 0.25 s left of 1.0 gives
                // 0.75 toward white.
                m_CurNameColor = Color.Lerp(INVISIBLE_NAME, VISIBLE_NAME, 1.0f - (m_NameFadeTime_In / fadeTime));

                m_NameFadeTime_In -= elapsedTime;
                fading = true;
            }

            if (m_NameFadeTime_Out > 0.0f)
            {
                m_CurNameColor = Color.Lerp(VISIBLE_NAME, INVISIBLE_NAME, 1.0f - (m_NameFadeTime_Out / fadeTime));

                m_NameFadeTime_Out -= elapsedTime;

                // The name and title fade-outs start together and finish in the same frame, so
                // this name block runs first. The title block then switches the group and reloads
                // m_CurGroupTime for it.
                if (m_NameFadeTime_Out <= 0.0f)
                {
                    m_NameFadeTime_In = fadeTime;

                    curGroup.m_CurName++;

                    m_CurGroupTime = m_Groups[m_CurGroup].m_Duration;
                }
                fading = true;
            }

            if (m_TitleFadeTime_In > 0.0f)
            {
                m_CurTitleColor = Color.Lerp(INVISIBLE_TITLE, VISIBLE_TITLE, 1.0f - (m_TitleFadeTime_In / fadeTime));

                m_TitleFadeTime_In -= elapsedTime;
                fading = true;
            }

            if (m_TitleFadeTime_Out > 0.0f)
            {
                m_CurTitleColor = Color.Lerp(VISIBLE_TITLE, INVISIBLE_TITLE, 1.0f - (m_TitleFadeTime_Out / fadeTime));

                m_TitleFadeTime_Out -= elapsedTime;

                if (m_TitleFadeTime_Out <= 0.0f)
                {
                    m_TitleFadeTime_In = fadeTime;

                    int curGroupIt = m_CurGroup + 1;

                    // The index advances only while a group remains, so m_CurGroup never passes
                    // the last group.
                    if (curGroupIt < m_Groups.Length)
                    {
                        m_CurGroup = curGroupIt;

                        m_CurGroupTime = m_Groups[m_CurGroup].m_Duration;
                    }
                }
                fading = true;
            }

            // The hold counts down only while nothing fades, so each name stays fully visible for
            // its whole duration.
            if (!fading && m_CurGroupTime > 0.0f)
            {
                m_CurGroupTime -= elapsedTime;

                if (m_CurGroupTime <= 0.0f)
                {
                    // If the group has more names, only the name fades. Otherwise title and name
                    // fade together to reach the next group, and after the last group nothing
                    // changes.
                    if (curGroup.m_CurName + 1 < curGroup.m_Names.Length)
                    {
                        m_NameFadeTime_Out = fadeTime;
                    }
                    else if (m_CurGroup + 1 < m_Groups.Length)
                    {
                        m_TitleFadeTime_Out = fadeTime;

                        m_NameFadeTime_Out = fadeTime;
                    }
                    else
                    {
                        // This skips only this frame's button check; afterwards m_CurGroupTime
                        // stays nonpositive and this block is bypassed.
                        return;
                    }
                }
            }

            // At the end, wait for them to push a button before starting the game over again.
            if (m_CurGroup == m_Groups.Length - 1 && !m_Game.IsNotifying && !m_Game.AwaitingLevelExit)
            {
                // The buttons are checked from the moment the last group becomes current, even
                // while it is still fading in.
                if ( HeightmapCollisionGame.m_Controller.A.IsDown() ||
                     HeightmapCollisionGame.m_Controller.B.IsDown() ||
                     HeightmapCollisionGame.m_Controller.Start.IsDown() ||
                     HeightmapCollisionGame.m_Controller.Back.IsDown() )
                {
                    m_Game.ReturnFromCredits();
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Group curGroup = m_Groups[m_CurGroup];
            // The band is drawn before the text so the text lies on top.
            spriteBatch.Draw(m_BlackTexture, m_CreditsArea, Color.Black);

            spriteBatch.DrawString(m_Font, curGroup.m_Title, m_TitlePos, m_CurTitleColor);
            spriteBatch.DrawString(m_Font, curGroup.m_Names[curGroup.m_CurName], m_NamesPos, m_CurNameColor);
        }
    }
}
