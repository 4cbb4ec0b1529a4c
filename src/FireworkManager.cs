/*
 * Runs a fireworks show: after a random delay it launches a rocket from a random X along a fixed
 * launch line, with up to six in flight at once, each given a random whistle and explosion sound.
 * Every frame it updates each rocket, destroys the ones that report finished and drops them from
 * the active list. Destroy releases all rockets still in flight.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace HeightmapCollision
{
    public class FireworkManager
    {
        private HeightmapCollisionGame m_Game;

        /// <summary>
        /// One static generator shared by every manager and passed into each rocket for its fuse.
        /// </summary>
        private static System.Random random = new System.Random();

        public int LaunchZone_X_Max = 10;
        public int LaunchZone_X_Min;

        public int LaunchPos_Z = 50;
        public int LaunchPos_Y = 10;

        private float m_CurDelay = 0.5f;

        public float GroundHeight;

        private const int MaxActive = 6;
        private List<Firework> m_ActiveFireworks = new List<Firework>();
        private List<int> m_ToRemove = new List<int>();

        private const int MaxDelay = 400;
        private const int MinDelay = 25;

        private List<SoundEffect> m_WhistleSounds = new List<SoundEffect>();
        private List<SoundEffect> m_ExplodeSounds = new List<SoundEffect>();

        public FireworkManager(HeightmapCollisionGame game, int launchPosY, int launchPosZ)
        {
            m_Game = game;
            LaunchPos_Y = launchPosY;
            LaunchPos_Z = launchPosZ;

            m_WhistleSounds.Add(game.Content.Load<SoundEffect>("Audio/Firework_Whistle_1"));
            m_WhistleSounds.Add(game.Content.Load<SoundEffect>("Audio/Firework_Whistle_2"));

            m_ExplodeSounds.Add(game.Content.Load<SoundEffect>("Audio/Firework_Explode_1"));
            m_ExplodeSounds.Add(game.Content.Load<SoundEffect>("Audio/Firework_Explode_2"));
            m_ExplodeSounds.Add(game.Content.Load<SoundEffect>("Audio/Firework_Explode_3"));
        }

        public void Update(GameTime gameTime)
        {
            //launch a firework, if it's time to and they're all not exploded yet
            //to launch a firework, give it a 'launch position', and it will go up from that position and then burn out a second or two in the air
            m_CurDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The delay keeps counting down while six rockets are active, so a launch follows as
            // soon as one of them finishes.
            if (m_CurDelay <= 0f && m_ActiveFireworks.Count < MaxActive)
            {
                int zone = LaunchZone_X_Max - LaunchZone_X_Min;
                // Random.Next(zone) returns 0 up to zone minus 1, so with Min 0 and Max 10 rockets
                // start at X 0 to 9; a Max below Min makes Next throw.
                int xPos = LaunchZone_X_Min + random.Next(zone);

                //launch the firework
                Firework firework = new Firework(m_Game, new Vector3(xPos, LaunchPos_Y, LaunchPos_Z), random, GetRandomWhistle(), GetRandomExplodeSound());
                m_ActiveFireworks.Add(firework);
                // The next delay is 0.25 to 3.99 seconds.
                m_CurDelay = (random.Next(MinDelay, MaxDelay) / 100f);

            }

            for (int i = 0; i < m_ActiveFireworks.Count; i++)
            {
                Firework f = m_ActiveFireworks[i];
                bool finished;
                f.Update(gameTime, out finished);

                if (finished)
                {
                    f.Destroy();
                    // Indices are collected here rather than removed at once, so the loop's index
                    // keeps pointing at the right rocket.
                    m_ToRemove.Add(i);
                }
            }

            // Removing from the highest index down keeps the lower stored indices valid; with
            // finished rockets at 1 and 3, removing 1 first would shift the second one to 2.
            for (int r = m_ToRemove.Count - 1; r >= 0; r--)
            {
                m_ActiveFireworks.RemoveAt(m_ToRemove[r]);
            }
            m_ToRemove.Clear();
        }

        public void Draw()
        {
            foreach (Firework f in m_ActiveFireworks)
            {
                f.Draw();
            }
        }

        public void Destroy()
        {
            foreach (Firework f in m_ActiveFireworks)
            {
                f.Destroy();
            }
        }

        private SoundEffect GetRandomWhistle()
        {
            int index = random.Next(m_WhistleSounds.Count);
            return m_WhistleSounds[index];
        }

        private SoundEffect GetRandomExplodeSound()
        {
            int index = random.Next(m_ExplodeSounds.Count);
            return m_ExplodeSounds[index];
        }
    }
}
