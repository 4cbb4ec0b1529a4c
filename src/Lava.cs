/*
 * A lava pool whose area is a rectangle scaled from the bounding sphere of the model's first mesh.
 * It pushes back a player about to step in unless that player has unlocked Lava Boots. Each frame
 * Update tests the player's next position against the rectangle and calls OnTrigger. Draw only
 * sets parameters on the TexturesAndColors effect: it scrolls the UV offsets diagonally and makes
 * the glow swing between 1 and 1.5.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace HeightmapCollision
{
    /// <summary>
    /// Lava model. Can kill the player.
    /// But scrolls in cool ways!
    /// </summary>
    class Lava : MazeObject
    {

        /// <summary>
        /// Scroll offset, wrapped back into the 0 to 1 range.
        /// </summary>
        float lavaUVOffset;
        const float lavaScrollSpeed = 0.05f;
        const float glowSpeed = 0.1f;

        EffectParameter projectionParameter;
        EffectParameter viewParameter;
        EffectParameter worldParameter;
        EffectParameter modelTextureParameter;
        EffectParameter uOffsetParameter;
        EffectParameter vOffsetParameter;
        EffectParameter glowAmountParameter;
        float glowAmount = 1;
        float maxGlowAmount = 1.5f;
        bool glowUp = true;

        Vector2 areaMin = new Vector2(0f, 0f), areaMax = new Vector2(0f, 0f);
        public Lava(HeightmapCollisionGame game, Vector3 position, Model model, Texture2D texture, float scaleX, float scaleZ)
            : base(game, "Lava", position, model, texture)
        {
            m_TriggerRadius = 90.0f;
            CustomEffect = game.Content.Load<Effect>("Shaders/TexturesAndColors");
            worldParameter = CustomEffect.Parameters["world"];
            viewParameter = CustomEffect.Parameters["view"];
            projectionParameter = CustomEffect.Parameters["projection"];
            modelTextureParameter = CustomEffect.Parameters["modelTexture"];
            uOffsetParameter = CustomEffect.Parameters["uOffset"];
            vOffsetParameter = CustomEffect.Parameters["vOffset"];
            glowAmountParameter = CustomEffect.Parameters["glowAmount"];

            ScaleX = scaleX;
            ScaleZ = scaleZ;
            // The area is 70% of the scaled bounding radius. For example, radius 100, scaleX 2 and
            // scaleZ 1 at the origin give X in (-140, 140) and Z in (-70, 70).
            const float areaScaleDown = 0.7f;
            // Only the first mesh's bounding sphere is used.
            BoundingSphere boundingSphere = Model.Meshes[0].BoundingSphere;
            float scaleXAmt = ScaleX * areaScaleDown;
            float scaleZAmt = ScaleZ * areaScaleDown;
            areaMin.X = position.X - boundingSphere.Radius * scaleXAmt;
            areaMin.Y = position.Z - boundingSphere.Radius * scaleZAmt;
            areaMax.X = position.X + boundingSphere.Radius * scaleXAmt;
            areaMax.Y = position.Z + boundingSphere.Radius * scaleZAmt;
        }

        public override void OnTrigger()
        {
            // With the boots unlocked, lava never pushes the player.
            if (!m_Game.Player.UnlockedItem("Lava Boots"))
            {
                m_Game.Player.Bounce();
            }
        }


        public override void Update(GameTime gameTime)
        {
            if (!IsAlive)
                return;


            // Testing the next position stops the player before they enter the lava.
            Vector3 pos = m_Game.Player.NextPosition;
            bool bInBounds = (pos.X > areaMin.X && pos.X < areaMax.X && pos.Z > areaMin.Y && pos.Z < areaMax.Y);
            if (bInBounds)
            {
                OnTrigger();

            }

        }

        public override void Draw(GameTime gameTime)
        {
            worldParameter.SetValue(Matrix);
            projectionParameter.SetValue(HeightmapCollisionGame.Camera.Projection);
            viewParameter.SetValue(HeightmapCollisionGame.Camera.View);
            modelTextureParameter.SetValue(Texture);

            float elapsedInSec = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // At 0.05 per second, one full wrap takes 20 s.
            lavaUVOffset += lavaScrollSpeed * elapsedInSec;
            if (lavaUVOffset > 1)
            {
                lavaUVOffset -= 1.0f;
            }
            // The same negated offset on both axes makes the texture scroll diagonally.
            uOffsetParameter.SetValue(-lavaUVOffset);
            vOffsetParameter.SetValue(-lavaUVOffset);

            // At 0.1 per second, going from 1 to 1.5 takes 5 s, slower than the portal's glow.
            glowAmount += elapsedInSec * (glowUp ? glowSpeed : (-glowSpeed));
            if (glowAmount > maxGlowAmount || glowAmount < 1)
            {
                glowUp = !glowUp;
            }
            glowAmountParameter.SetValue(glowAmount);
        }
    }
}
