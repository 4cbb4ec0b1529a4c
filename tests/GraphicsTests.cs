/*
 * Checks the game's shaders, its bloom, its particle systems and its credits from inside a running
 * game. Each fact hands a static iterator to GameDriver.Run. Every yield returns control to the
 * driver, and the code after it runs only when the driver resumes the iterator, so game objects
 * are read only after the game has run. Render draws one callback into a fresh 64 by 64 off-screen
 * target and returns its pixels. The tests then compare single pixels or count the non-black ones.
 * DrawModel and the shared View and Projection matrices feed those renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using BloomPostprocess;
using HeightmapCollision;
using Particle3DSample;

namespace HeightmapCollision.Tests
{
    /// <summary>
    /// The effects, the bloom, the particles and the credits, inside the running game once its
    /// content has loaded.
    /// </summary>
    public class GraphicsTests
    {
        /// <summary>
        /// Puts the camera 60 units out on +Z, looking at the origin, so a model centred there
        /// lands in the middle of each render.
        /// </summary>
        static readonly Matrix View = Matrix.CreateLookAt(new Vector3(0, 0, 60), Vector3.Zero, Vector3.Up);
        /// <summary>
        /// An aspect ratio of 1 matches the square target Render uses. A near plane of 1 and a far
        /// plane of 200 keep the origin, 60 units away, inside the depth range.
        /// </summary>
        static readonly Matrix Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 1, 200);

        /// <summary>
        /// Draws the callback with fixed opaque, depth-tested and unculled states and returns all
        /// 4096 pixels in row-major order, so pixel (x, y) is at index y * 64 + x.
        /// </summary>
        static Color[] Render(GraphicsDevice device, Action draw)
        {
            // The 24-bit depth buffer gives DepthStencilState.Default something to test against.
            // The using block disposes the target once its pixels are copied out.
            using (RenderTarget2D target = new RenderTarget2D(device, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                device.SetRenderTarget(target);
                // Clearing to black makes every undrawn pixel equal Color.Black, which the
                // coverage counts and the off-model checks rely on.
                device.Clear(Color.Black);
                device.DepthStencilState = DepthStencilState.Default;
                device.BlendState = BlendState.Opaque;
                // CullNone draws faces of either winding, so the result does not depend on how a
                // model's triangles are ordered.
                device.RasterizerState = RasterizerState.CullNone;
                draw();
                // The target is unset before GetData, because XNA does not read back a render
                // target that is still set on the device.
                device.SetRenderTarget(null);
                Color[] pixels = new Color[64 * 64];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>
        /// Puts the given effect on every part of every mesh before each mesh draws. The assignment
        /// stays on the model, so later draws of the same model use this effect too.
        /// </summary>
        static void DrawModel(Model model, Effect effect)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = effect;
                mesh.Draw();
            }
        }

        [Fact]
        public void EachEffectLoadsAndDrawsWithItsParameters()
        {
            GameDriver.Run(Effects);
        }

        static IEnumerable<object> Effects(GameDriver d)
        {
            // This first yield hands control to the driver before any game state is read.
            yield return 1;
            HeightmapCollisionGame game = d.Game;
            GraphicsDevice device = game.GraphicsDevice;
            Texture2D white = game.Content.Load<Texture2D>("Textures/lava");

            // The portals' and lava's effect: the texture tinted by the ambient colour, brightened
            // by the glow.
            Effect textured = game.Content.Load<Effect>("Shaders/TexturesAndColors");
            Model portal = game.Content.Load<Model>("portal");
            textured.Parameters["world"].SetValue(Matrix.Identity);
            textured.Parameters["view"].SetValue(View);
            textured.Parameters["projection"].SetValue(Projection);
            textured.Parameters["modelTexture"].SetValue(white);
            textured.Parameters["uOffset"].SetValue(0.5f);
            textured.Parameters["vOffset"].SetValue(0.25f);
            textured.Parameters["ambientColor"].SetValue(new Vector4(0.25f, 0, 0, 1));
            textured.Parameters["glowAmount"].SetValue(0f);
            // Index 32 * 64 + 32 = 2080 is column 32 of row 32, the centre of the target, where
            // the portal covers the view.
            Color dim = Render(device, () => DrawModel(portal, textured))[32 * 64 + 32];
            textured.Parameters["glowAmount"].SetValue(1f);
            // The same draw with only glowAmount raised from 0 to 1, so the two centre pixels
            // differ by the glow alone.
            Color bright = Render(device, () => DrawModel(portal, textured))[32 * 64 + 32];
            Assert.Equal(new Color(159, 128, 128), dim);
            Assert.Equal(Color.White, bright);
            // Off the model nothing is drawn.
            Assert.Equal(Color.Black, Render(device, () => DrawModel(portal, textured))[0]);

            // The monster's shatter effect, which its model processor puts on its parts.
            Model bronty = game.Content.Load<Model>("bronty");
            // Takes the effect already on the bronty's first part instead of loading one.
            // DrawModel then writes that same effect back onto all of the model's parts.
            Effect shatter = bronty.Meshes[0].MeshParts[0].Effect;
            shatter.Parameters["modelTexture"].SetValue(white);
            shatter.Parameters["TranslationAmount"].SetValue(0f);
            shatter.Parameters["RotationAmount"].SetValue(0f);
            shatter.Parameters["time"].SetValue(0f);
            // With World left as identity, View * Projection is the whole world-view-projection
            // product in XNA's row-vector order.
            shatter.Parameters["WorldViewProjection"].SetValue(View * Projection);
            shatter.Parameters["World"].SetValue(Matrix.Identity);
            // The eye and the light both sit at the camera position used by View.
            shatter.Parameters["eyePosition"].SetValue(new Vector3(0, 0, 60));
            shatter.Parameters["lightPosition"].SetValue(new Vector3(0, 0, 60));
            shatter.Parameters["ambientColor"].SetValue(Color.DarkGray.ToVector4());
            shatter.Parameters["diffuseColor"].SetValue(Color.White.ToVector4());
            shatter.Parameters["specularColor"].SetValue(Color.White.ToVector4());
            shatter.Parameters["specularPower"].SetValue(50);
            Color[] whole = Render(device, () => DrawModel(bronty, shatter));
            Assert.Equal(Color.White, whole[32 * 64 + 32]);
            // Shattered, its faces are pushed out along their normals, past the cube's edge.
            int covered = whole.Count(c => c != Color.Black);
            shatter.Parameters["TranslationAmount"].SetValue(10f);
            Assert.True(Render(device, () => DrawModel(bronty, shatter)).Count(c => c != Color.Black) > covered);
        }

        [Fact]
        public void BloomMakesABrightSceneGlowAndLeavesADarkOne()
        {
            GameDriver.Run(Bloom);
        }

        static IEnumerable<object> Bloom(GameDriver d)
        {
            // Until the window has taken the game's size, the back buffer is smaller.
            yield return 1.0;
            // Width and height are read only after the first yield, because the back buffer is
            // smaller before it. The pixel array below must match the back buffer's size exactly
            // for GetBackBufferData.
            HeightmapCollisionGame game = d.Game;
            GraphicsDevice device = game.GraphicsDevice;
            BloomComponent bloom = d.Get<BloomComponent>("bloom");
            SpriteBatch batch = new SpriteBatch(device);
            Texture2D white = game.Content.Load<Texture2D>("Textures/lava");
            int width = device.PresentationParameters.BackBufferWidth;
            int height = device.PresentationParameters.BackBufferHeight;

            // Renders one frame through the bloom. BeginDraw comes before the scene and Draw after
            // it, so only what is drawn in between is bloomed onto the back buffer, which is then
            // read back. With lit false, only the black clear is drawn.
            Func<bool, Color[]> bloomed = lit =>
            {
                bloom.BeginDraw();
                device.Clear(Color.Black);
                if (lit)
                {
                    batch.Begin();
                    // A 100 by 100 square centred on the back buffer. It spans from width / 2 - 50
                    // to width / 2 + 49 across.
                    batch.Draw(white, new Rectangle(width / 2 - 50, height / 2 - 50, 100, 100), Color.White);
                    batch.End();
                }
                bloom.Draw(new GameTime());
                Color[] pixels = new Color[width * height];
                device.GetBackBufferData(pixels);
                return pixels;
            };

            // A black scene has to stay black everywhere: the bloom adds nothing where nothing is
            // bright.
            Assert.All(bloomed(false), c => Assert.Equal(Color.Black, c));
            Color[] glowing = bloomed(true);
            // Just outside the bright square, the scene was black.
            Color edge = glowing[(height / 2) * width + width / 2 + 55];
            Assert.True(edge.R > 10, "no glow: " + edge);
            // Index 0, the top-left corner, lies far enough from the square that the glow does not
            // reach it.
            Assert.Equal(Color.Black, glowing[0]);
        }

        [Fact]
        public void ParticlesAreEmittedAgeAndRetireAndTheEmitterReleasesItsSystem()
        {
            GameDriver.Run(Particles);
        }

        static IEnumerable<object> Particles(GameDriver d)
        {
            yield return 1;
            HeightmapCollisionGame game = d.Game;
            ParticleSystem system = new ParticleSystem(game, game.Content, "FireWork_Explode");
            game.Components.Add(system);
            system.LateLoadContent();
            // The system is in Components, so the emitter's release can be checked later. Disabled
            // and hidden, it is neither updated nor drawn by the game loop, so the test drives its
            // Update and Draw by hand in half-second frames.
            system.Enabled = false;
            system.Visible = false;
            // The camera is 300 units out with a far plane of 1000, so the burst at the origin is
            // in view.
            system.SetCamera(Matrix.CreateLookAt(new Vector3(0, 0, 300), Vector3.Zero, Vector3.Up), Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 1, 1000));
            ParticleEmitter emitter = new ParticleEmitter(system, 100, Vector3.Zero);
            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5));

            // A burst, as a firework makes one: five seconds' worth at once.
            emitter.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(5)), Vector3.Zero);
            system.Update(frame);
            // After one half-second update, at least one non-black pixel shows that the burst
            // produced particles.
            Assert.Contains(Render(game.GraphicsDevice, () => system.Draw(frame)), c => c != Color.Black);

            // Past the settings' Duration of three seconds every particle has retired.
            for (int i = 0; i < 6; i++)
                system.Update(frame);
            // Six more half-second updates make 3.5 s since the burst, half a second past the
            // Duration, so the render must be entirely black.
            Assert.All(Render(game.GraphicsDevice, () => system.Draw(frame)), c => Assert.Equal(Color.Black, c));

            // Destroying the emitter must also take its system out of the game's components.
            emitter.Destroy();
            Assert.DoesNotContain(system, game.Components);

            // Fireworks destroyed while a rocket still rises, as when the credits end, release
            // both its systems.
            FireworkManager fireworks = new FireworkManager(game, 10, 50);
            // The emitter's system is already gone, so the two ParticleSystem components counted
            // after this 0.6 s update belong to the fireworks, and Destroy must remove both.
            fireworks.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.6)));
            Assert.Equal(2, game.Components.Count(c => c is ParticleSystem));
            fireworks.Destroy();
            Assert.DoesNotContain(game.Components, c => c is ParticleSystem);
        }

        [Fact]
        public void TheCreditsEndOnAButtonOnlyAfterTheLastGroup()
        {
            GameDriver.Run(Credits);
        }

        static IEnumerable<object> Credits(GameDriver d)
        {
            yield return 1;
            HeightmapCollisionGame game = d.Game;
            // A fresh MazeCredits with the game's HUD font, updated by hand below rather than by
            // the game.
            MazeCredits credits = new MazeCredits(game, game.m_HudFont);
            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
            // The game does not read the pad while it waits for Start, so A stays down.
            HeightmapCollisionGame.m_Controller.A.SetState(EldaZa.Controller.eState.Down);
            double seconds = 0;
            // Runs until the game starts a notification or 120 simulated seconds pass, so the loop
            // stops after 7200 updates even if the credits never end. seconds then holds how long
            // the credits ran with A down.
            while (!game.IsNotifying && seconds < 120)
            {
                credits.Update(frame);
                seconds += 1 / 60.0;
            }
            // Three seconds' wait, then six groups of 1, 2 or 3 names, 2.5 s each, with
            // one-second fades between names and groups.
            Assert.InRange(seconds, 45, 50);
        }
    }
}
