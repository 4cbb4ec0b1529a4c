/*
 * Draws a glow around the bright parts of a frame in four full-screen sprite passes. BeginDraw
 * must come before the scene is drawn so that the scene lands in sceneRenderTarget. Draw then
 * fills renderTarget1 with the bright pixels, blurs them across into renderTarget2 and down again
 * into renderTarget1, and mixes that blur with sceneRenderTarget onto the back buffer. LoadContent
 * creates all three targets from the back buffer's size and format, so it must run before either
 * call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BloomPostprocess
{
    /// <summary>
    /// Post-process bloom: BeginDraw sends the scene into a render target, and Draw extracts its
    /// bright parts, blurs them at half size and combines them with the scene onto the back buffer.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        SpriteBatch spriteBatch;

        Effect bloomExtractEffect;
        Effect bloomCombineEffect;
        Effect gaussianBlurEffect;

        RenderTarget2D sceneRenderTarget;
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;

        public BloomSettings Settings { get; set; }

        public BloomComponent(Game game) : base(game)
        {
            // Index 1 is the preset named Normal: threshold 0.5, blur 2, and both intensities and
            // saturations 1.
            Settings = BloomSettings.PresetSettings[1];
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            bloomExtractEffect = Game.Content.Load<Effect>("Shaders/BloomExtract");
            bloomCombineEffect = Game.Content.Load<Effect>("Shaders/BloomCombine");
            gaussianBlurEffect = Game.Content.Load<Effect>("Shaders/GaussianBlur");

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            // Matches the back buffer's format, depth and multisampling, so the scene draws here
            // just as it would to the screen.
            sceneRenderTarget = new RenderTarget2D(GraphicsDevice, width, height, false,
                pp.BackBufferFormat, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // Integer division gives half size, e.g. 1280x720 becomes 640x360, and the blur passes
            // work over that. These targets need no depth buffer.
            renderTarget1 = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, pp.BackBufferFormat, DepthFormat.None);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, pp.BackBufferFormat, DepthFormat.None);
        }

        protected override void UnloadContent()
        {
            sceneRenderTarget.Dispose();
            renderTarget1.Dispose();
            renderTarget2.Dispose();
        }

        /// <summary>
        /// Call before drawing the scene, so that it is drawn into the bloom's render target.
        /// </summary>
        public void BeginDraw()
        {
            // The framework skips Draw for a component that is not Visible, so in that case the
            // scene goes straight to the back buffer.
            if (Visible)
            {
                GraphicsDevice.SetRenderTarget(sceneRenderTarget);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // SpriteBatch.Begin sets only sampler slot 0, so slot 1 gets linear filtering and
            // clamped edges here.
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);
            DrawFullscreenQuad(sceneRenderTarget, renderTarget1, bloomExtractEffect);

            gaussianBlurEffect.Parameters["BlurAmount"].SetValue(Settings.BlurAmount);
            // One texel across the half-size target, e.g. 1/640 for a target 640 wide. The
            // vertical pass also uses renderTarget1's size, because both bloom targets are the
            // same size.
            gaussianBlurEffect.Parameters["BlurStep"].SetValue(new Vector2(1f / renderTarget1.Width, 0));
            DrawFullscreenQuad(renderTarget1, renderTarget2, gaussianBlurEffect);

            gaussianBlurEffect.Parameters["BlurStep"].SetValue(new Vector2(0, 1f / renderTarget1.Height));
            DrawFullscreenQuad(renderTarget2, renderTarget1, gaussianBlurEffect);

            // Returns to the back buffer, so the combine pass draws to the screen.
            GraphicsDevice.SetRenderTarget(null);
            EffectParameterCollection parameters = bloomCombineEffect.Parameters;
            parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);
            parameters["BaseTexture"].SetValue(sceneRenderTarget);

            Viewport viewport = GraphicsDevice.Viewport;
            // Stretches the half-size blur over the whole viewport, while the effect reads the
            // full-size scene from BaseTexture.
            DrawFullscreenQuad(renderTarget1, viewport.Width, viewport.Height, bloomCombineEffect);
        }

        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(renderTarget);
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect);
        }

        void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect)
        {
            // Immediate mode applies the effect as the sprite draws. Opaque blending overwrites
            // the target instead of mixing with what it held.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null, effect);
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }
    }
}
