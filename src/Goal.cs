/*
 * The level exit: a Portal aimed at the "Title" level, without the glow effect, spinning at 2
 * radians per second. Touching it fades the music, flags the game as waiting to exit, records the
 * coin count and plays a sound. Half the sound's length later, Update marks the current level
 * cleared and requests the load.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace HeightmapCollision
{
    public class Goal : Portal
    {
        float m_RadsPerSecond = 2f;
        float m_ExitDelay = 0;
        SoundEffect m_Sound;
        public Goal(HeightmapCollisionGame game, Vector3 position, Model model, Texture2D texture) : base(game, position, "Title", model, texture)
        {
            m_Sound = game.Content.Load<SoundEffect>("Audio/ExitReached");
            CustomEffect = null; // don't have a glow effect for this
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsAlive)
                return;

            float elapsedInSec = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // A delay of zero means no exit is pending. A 3 s sound gives 1.5 s before the load.
            if (m_ExitDelay > 0f)
            {
                m_ExitDelay -= elapsedInSec;
                if (m_ExitDelay <= 0)
                {
                    m_Game.SetCurrentLevelAsCleared();
                    m_Game.RequestLevelLoad(m_TargetLevel);
                }
            }

            RotateY(m_RadsPerSecond * elapsedInSec);

            // This is Portal.Update, so it behaves differently depending on whether "Title" counts
            // as cleared.
            base.Update(gameTime);
        }

        public override void OnTrigger()
        {
            m_Game.FadeMusic(0.0f);
            m_Game.AwaitingLevelExit = true;
            m_ExitDelay = (float)m_Sound.Duration.TotalSeconds * 0.5f;
            m_Sound.Play();
            // The player's coin count is saved at the moment of touching the goal.
            m_Game.m_LastCoinCount = m_Game.Player.Coins;
        }
    }
}
