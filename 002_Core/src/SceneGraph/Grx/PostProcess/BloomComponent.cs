using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Core.MathEx;

namespace Core.SceneGraph.Grx.PostProcess
{
    /// <summary>
    /// Four-pass bloom: bright-pass extract, horizontal blur, vertical blur, then combine with the
    /// source buffer onto the back buffer.
    /// </summary>
    public class BloomComponent
    {
        /// <summary>
        /// Defines the intermediate buffer settings in the bloom algorithm.
        /// </summary>
        public enum IntermediateBuffer
        {
            /// <summary>
            /// The Blur examine passes have not yet been applied.
            /// </summary>
            PreBloom,
            /// <summary>
            /// The first blur passes have been applied (we're drawing our shapes to the Gaussian blur pass 1 texture).
            /// </summary>
            BlurredHorizontally,
            /// <summary>
            /// The full Gaussian blur has been completed.
            /// </summary>
            BlurredBothWays,
            /// <summary>
            /// The final bloom has been constructed.
            /// </summary>
            FinalResult,
        }

        /// <summary>
        /// Sizes the weight and offset arrays; it has to be at least the SampleWeights element
        /// count in the blur shader, or the loop writes past the end.
        /// </summary>
        private static int SampleCount = 15;

        private float[] _sampleWeights = new float[SampleCount];
        private Vector2[] _sampleOffsets = new Vector2[SampleCount];

        private bool _bVisible;
        private int _idxCurrent;
        private int _idxNext;
        private float _fFactorInterpolate;
        
        /// <summary>
        /// Passed unchanged to the combine shader every frame.
        /// </summary>
        private float _fGammaCorrection = 1.0f;

        GraphicsDevice _gdevice;
        ContentManager content;

        SpriteBatch spriteBatch;
        Effect bloomExtractEffect;
        Effect bloomCombineEffect;
        Effect gaussianBlurEffect;
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;

        BloomSettings settings = new BloomSettings();
        IntermediateBuffer showBuffer = IntermediateBuffer.FinalResult;
        /// <summary>
        /// The preset NextBloomEffect moves to; it also becomes the pair Draw blends.
        /// </summary>
        int bloomSettingsIndex = 0;

        #region properties

        public BloomSettings Settings { get { return settings; } }
        public IntermediateBuffer ShowBuffer { get { return showBuffer; } set { showBuffer = value; } }
        #endregion

        /// <summary>
        /// Current and next presets both start at 0 with factor 0, so the first Draw uses preset 0
        /// unblended.
        /// </summary>
        public BloomComponent(GraphicsDevice gdevice, ContentManager content)
        {
            _gdevice = gdevice;
            bloomSettingsIndex = 0;
            _idxCurrent = bloomSettingsIndex;
            _idxNext = bloomSettingsIndex;
            _fFactorInterpolate = 0.0f;
            _bVisible = true;

            this.content = content;
        }
        public float GammaCorrection { get { return _fGammaCorrection; } set { _fGammaCorrection = value; } }
        /// <summary>
        /// Loads your graphical content.
        /// </summary>
        public void LoadContent()
        {
            // LoadContent has to run before Draw, and again after UnloadContent, because the
            // targets are created here.
            spriteBatch = new SpriteBatch(_gdevice);

            bloomExtractEffect = content.Load<Effect>("shaders/bloom/bloomextract");
            bloomCombineEffect = content.Load<Effect>("shaders/bloom/bloomcombine");
            gaussianBlurEffect = content.Load<Effect>("shaders/bloom/gaussianblur");

            // Look up the resolution and format of our main backbuffer.
            PresentationParameters pp = _gdevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            int nMultiSample = pp.MultiSampleCount;
            SurfaceFormat format = pp.BackBufferFormat;

        
            // Create two rendertargets for the bloom processing. These are a quarter of the
            // size of the backbuffer, in order to minimize fillrate costs. Reducing
            // the resolution in this way doesn't hurt quality, because we are going
            // to be blurring the bloom images in any case.
            width /= 4;
            // Integer division, e.g. 1280x720 gives 320x180 bloom targets; both targets share this
            // size, which the blur offsets rely on.
            height /= 4;

        
            // DiscardContents is enough because each pass rewrites its whole target before
            // anything reads it.
            renderTarget1 = new RenderTarget2D(_gdevice, width, height, false, format, DepthFormat.None, nMultiSample, RenderTargetUsage.DiscardContents);
            renderTarget2 = new RenderTarget2D(_gdevice, width, height, false, format, DepthFormat.None, nMultiSample, RenderTargetUsage.DiscardContents);
        }
        /// <summary>
        /// client - called during standard unloading
        /// </summary>
        public void UnloadContent()
        {
            renderTarget1.Dispose();
            renderTarget2.Dispose();
        }
 
