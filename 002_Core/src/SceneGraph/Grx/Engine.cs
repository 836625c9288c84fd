/*
 * A static facade for the graphics layer. Initialize builds one private instance, and its
 * constructor fills every static field, so all other members expect Initialize to have run first.
 * Models, waters, particle emitters, glows and texture paths are kept in static collections.
 * UnloadContent disposes them and LoadContent uploads them again, which lets the scene survive a
 * lost device. Loading goes through a shared ContentBackgroundLoader that Update advances. Each
 * Draw renders widgets and queued screen text, then a fade overlay when one is active. Every
 * create method takes its instance id from the same counter.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Core.Threading;
using Core.SceneGraph.Grx.Widgets;
using Core.SceneGraph.Helpers;
using Core.SceneGraph.Grx.PS;
using Core.SceneGraph.Grx.Data;
using Core.SceneGraph.Grx.Glow;
using Core.SceneGraph.Grx.Fonts;
using Core.SceneGraph.Grx.Animation;
using Core.SceneGraph.Grx.PostProcess;

using Build.Assets.Grx;
using Build.Assets.Nemesis;


namespace Core.SceneGraph.Grx
{
    /// <summary>
    /// Callers never construct this class directly. Initialize stores the single instance in
    /// _EngineManager, but the state lives in static fields, so the static members work without a
    /// reference to that instance.
    /// </summary>
    public class Engine
    {
        /// <summary>
        /// Font id under which LoadContent registers the debug font. Pass it as the id to DrawText
        /// or GetTextSize to use that font.
        /// </summary>
        public const int DbgFontIdHigh = 0;

        static GraphicsDevice _gdevice;
        static Engine _EngineManager;
        static ContentBackgroundLoader _backgroundLoader;
        static Vector4 _clearColor;

        static ContentManager _contentManager = null;
        static ContentManager _contentWidgetManager = null;
        /// <summary>
        /// Models keyed by asset path and loaded through the background loader. LoadModelAnimation
        /// only finds models that are in this table.
        /// </summary>
        static Dictionary<string, StandardModel> _standardModels;
        /// <summary>
        /// Models keyed by a caller-chosen name and built from a Model the caller already loaded.
        /// LoadContent does not upload these again.
        /// </summary>
        static Dictionary<string, StandardModel> _standarModelsWithoutKey;
        static Dictionary<string, Water> _waters;
        static List<InstanceParticleEmitter> _particleEmitter;
        static List<InstanceGlow> _glows;

        static TextureFonts _fontsManager = null;
        static ScreenText _screenTexts = null;

        static BloomComponent _bloomPostProcess;

        static PrimitiveDrawer _primitiveDraw = null;

        static Dictionary<int, AnimAsset> _animations;
        static WidgetManager _widgetManager;
        /// <summary>
        /// Incremented before each use, so the first instance gets id 1 and no instance created
        /// here ever gets id 0.
        /// </summary>
        static int _currentId;
        static bool _bEnableClearColor = true;


        /// <summary>
        /// Each texture path passed to LoadTexture2D, recorded once, so LoadContent can request it
        /// again after the device content is reloaded.
        /// </summary>
        static List<string> _texturesLoaded;

        static bool _bFullLighting;
        static bool _bRuntimeMode;

        static bool _bShowDebugStats;

        /// <summary>
        /// Fade state machine: FadeOutScreen moves FadeColor to FadingOut, and DrawFade moves it on
        /// to FadeBlack. FadeInScreen moves FadeBlack to FadingIn, and DrawFade returns it to
        /// FadeColor. Times are in the units of the dt passed to Draw.
        /// </summary>
        static FadeStatus _fadeStatus;
        static SpriteBatch _fadeBatchSprite;
        static Texture2D _fadeWhiteTexture;
        static int _iOffsetBeginTime;
        static int _iFadeTime;
        static int _iFadeTimeTarget;



        /// <summary>
        /// Both content managers use the same root, but the widgets get their own manager.
        /// Widget.SetManager then registers the widget manager globally before any widget is
        /// created.
        /// </summary>
        private Engine(Game game, GraphicsDevice device, string rootContent, bool bFullLighting, bool bRuntimeMode)
        {
            _backgroundLoader = new ContentBackgroundLoader( game.Services, rootContent );
            _currentId = 0;
            _bRuntimeMode = bRuntimeMode;
            _bFullLighting = bFullLighting;

            _contentManager = new ContentManager(game.Services, rootContent); 
            _contentWidgetManager = new ContentManager(game.Services, rootContent);

            _gdevice = device;
            
            // The engine starts in FadeColor, so DrawFade draws no overlay until FadeOutScreen is
            // called.
            _fadeStatus = FadeStatus.FadeColor;
            _fadeBatchSprite = new SpriteBatch(_gdevice);
            _iFadeTime = 0;
            _iFadeTimeTarget = 0;
            _iOffsetBeginTime = 0;

            _animations = new Dictionary<int, AnimAsset>( 64 );
            _clearColor = Color.DarkCyan.ToVector4();

            _texturesLoaded = new List<string>(8);
            _standardModels = new Dictionary<string, StandardModel>();
            _standarModelsWithoutKey = new Dictionary<string, StandardModel>(); 
            _waters = new Dictionary<string, Water>();
            _particleEmitter = new List<InstanceParticleEmitter>(64);
            _glows = new List<InstanceGlow>(32);

            _widgetManager = new WidgetManager(device, _contentWidgetManager);
            Widget.SetManager(_widgetManager);

            // TextureFonts receives this instance. The fonts manager must exist before
            // LoadContent, which queries and registers the debug font through it.
            _fontsManager = new TextureFonts(this, device);
            
            // NOrmal no se usa en el blender
            if( bRuntimeMode )
                _bloomPostProcess = new BloomComponent(_gdevice, _contentManager);

            _screenTexts = new ScreenText();

            _primitiveDraw = new PrimitiveDrawer(device);
            
            // Animaciones para modelos.
            AnimatorWorker.CreateInstance();
        }

        /// <summary>
        /// Must run before any other member is used. Calling it again builds a new instance whose
        /// constructor reassigns every static collection and manager.
        /// </summary>
        public static void Initialize(Game game, GraphicsDevice device, string rootContent, bool bFullLighting, bool bRuntimeMode)
        {
            _EngineManager = new Engine(game, device, rootContent, bFullLighting, bRuntimeMode);
        }

        /// <summary>
        /// Does nothing if Initialize never ran, because the loader is then still null.
        /// </summary>
        public static void End()
        {
            if (_backgroundLoader != null)
                _backgroundLoader.End();
        }

        /// <summary>
        /// Becomes true once Initialize has stored a non-null device.
        /// </summary>
        public static bool IsDeviceOk
        {
            get { return GraphicDevice != null; }
        }

        public static bool FullLighting
        {
            get { return _bFullLighting; }
            set { _bFullLighting = value; }
        }

        public static bool RuntimeMode
        {
            get { return _bRuntimeMode; }
        }

        /// <summary>
        /// Call this after Initialize, and again whenever the device content has to be rebuilt.
        /// Models and waters upload again only if they were disposed, so live ones are left alone.
        /// Emitters, glows and recorded textures are loaded unconditionally.
        /// </summary>
        public static void LoadContent()
        {
            // The blank texture is stretched over the screen and tinted by DrawFade to make the
            // fade overlay.
            _fadeWhiteTexture = _contentManager.Load<Texture2D>("art/screens/blank");
            // Bloom exists only in runtime mode.
            if (_bloomPostProcess != null)
                _bloomPostProcess.LoadContent();
            LoadShaders();
            _primitiveDraw.LoadGraphicsContent(_contentManager);
            // The debug font is registered with id 0, matching DbgFontIdHigh, once: LoadContent
            // runs again after the device is recreated.
            if (_fontsManager.GetTextureFont(DbgFontIdHigh) == null)
                LoadFont("art\\fonts\\myriadProSmall.texture", DbgFontIdHigh);

            foreach (StandardModel model in _standardModels.Values)
            {
                if (model.IsDisposed)
                    model.Upload(_backgroundLoader);
            }

            foreach (Water water in _waters.Values)
            {
                if (water.IsDisposed)
                    water.Upload(_contentManager);
            }

            foreach (InstanceParticleEmitter emitter in _particleEmitter)
                emitter.Upload(_contentManager);

            foreach (InstanceGlow glow in _glows)
                glow.Upload(_contentManager);

            // Each path here is already in the list, so LoadTexture2D finds it and does not call
            // Add. That keeps the list from changing while this loop enumerates it.
            foreach (string texturePath in _texturesLoaded)
                LoadTexture2D(texturePath, true);
        }

        /// <summary>
        /// The collections are disposed but not cleared on purpose. Their entries are what
        /// LoadContent uses to upload everything again.
        /// </summary>
        public static void UnloadContent()
        {
            _fadeWhiteTexture = null;
            UnLoadShaders();

            foreach (InstanceParticleEmitter emitter in _particleEmitter)
                emitter.Dispose();

            foreach (StandardModel model in _standardModels.Values)
                model.Dispose();

            foreach (StandardModel model in _standarModelsWithoutKey.Values)
                model.Dispose();

            foreach (Water water in _waters.Values)
                water.Dispose();

            _primitiveDraw.UnloadGraphicsContent();
            if (_bloomPostProcess != null)
                _bloomPostProcess.UnloadContent();
            _backgroundLoader.Unload();
        }

        public static Viewport Viewport
        {
            get { return _gdevice.Viewport; }
        }

        /// <summary>
        /// Ignored unless the screen is in FadeColor, so a fade that is already running is not
        /// restarted. The overlay alpha ramps from 0 to 1 over iTargetTime.
        /// </summary>
        public static void FadeOutScreen(int iTargetTime)
        {
            if (_fadeStatus == FadeStatus.FadeColor)
            {
                _fadeStatus = FadeStatus.FadingOut;
                _iFadeTime = 0;
                _iFadeTimeTarget = iTargetTime;
                _iOffsetBeginTime = 0;
            }
        }

        /// <summary>
        /// Only acts from FadeBlack. With target 500 and offset 200, the alpha stays 1 until time
        /// 200, is 0.5 at 450 and reaches 0 at 700. The state returns to FadeColor once the timer
        /// reaches 800, which is 500 + 100 + 200.
        /// </summary>
        public static void FadeInScreen(int iTargetTime, int iOffsetBeginTime)
        {
            if (_fadeStatus == FadeStatus.FadeBlack)
            {
                _fadeStatus = FadeStatus.FadingIn;
                _iOffsetBeginTime = iOffsetBeginTime;
                _iFadeTime = 0;
                _iFadeTimeTarget = iTargetTime;
            }
        }

        public static bool IsFading()
        {
            return _fadeStatus == FadeStatus.FadingOut || _fadeStatus == FadeStatus.FadingIn;
        }

        public static bool IsFadeBlack()
        {
            return _fadeStatus == FadeStatus.FadeBlack;
        }

        public static RenderData CreateRenderData(int capacity, Shading.ShadingTechnique shadingType)
        {
            return new RenderData(capacity, shadingType, _gdevice);
        }

        public static RenderData CreateRenderData(int capacity, Shading.ShadingTechnique shadingType, int width, int height, bool mipMap, SurfaceFormat surfaceFormat, DepthFormat depthFormat)
        {
            // Uses the back buffer's multisample count, so the render target matches the
            // presentation surface.
            return new RenderData(capacity, shadingType, _gdevice, width, height, mipMap, surfaceFormat, depthFormat, _gdevice.PresentationParameters.MultiSampleCount);
        }

        /// <summary>
        /// Models are cached by path. The first call builds the model and uploads it through the
        /// background loader, and later calls share it. Every call still returns a new instance
        /// with a new id. On any failure the method writes the error to the console and throws a
        /// new Exception that carries only the message text.
        /// </summary>
        public static InstanceXNAModel CreateInstanceModel(string assetpath, FlagsObject flags)
        {
            try
            {
                StandardModel model;
                if (!_standardModels.TryGetValue(assetpath, out model))
                {
                    model = new StandardModel(GraphicDevice, assetpath);
                    model.Upload(_backgroundLoader);
                    _standardModels[assetpath] = model;
                }

                return new InstanceXNAModel(model, assetpath, ++_currentId, flags);
            }
            catch (Exception e)
            {
                Console.WriteLine("*** Error : I can't create model {0}\n{1}", assetpath, e.Message);
                throw new Exception(string.Format("*** Error : I can't create model {0}\n{1}", assetpath, e.Message));
            }
        }

        /// <summary>
        /// Uses the caller's already-loaded Model instead of the background loader. Each returned
        /// instance still gets its own id.
        /// </summary>
        public static InstanceXNAModel CreateInstanceModel(string key, Model asset, FlagsObject flags)
        {
            try
            {
                StandardModel model;
                // A second call with a known key ignores the passed asset and reuses the first
                // model; once UnloadContent has disposed it, the passed asset is taken in again.
                if (!_standarModelsWithoutKey.TryGetValue(key, out model))
                {
                    model = new StandardModel(GraphicDevice, asset);
                    _standarModelsWithoutKey[key] = model;
                }
                else if (model.IsDisposed)
                    model.ModelAsset = asset;

                return new InstanceXNAModel(model, key, ++_currentId, flags);
            }
            catch (Exception e)
            {
                Console.WriteLine("*** Error : I can't create model {0}\n{1}", key, e.Message);
                throw new Exception(string.Format("*** Error : I can't create model {0}\n{1}", key, e.Message));
            }
        }

        /// <summary>
        /// One Water is shared per key, so the environment argument only matters the first time a
        /// key is seen. Every instance is flagged Visible and Water.
        /// </summary>
        public static InstanceWater CreateWater(string key, string environment)
        {
            try
            {
                Water water;
                if (!_waters.TryGetValue(key, out water))
                {
                    water = new Water(key, environment, _gdevice);
                    water.Upload(_contentManager);
                    _waters[key] = water;
                }

                return new InstanceWater(water, key, ++_currentId, FlagsObject.Visible | FlagsObject.Water);
            }
            catch (Exception e)
            {
                Console.WriteLine("*** Error : I can't create model {0}\n{1}", key, e.Message);
                throw new Exception(string.Format("*** Error : I can't create model {0}\n{1}", key, e.Message));
            }
        }

        /// <summary>
        /// Unlike models, each emitter gets its own ParticleSystem. The emitter starts at
        /// mat.Translation and then receives the full transform. It stays tracked for reload until
        /// RemoveParticleEmitter is called.
        /// </summary>
        public static InstanceParticleEmitter CreateParticleEmitter(string settings, ref Matrix mat, float particlesPerSecond)
        {
            ParticleSystem system = new ParticleSystem(_gdevice, settings);
            InstanceParticleEmitter emitter = new InstanceParticleEmitter(++_currentId, _gdevice, FlagsObject.Visible | FlagsObject.PS, system, mat.Translation, particlesPerSecond);
            emitter.Upload(_contentManager);
            emitter.SetXForm(ref mat);
            _particleEmitter.Add(emitter);
            return emitter;
        }

        /// <summary>
        /// A null argument is ignored. The emitter is disposed, so the caller must not use it
        /// afterwards.
        /// </summary>
        public static void RemoveParticleEmitter(InstanceParticleEmitter emitter)
        {
            if (emitter != null)
            {
                _particleEmitter.Remove(emitter);
                emitter.Dispose();
            }
        }

        /// <summary>
        /// The glow's transform is a pure translation to the given position. It stays tracked for
        /// reload until RemoveGlow is called.
        /// </summary>
        public static InstanceGlow CreateGlow(string settings, ref Vector3 position)
        {
            GlowPoint point = new GlowPoint(_gdevice, settings);
            InstanceGlow glow = new InstanceGlow(++_currentId, _gdevice, FlagsObject.Visible | FlagsObject.Glow, point, ref position);
            glow.Upload(_contentManager);
            Matrix xform = Matrix.CreateTranslation(position);
            glow.SetXForm(ref xform);
            _glows.Add(glow);
            return glow;
        }

        public static void RemoveGlow(InstanceGlow glow)
        {
            if (glow != null)
            {
                _glows.Remove(glow);
                glow.Dispose();
            }
        }

        /// <summary>
        /// Uses up an id from the shared counter like every other create method.
        /// </summary>
        public static Instance CreateDummy()
        {
            return new InstanceDummy(++_currentId);
        }

        public static PrimitiveDrawer Primitives
        {
            get { return _primitiveDraw; }
        }

        public static WidgetManager Widgets2D
        {
            get { return _widgetManager; }
        }

        /// <summary>
        /// Unprojects the same screen point at viewport depths 0 and 1 with an identity world
        /// matrix. This gives one point on the near plane and one on the far plane, and the two
        /// points define a picking ray.
        /// </summary>
        public static void UnProject(float x, float y, float near, float farp, Matrix projection, Matrix view, out Vector3 p1, out Vector3 p2)
        {
            p1 = _gdevice.Viewport.Unproject(new Vector3(x, y, 0f), projection, view, Matrix.Identity);
            p2 = _gdevice.Viewport.Unproject(new Vector3(x, y, 1f), projection, view, Matrix.Identity);
        }

        /// <summary>
        /// Returns true while the loader has pending requests.
        /// </summary>
        public static bool SomethingPreloading()
        {
            return _backgroundLoader.RequestCount() != 0;
        }

        /// <summary>
        /// Hands the path to the background loader without creating or caching a StandardModel. The
        /// result only says whether a loader exists, not whether the asset loaded.
        /// </summary>
        public static bool PreLoadModel(string assetPath)
        {
            if (_backgroundLoader != null)
            {
                _backgroundLoader.LoadModel(assetPath, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when this call adds a new entry. A path that is already cached returns
        /// false, even though the model is available.
        /// </summary>
        public static bool LoadModel(string assetPath)
        {
            try
            {
                StandardModel model;
                if (!_standardModels.TryGetValue(assetPath, out model))
                {
                    model = new StandardModel(GraphicDevice, assetPath);
                    model.Upload(_backgroundLoader);
                    _standardModels[assetPath] = model;
                    return model != null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("*** Error : I can't create model {0}\n{1}", assetPath, e.Message);
                throw new Exception(string.Format("*** Error : I can't create model {0}\n{1}", assetPath, e.Message));
            }
            return false;
        }

        /// <summary>
        /// Animations are keyed by the path's string hash, so two paths with equal hashes share
        /// whichever animation was stored first. The returned key is what GetAnimClip and
        /// AddAnimationBind expect.
        /// </summary>
        private static int LoadAnim(string assetPath)
        {
            int key = assetPath.GetHashCode();
            if (!_animations.ContainsKey(key))
            {
                AnimAsset anim = _backgroundLoader.LoadAnim(assetPath, true);
                _animations.Add(key, anim);
            }
            return key;
        }

        public static AssetMap2 LoadMap(string assetPath, bool bSynchronous)
        {
            return _backgroundLoader.LoadMap2(assetPath, bSynchronous);
        }

        /// <summary>
        /// The rotation and offset come from the locator channel's last keyframe, which describes
        /// where the animation ends. Duration is multiplied by 0.001, so 2500 becomes 2.5 seconds.
        /// An animation with no keyframes gives identity and zero.
        /// </summary>
        public static bool GetAnimProperties(string animPath, out float fSeconds, out float fps, out Matrix rot, out Vector3 offset)
        {
            int key = LoadAnim(animPath);
            AnimAsset anim = GetAnimClip(key);
            if (anim != null)
            {
                int count = anim.LocatorChannel.Keyframes.Count;
                if (count > 0)
                {
                    rot = Matrix.CreateFromQuaternion(anim.LocatorChannel.Keyframes[count - 1].Rotation);
                    offset = anim.LocatorChannel.Keyframes[count - 1].Position;
                }
                else
                {
                    rot = Matrix.Identity;
                    offset = Vector3.Zero;
                }
                fSeconds = anim.Duration * 0.001f;
                fps = anim.FPS;
                return true;
            }

            rot = Matrix.Identity;
            offset = Vector3.Zero;
            fSeconds = 0f;
            fps = 0f;
            return false;
        }

        public static void PreLoadModelAnimation(string animPath)
        {
            _backgroundLoader.LoadAnim(animPath, false);
        }

        /// <summary>
        /// Binds only when the model is already cached under modelPath by the path overloads.
        /// animKey is the caller's own slot, while key is the path hash used to look up the clip.
        /// </summary>
        public static void LoadModelAnimation(string modelPath, int animKey, string animPath)
        {
            int key = LoadAnim(animPath);
            AnimAsset anim = GetAnimClip(key);
            StandardModel model;
            if (anim != null && _standardModels.TryGetValue(modelPath, out model))
            {
                model.CreateIdxBoneBindings();
                model.AddAnimationBind(animKey, key, anim);
            }
        }

        internal static AnimAsset GetAnimClip(int animKey)
        {
            AnimAsset anim;
            if (_animations.TryGetValue(animKey, out anim))
                return anim;
            return null;
        }

        /// <summary>
        /// A null path returns null and records nothing. A known path is still requested from the
        /// loader on every call, and only the recording step is skipped. The lookup is a linear
        /// scan of the list.
        /// </summary>
        public static Texture2D LoadTexture2D(string path, bool bSynchronous)
        {
            Texture2D texture = null;
            if (path != null)
            {
                bool bFound = false;
                foreach (string loaded in _texturesLoaded)
                {
                    if (loaded == path)
                    {
                        bFound = true;
                        break;
                    }
                }

                texture = _backgroundLoader.LoadTexture2D(path, bSynchronous);
                if (!bFound)
                    _texturesLoaded.Add(path);
            }
            return texture;
        }

        /// <summary>
        /// An instance property over a static field, so it is reached through the Engine instance
        /// rather than the class.
        /// </summary>
        public bool EnableClearColor
        {
            get { return _bEnableClearColor; }
            set { _bEnableClearColor = value; }
        }

        /// <summary>
        /// Defaults to DarkCyan, which the constructor sets.
        /// </summary>
        public static Vector4 ClearColor
        {
            get { return _clearColor; }
            set { _clearColor = value; }
        }

        /// <summary>
        /// The bloom component holds the value shifted by 0.5. The setter clamps to 0..2 and adds
        /// 0.5, so setting 3 stores 2.5 and reads back as 2, and setting -1 stores 0.5 and reads
        /// back as 0.
        /// </summary>
        public static float GammaCorrection
        {
            get { return _bloomPostProcess.GammaCorrection - 0.5f; }
            set { _bloomPostProcess.GammaCorrection = MathHelper.Clamp(value, 0f, 2f) + 0.5f; }
        }

        /// <summary>
        /// Background loading only progresses while this is called each frame.
        /// </summary>
        public static void Update(GameTime time)
        {
            _widgetManager.Update(time);
            _backgroundLoader.Update();
        }

        public static void DrawBloom(RenderTarget2D render)
        {
            _bloomPostProcess.Draw(render);
        }

        /// <summary>
        /// The overlay is drawn last so it covers widgets and text. dt is added to the fade timer
        /// on each call, so it must be the frame time in the same units as the fade targets.
        /// </summary>
        public static void Draw(int dt)
        {
            _widgetManager.Draw();
            _screenTexts.BeginDraw();
            _screenTexts.Draw(_fontsManager);
            _screenTexts.EndDraw();

            if (_fadeStatus != FadeStatus.FadeColor)
                DrawFade(dt);
        }

        public static void OnEndDraw()
        {
            _backgroundLoader.SetFreeLoading = true;
        }

        /// <summary>
        /// RGB stays zero, so alpha blending darkens the screen toward black by the given alpha.
        /// For example, fading out with target 400 gives alpha 0.25 when the timer is at 100. The
        /// timer advances after drawing, so the first frame of a fade uses time 0.
        /// </summary>
        private static void DrawFade(int dt)
        {
            Rectangle screen = new Rectangle(0, 0, Viewport.Width, Viewport.Height);
            Vector4 color = Vector4.Zero;

            if (_fadeStatus == FadeStatus.FadingOut)
            {
                color.W = (float)_iFadeTime / (float)_iFadeTimeTarget;
            }
            else if (_fadeStatus == FadeStatus.FadingIn)
            {
                float elapsed = Math.Max(0f, (float)_iFadeTime - (float)_iOffsetBeginTime);
                float factor = elapsed / _iFadeTimeTarget;
                color.W = Math.Max(0f, 1f - factor);
            }
            else
            {
                color.W = 1f;
            }

            _fadeBatchSprite.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            _fadeBatchSprite.Draw(_fadeWhiteTexture, screen, new Color(color));
            _fadeBatchSprite.End();

            _iFadeTime += dt;
            // The extra 100 units keep the overlay on screen a little past the end of the ramp
            // before the state changes. During that time the fade-out alpha exceeds 1, which still
            // draws fully black.
            if (_iFadeTime >= _iFadeTimeTarget + 100 + _iOffsetBeginTime)
            {
                if (_fadeStatus == FadeStatus.FadingIn)
                {
                    _fadeStatus = FadeStatus.FadeColor;
                    return;
                }
                if (_fadeStatus == FadeStatus.FadingOut)
                    _fadeStatus = FadeStatus.FadeBlack;
            }
        }

        /// <summary>
        /// The setter does nothing when bloom was not created, which happens when RuntimeMode is
        /// false.
        /// </summary>
        public static bool BloomEffect
        {
            get { return _bloomPostProcess.Visible; }
            set
            {
                if (_bloomPostProcess != null)
                    _bloomPostProcess.Visible = value;
            }
        }

        public static void BloomInterpolateParams(int idxSource, int idxDest, float fFactor)
        {
            _bloomPostProcess.BloomInterpolateParams(idxSource, idxDest, fFactor);
        }

        public static void NextBloomEffect()
        {
            _bloomPostProcess.NextBloomEffect();
        }

        /// <summary>
        /// Steps ShowBuffer through the intermediate buffers and wraps from past FinalResult back
        /// to PreBloom. It turns bloom visible so the selected buffer actually appears.
        /// </summary>
        public static void NextBloomShowBuffer()
        {
            _bloomPostProcess.Visible = true;
            _bloomPostProcess.ShowBuffer++;
            if (_bloomPostProcess.ShowBuffer > BloomComponent.IntermediateBuffer.FinalResult)
                _bloomPostProcess.ShowBuffer = BloomComponent.IntermediateBuffer.PreBloom;
        }

        /// <summary>
        /// Forwards to a static on InstanceXNAModel, so the switch affects every model instance at
        /// once.
        /// </summary>
        public static bool ShowFog
        {
            get { return InstanceXNAModel.ShowFog; }
            set { InstanceXNAModel.ShowFog = value; }
        }

        public static bool ShowAllTextures
        {
            get
            {
                Debug.TODO("Mostrar texturas globales");
                return false;
            }
            set
            {
                Debug.TODO("Mostrar texturas globales");
            }
        }

        public static bool ShowGrid
        {
            get { return false; }
            set { Debug.TODO("Grid"); }
        }

        public static bool ShowDebugStats
        {
            get { return _bShowDebugStats; }
            set { _bShowDebugStats = value; }
        }

        /// <summary>
        /// Registers the id with both the font table and the screen text queue. DrawText with that
        /// id needs both registrations.
        /// </summary>
        public static void LoadFont(string xmlFont, int id)
        {
            _fontsManager.Add(id, xmlFont);
            _screenTexts.RegisterFont(id);
        }

        public static void LoadShaders()
        {
        }

        public static void UnLoadShaders()
        {
        }

        private TextureFonts Fonts
        {
            get { return _fontsManager; }
        }

        public static void GetTextSize(int id, string msg, out Vector2 size)
        {
            _fontsManager.GetTextSize(id, msg, out size);
        }

        public static void GetTextSize(int id, StringBuilder msg, out Vector2 size)
        {
            _fontsManager.GetTextSize(id, msg, out size);
        }

        /// <summary>
        /// The text goes through string.Format, so literal braces in txt must be doubled. The text
        /// is queued with origin 0 and rendered on the next Draw.
        /// </summary>
        public static void DrawText(int id, float x, float y, Color color, float fScale, string txt, params object[] ps)
        {
            string text = string.Format(txt, ps);
            _screenTexts.DrawText(id, x, y, new StringBuilder(text), fScale, 0f, color);
        }

        /// <summary>
        /// Takes a StringBuilder as it is, without formatting, and lets the caller choose originX.
        /// </summary>
        public static void DrawText(int id, float x, float y, Color color, float fScale, float originX, StringBuilder message)
        {
            _screenTexts.DrawText(id, x, y, message, fScale, originX, color);
        }

        /// <summary>
        /// With Conditional("DEBUG"), calls disappear from non-DEBUG builds, and so does the
        /// evaluation of their arguments.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DrawTextDebug(int id, int x, int y, Color color, float fScale, float originX, string txt, params object[] ps)
        {
            string text = string.Format(txt, ps);
            _screenTexts.DrawText(id, x, y, new StringBuilder(text), fScale, originX, color);
        }

        internal static CustomFontTexture GetTextureFont(int id)
        {
            return _fontsManager.GetTextureFont(id);
        }

        /// <summary>
        /// Null until Initialize runs. IsDeviceOk tests this value.
        /// </summary>
        internal static GraphicsDevice GraphicDevice
        {
            get { return _gdevice; }
        }

        public ContentManager MainContentManager
        {
            get { return _contentManager; }
        }

        [Conditional("DEBUG")]
        private static void _CheckEqualPath(string path)
        {
        }

    }

}
