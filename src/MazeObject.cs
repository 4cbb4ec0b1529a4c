/*
 * Base class for objects placed in a level: it holds position, rotation, scale, colour, model and
 * texture. Its Update tracks the player's distance, switching drawing on within a fixed range and
 * calling OnTrigger once each time the player enters the trigger radius. Subclasses override
 * Update, OnTrigger and Destroy, and call the base Update to keep this tracking running.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace HeightmapCollision
{
    public class MazeObject
    {
        protected HeightmapCollisionGame m_Game;

        public bool IsAlive { get; set; }
        public bool ShouldDraw { get; set; }
        public string Tag { get; set; }
        /// <summary>
        /// Objects farther than this from the player get ShouldDraw set to false.
        /// </summary>
        private const float DrawRadius = 1150f;
        public Model Model { get; set; }
        public Effect CustomEffect { get; set; }
        public Texture2D Texture { get; set; }
        public Vector3 Position { get; set; }
        public float RotationY { get; set; }
        public float RotationX { get; set; }
        public float ScaleX { get; set; }
        public float ScaleZ { get; set; }
        public Color Color { get; set; }

        public Matrix Matrix
        {
            get
            {
                // Scales first, then tilts about X, turns about Y, and finally moves to Position,
                // so both rotations happen around the object's own origin.
                return Matrix.CreateScale(ScaleX, 1, ScaleZ) * Matrix.CreateRotationX(RotationX) * Matrix.CreateRotationY(RotationY) * Matrix.CreateTranslation(Position);
            }
        }

        protected float m_TriggerRadius = 30f;
        protected bool m_WasWithinRadius;

        protected static Effect m_DefaultEffect;
        public bool CustomDrawOnly;

        public MazeObject(HeightmapCollisionGame game, string tag, Vector3 position, Model model, Texture2D texture)
        {
            m_Game = game;
            Tag = tag;

            Position = position;
            RotationX = 0f;
            RotationY = 0f;
            ScaleX = 1f;
            ScaleZ = 1f;
            Model = model;
            Texture = texture;
            IsAlive = true;
            Color = Color.White;
            ShouldDraw = true;
        }

        public virtual void Update(GameTime gameTime)
        {
            if (!IsAlive) 
                return;

            float dist = Vector3.Distance(Position, m_Game.Player.Position);
            // Fires on the frame the player crosses into the radius, not on every frame spent
            // inside it; leaving and coming back fires it again.
            if (dist < m_TriggerRadius && !m_WasWithinRadius)
            {
                OnTrigger();
            }
            ShouldDraw = (dist < DrawRadius);
            m_WasWithinRadius = (dist < m_TriggerRadius);
        }

        public virtual void Draw(GameTime gameTime)
        {
           
        }

        public virtual void OnTrigger()
        { 
        }

        public virtual void Destroy()
        {
            IsAlive = false;
        }

        public virtual void NotifyBeingDropped()
        {
        }

        protected void RotateY(float amount)
        {
            RotationY += amount;
            // Only wraps past 2π; a negative amount leaves the angle below zero without wrapping.
            if (RotationY > 2 * MathHelper.Pi)
            {
                RotationY -= 2 * MathHelper.Pi;
            }
        }
    }
}