        /// <summary>
        /// Draws the state's scene through the bloom algorithm into the current render target.
        /// </summary>
        public void Draw(RenderTarget2D buffer )
        {
            // While Visible is false nothing is drawn, and the source buffer is not copied to the
            // back buffer either.
            if( _bVisible == true )
            {
                //variables to take into account animation between presets
                settings.InterpolateFrom(BloomSettings.PresetSettings[_idxCurrent], BloomSettings.PresetSettings[_idxNext], _fFactorInterpolate);

                // First pass: bright objects
                bloomExtractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);
                DrawFullscreenQuad(buffer, renderTarget1, bloomExtractEffect, IntermediateBuffer.PreBloom);

                // Second pass: horizontal blur
                SetBlurEffectParameters(1.0f / renderTarget1.Width, 0);
                DrawFullscreenQuad(renderTarget1, renderTarget2, gaussianBlurEffect, IntermediateBuffer.BlurredHorizontally );

                // Third pass: vertical blur 
                SetBlurEffectParameters(0, 1.0f / renderTarget1.Height);
                // Ping-pongs back into renderTarget1, so the fully blurred bloom ends up in
                // renderTarget1, which the combine pass reads.
                DrawFullscreenQuad( renderTarget2, renderTarget1, gaussianBlurEffect, IntermediateBuffer.BlurredBothWays );

                // Fourth pass: final integration
                _gdevice.SetRenderTarget(null);
                
                EffectParameterCollection parameters = bloomCombineEffect.Parameters;
                
                parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
                parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
                parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
                parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);
                parameters["GammaCorrection"].SetValue(_fGammaCorrection);
                
                // The combine shader takes the original scene from sampler slot 1, while
                // SpriteBatch binds the bloom texture to slot 0.
                _gdevice.Textures[1] = buffer;
                parameters["BaseTexture"].SetValue(buffer);

                Viewport viewport = _gdevice.Viewport;
                // Targets the back buffer at the current viewport size, not at the quarter size.
                DrawFullscreenQuad(renderTarget1, viewport.Width, viewport.Height, bloomCombineEffect, IntermediateBuffer.FinalResult);
            }
        }

        #region properties

        /// <summary>
        /// Control visibility. This does not stop this component from processing, but it has
        /// the effect of turning its generated bloom image off.
        /// </summary>
        public bool Visible
        {
            get { return _bVisible; }
            set { _bVisible = value; }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Helper for drawing a texture into a rendertarget, using
        /// a custom shader to apply postprocessing effects.
        /// </summary>
        private void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect, IntermediateBuffer currentBuffer )
        {
            _gdevice.SetRenderTarget(renderTarget);

            DrawFullscreenQuad(
                texture, 
                renderTarget.Width, 
                renderTarget.Height,
                effect, 
                currentBuffer);

            // Unbinds the target so the next pass can sample it as a texture.
            _gdevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Fullscreen quad draw with effect
        /// </summary>
        private void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect, IntermediateBuffer currentBuffer )
        {
            // Immediate mode is needed so the effect pass applied after Begin is the one active
            // for this draw.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);

            // When ShowBuffer is set to an earlier stage, later passes skip their effect and only
            // copy the texture, which shows that intermediate buffer.
            if (showBuffer >= currentBuffer)
            {
                effect.CurrentTechnique.Passes[0].Apply();
            }

            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);

            spriteBatch.End();
        }

        /// <summary>
        /// Computes sample weightings and texture coordinate offsets
        /// for one pass of a separable gaussian blur filter.
        /// </summary>
        private void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter, offsetsParameter;

            weightsParameter = gaussianBlurEffect.Parameters["SampleWeights"];
            offsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // The first sample always has a zero offset.
            _sampleWeights[0] = ComputeGaussian(0);
            _sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = _sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                _sampleWeights[i * 2 + 1] = weight;
                _sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                float sampleOffset = (i * 2) + 1.5f;

                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                _sampleOffsets[i * 2 + 1] = delta;
                _sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < _sampleWeights.Length; i++)
            {
                _sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(_sampleWeights);
            offsetsParameter.SetValue(_sampleOffsets);
        }


        /// <summary>
        /// Evaluates a single point on the gaussian falloff curve.
        /// Used for setting up the blur filter weightings.
        /// </summary>
        private float ComputeGaussian(float n)
        {
            // BlurAmount acts as the standard deviation; a value of zero divides by zero and
            // yields non-finite weights.
            float theta = Settings.BlurAmount;
            
            // The leading factor cancels out after normalisation, so the approximate square root
            // does not change the relative weights.
            return 1.0f / MathExtension.SqrtAprox(2 * MathHelper.Pi * theta) *
                           (float)Math.Exp(-(n * n) / (2 * theta * theta));
        }
        #endregion

        public void NextBloomEffect()
        {
            // Wraps back to the first preset after the last one.
            bloomSettingsIndex = (bloomSettingsIndex + 1) % BloomSettings.PresetSettings.Length;
            Settings.CopyFrom(BloomSettings.PresetSettings[bloomSettingsIndex]);
            _idxCurrent = _idxNext = bloomSettingsIndex;
            Visible = true;
        }
        /// <summary>
        /// Indices have to be valid in PresetSettings because Draw indexes it directly; the factor
        /// is passed straight to InterpolateFrom.
        /// </summary>
        public void BloomInterpolateParams(int idxSource, int idxDest, float fFactor)
        {
            _idxCurrent = idxSource;
            _idxNext = idxDest;
            _fFactorInterpolate = fFactor;
        }
    }
}
