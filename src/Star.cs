/*
 * Spinning collectible with an ID. When the player enters its trigger radius, it records itself as
 * cleared with the game, plays its pickup sound, and halts player movement and ducks the music for
 * the length of that sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace HeightmapCollision
{
    class Star : MazeObject
    {
        private float m_RadsPerSecond = 2f;
        private int m_ID;

        private SoundEffect m_Sound;

        public Star(HeightmapCollisionGame game, int ID, Vector3 position, Model model, Texture2D texture) : base(game, "star", position, model, texture)
        {
            m_Sound = game.Content.Load<SoundEffect>("Audio/StarGet");
            m_ID = ID;
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsAlive) 
                return; 

            RotateY(m_RadsPerSecond * (float)gameTime.ElapsedGameTime.TotalSeconds);
            base.Update(gameTime);
        }

        public override void OnTrigger()
        {
            float soundLength = (float)m_Sound.Duration.TotalSeconds;
            m_Game.PauseMovement(soundLength);
            m_Game.ClearStar(m_ID);
            m_Sound.Play();
            m_Game.DuckMusic(soundLength);
            // Destroying it at once stops further updates, so the star is collected a single time.
            Destroy();
        }
    }
}
