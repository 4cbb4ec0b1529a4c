/*
 * A fixed maze object that works out a 100 by 40 rectangle in X and Z around its spawn point; its
 * Update does nothing except return early once the object is no longer alive.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace HeightmapCollision
{
    /// <summary>
    /// Princess class. What money can't buy.
    /// </summary>
    class Princess : MazeObject
    {
        /// <summary>
        /// As elsewhere, the Y of each Vector2 stores a Z coordinate.
        /// </summary>
        private Vector2 areaMin = new Vector2(0f, 0f), areaMax = new Vector2(0f, 0f);
        public Princess(HeightmapCollisionGame game, string tag, Vector3 position, Model model, Texture2D texture)
            : base(game, tag, position, model, texture)
        {
            areaMin.X = position.X - 50f;
            areaMin.Y = position.Z - 20.0f;
            areaMax.X = position.X + 50f;
            areaMax.Y = position.Z + 20f;

        }

        public override void Update(GameTime gameTime)
        {
            if (!IsAlive)
                return;


        }
    }
}
