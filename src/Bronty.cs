/*
 * A monster that blocks a fixed rectangle around its spawn point and pushes the player back unless
 * the player holds an item whose tag matches its own. Each frame Update tests the player's next
 * position against that rectangle and calls OnTrigger. A matching item is used up, and
 * BeginShatter starts a timed shatter; Draw passes its progress to the model's effect through
 * SetupEffect. When the shatter amount reaches its cap, the monster destroys itself and starts the
 * game's ending sequence. Until then it plays one of two growls at random intervals.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace HeightmapCollision
{
    /// <summary>
    /// Enemy class. And by "enemy", I mean the guy you have to avoid.
    /// </summary>
    class Bronty : MazeObject
    {
        /// <summary>
        /// One generator shared by every instance; it picks both the growl intervals and which
        /// growl plays.
        /// </summary>
        private static Random random = new Random();

        // How much stronger the geometry will push out per shatter amount.
        private const float translationRate = 10f;

        // Radians per second to rotate the geometry. Just for kicks.
        private const float rotationRate = 9.4247780f; // PI * 2 * 1.5

        // How long it takes for the geometry to spread out. 
        private const float duration = 2f;

        private const float shatterDuration = 2f;
        /// <summary>
        /// Growl interval bounds in seconds. Random.Next excludes its upper bound, so intervals are
        /// whole numbers from 8 to 34.
        /// </summary>
        private const int growlTimeMin = 8;
        private const int growlTimeMax = 35;
        private SoundEffect m_ShatterSound;
        private SoundEffect m_BounceSound;
        private SoundEffect[] m_GrowlSound = new SoundEffect[2];
        /// <summary>
        /// Seconds left before another bounce sound may start. This stops repeated bounces from
        /// stacking overlapping sounds.
        /// </summary>
        private float m_CurBounceSoundTimer = 0f;
        /// <summary>
        /// Seconds of shatter so far, kept between 0 and duration. It scales the translation,
        /// rotation and time effect parameters.
        /// </summary>
        private float m_CurShatterAmount = 0f;
        private bool m_IsShattering = false;
        private float m_CurGrowlTimer = 0f;

        /// <summary>
        /// Trigger rectangle in the XZ plane; the Y component of each Vector2 holds a Z coordinate.
        /// </summary>
        private Vector2 areaMin = new Vector2(0f, 0f), areaMax = new Vector2(0f, 0f);


        public Bronty(HeightmapCollisionGame game, string tag, Vector3 position, Model model, Texture2D texture)
            : base(game, tag, position, model, texture)
        {
            // The rectangle is 400 wide in X and 150 deep in Z. For example, a spawn at X 0, Z 500
            // gives X in (-200, 200) and Z in (425, 575). It stays fixed after construction even
            // though Update moves the model along X.
            areaMin.X = position.X - 200.0f;
            areaMin.Y = position.Z - 75.0f;
            areaMax.X = position.X + 200.0f;
            areaMax.Y = position.Z + 75.0f;
            // Twice PiOver2 is Pi, a half turn.
            RotationY = MathHelper.PiOver2 * 2.0f;
            CustomDrawOnly = true;

            m_ShatterSound = game.Content.Load<SoundEffect>("Audio/Shatter");
            m_GrowlSound[0] = game.Content.Load<SoundEffect>("Audio/BrontyGrowl1");
            m_GrowlSound[1] = game.Content.Load<SoundEffect>("Audio/BrontyGrowl2");
            m_BounceSound = game.Content.Load<SoundEffect>("Audio/Bounce");
            // The first growl comes after a random whole-second delay.
            m_CurGrowlTimer = random.Next(growlTimeMin, growlTimeMax);
        }


        /// <summary>
        /// Keeps track of our shatter amount
        /// ends the game if we are done shattering.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // A destroyed monster neither growls, moves nor triggers.
            if (!IsAlive)
                return;

            float elapsedInSec = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (m_CurBounceSoundTimer > 0f)
            {
                m_CurBounceSoundTimer = m_CurBounceSoundTimer - elapsedInSec;
            }
            // If we are shattering, keep track of when to
            // end the game.
            if (m_IsShattering)
            {
                // The player is held still for the whole shatter.
                m_Game.Player.Stop();
                // Clamping lets the equality test below hit duration exactly: 1.99 plus a 0.0167
                // frame gives 2.0067, which clamps to 2.
                m_CurShatterAmount = Math.Min(duration, m_CurShatterAmount + elapsedInSec);

                if (m_CurShatterAmount == duration)
                {
                    // Returning here skips the movement and trigger check once the monster is
                    // gone.
                    Destroy();
                    m_Game.BeginEndingSequence();
                    return;
                }
            }
            else
            {
                // Subtracts the frame time and tests for expiry in one expression.
                if ((m_CurGrowlTimer = m_CurGrowlTimer - elapsedInSec) < 0)
                {
                    // Gives 0 to 9: values 0 to 6 play the first growl (70%), and 7 to 9 play the
                    // second (30%).
                    int sound = random.Next(0, 10);
                    if (sound < 7)
                    {
                        m_GrowlSound[0].Play();
                    }
                    else
                    {
                        m_GrowlSound[1].Play();
                    }
                    m_CurGrowlTimer = random.Next(growlTimeMin, growlTimeMax);
                }
            }

            // Handle our movement - NOTE: We are only moving constantly on the x axis.

            Position = new Vector3(MathHelper.Clamp(m_Game.Player.Position.X, -120.0f, 100.0f), Position.Y, Position.Z);
            // The model's X has just been set to follow the player's X, clamped to -120..100 (a
            // player at 150 puts it at 100). The contact test uses where the player is about to
            // move, so the push happens before the player enters.
            Vector3 pos = m_Game.Player.NextPosition;
            // The comparisons are strict, so a position exactly on an edge counts as outside.
            bool bInBounds = (pos.X > areaMin.X && pos.X < areaMax.X && pos.Z > areaMin.Y && pos.Z < areaMax.Y);
            if (bInBounds)
            {
                // Runs every frame the player is inside, which is why the bounce sound is
                // rate-limited.
                OnTrigger();

            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Each part's effect is set up before its mesh is drawn.
            Matrix[] transforms = new Matrix[Model.Bones.Count];
            Model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    SetupEffect(transforms, mesh, part);
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// When we run into this guy... not good
        /// </summary>
        public override void OnTrigger()
        {
            // Only a held item with the same tag as this monster shatters it.
            if (m_Game.Player.HeldItem != null && m_Game.Player.HeldItem.Tag == Tag)
            {
                m_Game.FadeMusic(0f);
                m_Game.Player.HeldItem.Destroy();
                // The item is cleared before shattering starts. Later contacts take the else
                // branch, which does nothing while shattering.
                m_Game.Player.HeldItem = null;
                BeginShatter();
            }
            else
            {
                if (!m_IsShattering)
                {
                    // Bounce strength is 8 times the player's speed boost.
                    m_Game.Player.Bounce(8f * m_Game.Player.SpeedBoost);
                    if (m_CurBounceSoundTimer <= 0f)
                    {
                        m_BounceSound.Play();
                        // The next bounce sound may start after 85% of the clip's length; a 0.4 s
                        // clip gives 0.34 s.
                        m_CurBounceSoundTimer = (float)m_BounceSound.Duration.TotalSeconds * 0.85f;
                    }
                }
            }
            
        }

        // When we run into him, start our shatter effect.
        // (through keeping track of times, etc)
        void BeginShatter()
        {
            m_ShatterSound.Play();
            // Update picks up this flag from the next frame on.
            m_IsShattering = true;
        }

        // Setup custom shader for shatter.
        void SetupEffect(Matrix[] transforms, ModelMesh mesh, ModelMeshPart part)
        {
            Matrix transform = Matrix;         
            Effect effect = part.Effect;
            effect.Parameters["modelTexture"].SetValue(Texture);
            // Halfway through, at 1 s, TranslationAmount is 10 and RotationAmount is about 9.42
            // radians.
            effect.Parameters["TranslationAmount"].SetValue(translationRate * m_CurShatterAmount);
            effect.Parameters["RotationAmount"].SetValue(rotationRate * m_CurShatterAmount);
            effect.Parameters["time"].SetValue(m_CurShatterAmount);
            // World, view and projection are multiplied in that order, following XNA's row-vector
            // convention.
            effect.Parameters["WorldViewProjection"].SetValue(transform * HeightmapCollisionGame.Camera.View * HeightmapCollisionGame.Camera.Projection);
            effect.Parameters["World"].SetValue(transform);
            effect.Parameters["eyePosition"].SetValue(HeightmapCollisionGame.Camera.Position);
            // The light sits at the camera, the same point as the eye.
            effect.Parameters["lightPosition"].SetValue(HeightmapCollisionGame.Camera.Position);
            effect.Parameters["ambientColor"].SetValue(Color.DarkGray.ToVector4());
            effect.Parameters["diffuseColor"].SetValue(Color.White.ToVector4());
            effect.Parameters["specularColor"].SetValue(Color.White.ToVector4());
            effect.Parameters["specularPower"].SetValue(50);
        }
    }
}
