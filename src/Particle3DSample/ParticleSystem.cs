/*
 * Keeps a fixed array of MaxParticles quads and uses it as a ring. AddParticle writes the slot
 * after the last active one, Update moves firstActiveParticle forward as the oldest particles
 * expire, and Draw uploads the whole array and draws only the active range. Those two indices and
 * currentTime are the state these methods share. LateLoadContent must run before Update,
 * AddParticle or Draw, because settings and the arrays are null until then. SetCamera supplies the
 * matrices that Draw uses, which stay identity until it is called.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Particle3DSample
{
    /// <summary>
    /// Billboard particles of one kind, drawn as a game component. The particles live in a ring of
    /// ParticleVertex quads: new ones are added at its end and the oldest retire from its start
    /// once their Duration has passed. The shader moves, grows and fades each particle by its age.
    /// </summary>
    public class ParticleSystem : DrawableGameComponent
    {
        ContentManager content;
        string settingsName;
        ParticleSettings settings;
        Effect particleEffect;
        Texture2D texture;

        ParticleVertex[] particles;
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        /// <summary>
        /// Counted in particles, not vertices: particle n owns vertices n*4 to n*4+3.
        /// </summary>
        int firstActiveParticle;
        int activeParticleCount;

        /// <summary>
        /// Seconds since the system started. It is stored as each particle's birth time and passed
        /// to the shader, so a particle's age is currentTime minus its Time.
        /// </summary>
        float currentTime;
        Matrix view = Matrix.Identity;
        Matrix projection = Matrix.Identity;

        /// <summary>
        /// Static, so all particle systems draw from one generator.
        /// </summary>
        static Random random = new Random();

        public ParticleSystem(Game game, ContentManager content, string settingsName) : base(game)
        {
            this.content = content;
            this.settingsName = settingsName;
        }

        /// <summary>
        /// Loads the settings, texture and effect; called by the owner once the system has been
        /// added to the game.
        /// </summary>
        public void LateLoadContent()
        {
            settings = content.Load<ParticleSettings>(settingsName);
            texture = content.Load<Texture2D>(settings.TextureName);
            // The content manager returns one cached effect per asset name, so each system clones
            // it; otherwise one system's parameters would overwrite another's.
            particleEffect = content.Load<Effect>("Shaders/ParticleEffect").Clone();

            // Four vertices per particle, e.g. MaxParticles 100 gives 400 vertices. Corners are
            // set only here, and AddParticle later fills in the other fields.
            particles = new ParticleVertex[settings.MaxParticles * 4];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                particles[i * 4 + 0].Corner = new Short2(-1, -1);
                particles[i * 4 + 1].Corner = new Short2(1, -1);
                particles[i * 4 + 2].Corner = new Short2(1, 1);
                particles[i * 4 + 3].Corner = new Short2(-1, 1);
            }
            // Dynamic, because Draw rewrites it every frame.
            vertexBuffer = new DynamicVertexBuffer(GraphicsDevice, ParticleVertex.VertexDeclaration, particles.Length, BufferUsage.WriteOnly);

            // Two triangles per quad, as 0,1,2 and 0,2,3; e.g. particle 2 gets indices
            // 8,9,10,8,10,11. The 16-bit indices hold the largest vertex number, MaxParticles*4-1,
            // only for MaxParticles up to 16384.
            ushort[] indices = new ushort[settings.MaxParticles * 6];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }
            indexBuffer = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);

            EffectParameterCollection parameters = particleEffect.Parameters;
            // These values come from settings, so they are set once here. View, Projection and
            // CurrentTime change and are set in Draw.
            parameters["Duration"].SetValue(settings.Duration);
            parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
            parameters["Gravity"].SetValue(settings.Gravity);
            parameters["EndVelocity"].SetValue(settings.EndVelocity);
            parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
            parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());
            // Each Vector2 carries a minimum and a maximum, e.g. StartSize holds MinStartSize and
            // MaxStartSize.
            parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));
            parameters["Texture"].SetValue(texture);
        }

        protected override void UnloadContent()
        {
            // vertexBuffer stays null if LateLoadContent never ran, and then nothing was created
            // to dispose.
            if (vertexBuffer != null)
            {
                vertexBuffer.Dispose();
                indexBuffer.Dispose();
                particleEffect.Dispose();
            }
        }

        /// <summary>
        /// Ages the particles and retires those whose Duration has run out.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Particles are added in time order, so only the oldest needs checking. Its first
            // vertex holds its birth time. E.g. Duration 2, currentTime 5.1 and birth 3.0 give an
            // age of 2.1, so that particle retires.
            while (activeParticleCount > 0 && currentTime - particles[firstActiveParticle * 4].Time > settings.Duration)
            {
                // Wraps around the ring, e.g. with MaxParticles 100 index 99 moves to 0.
                firstActiveParticle = (firstActiveParticle + 1) % settings.MaxParticles;
                activeParticleCount--;
            }
        }

        /// <summary>
        /// Starts a particle at position, moving by the emitter's velocity (scaled by the settings)
        /// plus a random push. Nothing is added while the ring is full.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            if (activeParticleCount >= settings.MaxParticles)
                return;

            // Scales the emitter's velocity, then adds a random horizontal push at a random angle
            // in the X/Z plane, plus a random vertical speed.
            velocity *= settings.EmitterVelocitySensitivity;
            float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double horizontalAngle = random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
            velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            // Four random bytes, each 0 to 254, shared by all four corners, so each particle
            // carries one set of random values.
            Color randomValues = new Color((byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255));

            // The slot after the last active one, wrapped; e.g. first 98 and count 5 with
            // MaxParticles 100 give slot 3.
            int particle = (firstActiveParticle + activeParticleCount) % settings.MaxParticles;
            for (int i = 0; i < 4; i++)
            {
                particles[particle * 4 + i].Position = position;
                particles[particle * 4 + i].Velocity = velocity;
                particles[particle * 4 + i].Random = randomValues;
                particles[particle * 4 + i].Time = currentTime;
            }
            activeParticleCount++;
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        public override void Draw(GameTime gameTime)
        {
            if (activeParticleCount == 0)
                return;

            // Uploads every slot, including inactive ones, because the draw calls below select
            // only the active range.
            vertexBuffer.SetData(particles);
            GraphicsDevice.SetVertexBuffer(vertexBuffer);
            GraphicsDevice.Indices = indexBuffer;
            // Additive blending with no depth test lets particles add up without hiding each
            // other. These states are set back after drawing.
            GraphicsDevice.BlendState = BlendState.Additive;
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;

            particleEffect.Parameters["View"].SetValue(view);
            particleEffect.Parameters["Projection"].SetValue(projection);
            particleEffect.Parameters["CurrentTime"].SetValue(currentTime);
            particleEffect.CurrentTechnique.Passes[0].Apply();

            // The ring may wrap past its end: draw its two runs.
            int firstRun = Math.Min(activeParticleCount, settings.MaxParticles - firstActiveParticle);
            // Starts at six indices per particle with two triangles each. E.g. MaxParticles 100,
            // first 95 and count 10 draw particles 95 to 99 here and 0 to 4 in the call below.
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActiveParticle * 6, firstRun * 2);
            if (firstRun < activeParticleCount)
            {
                GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, (activeParticleCount - firstRun) * 2);
            }

            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    }
}
