/*
 * A level entrance that loads the level named by its tag. An uncleared portal loads it as soon as
 * OnTrigger fires. A cleared one ignores the trigger: within the trigger radius it shows a prompt,
 * asks for the load when A or X is down, and passes that level's star counts to the game. Draw
 * only sets parameters on the TexturesAndColors effect: green ambient when cleared, red when not,
 * zero UV offsets, and a glow that swings between 1 and 1.5.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace HeightmapCollision
{
    public class Portal : MazeObject
    {
        /// <summary>
        /// Name of the level to load; the constructor sets it to the tag.
        /// </summary>
        protected string m_TargetLevel = "";
        protected float m_RotationSpeed = 45.0f;
        protected float m_Radius = 25.0f;
        protected float m_Rate = 80f;
        protected bool m_Cleared;

        const float glowSpeed = 0.75f;
        float glowAmount = 1;
        bool glowUp = true;
        const float maxGlowAmount = 1.5f;

        EffectParameter projectionParameter;
        EffectParameter viewParameter;
        EffectParameter worldParameter;
        EffectParameter ambientColorParameter;
        EffectParameter modelTextureParameter;
        EffectParameter glowAmountParameter;
        EffectParameter uOffsetParameter;
        EffectParameter vOffsetParameter;

        public Portal(HeightmapCollisionGame game, Vector3 position, string tag, Model model, Texture2D texture)
            : base(game, tag, position, model, texture)
        {
            // Whether the level is cleared is read once, at construction.
            m_Cleared = game.IsLevelCleared(tag);
            m_TargetLevel = tag;
            CustomEffect = game.Content.Load<Effect>("Shaders/TexturesAndColors");
            // Effect parameters are looked up once here and reused on every Draw.
            worldParameter = CustomEffect.Parameters["world"];
            viewParameter = CustomEffect.Parameters["view"];
            projectionParameter = CustomEffect.Parameters["projection"];
            ambientColorParameter = CustomEffect.Parameters["ambientColor"];
            modelTextureParameter = CustomEffect.Parameters["modelTexture"];
            glowAmountParameter = CustomEffect.Parameters["glowAmount"];
            uOffsetParameter = CustomEffect.Parameters["uOffset"];
            vOffsetParameter = CustomEffect.Parameters["vOffset"];
            
            
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsAlive)
                return;

            if (m_Cleared)
            {
                float dist = Vector3.Distance(Position, m_Game.Player.Position);
                // A plain distance check, so the prompt area is a sphere around the portal.
                if (dist < m_TriggerRadius)
                {
                    {
                        m_Game.TipString = "                         Press |[A]| to enter level";
                        // Either button being down asks for the load, on every frame it stays
                        // down.
                        if (HeightmapCollisionGame.m_Controller.A.IsDown() ||
                            HeightmapCollisionGame.m_Controller.X.IsDown())
                        {
                            m_Game.RequestLevelLoad(m_TargetLevel);
                        }
                    }

                    int numTotal;
                    int numFound;

                    // The counts are copied only when GetStarInfo succeeds; otherwise the game
                    // keeps its previous values.
                    if (m_Game.GetStarInfo(m_TargetLevel, out numFound, out numTotal))
                    {
                        m_Game.m_StarInfoNumPossible = numTotal;
                        m_Game.m_StarInfoNumFound = numFound;
                    }
                }
            }
            else
            {
                base.Update(gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            worldParameter.SetValue(Matrix);
            projectionParameter.SetValue(HeightmapCollisionGame.Camera.Projection);
            viewParameter.SetValue(HeightmapCollisionGame.Camera.View);
            modelTextureParameter.SetValue(Texture);


            if (m_Cleared)
            {
                ambientColorParameter.SetValue(new Vector4(0.0f, 0.25f, 0.0f, 1.0f));
            }
            else
            {
                ambientColorParameter.SetValue(new Vector4(0.25f, 0.0f, 0.0f, 1.0f));
            }
            uOffsetParameter.SetValue(0f);
            vOffsetParameter.SetValue(0f);

            float elapsedInSec = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // At 0.75 per second, going from 1 to 1.5 takes about 0.67 s.
            glowAmount += elapsedInSec * (glowUp ? glowSpeed : (-glowSpeed));
            // Direction flips only after a bound is crossed, so the value can pass a bound by up
            // to one frame's step.
            if (glowAmount > maxGlowAmount || glowAmount < 1)
            {
                glowUp = !glowUp;
            }
            glowAmountParameter.SetValue(glowAmount);
        }

        public override void OnTrigger()
        {
            // Only uncleared portals load on trigger.
            if (!m_Cleared)
            {
                m_Game.RequestLevelLoad(m_TargetLevel);
            }
        }

        public override void Destroy()
        {
            base.Destroy();
        }
    }
}
