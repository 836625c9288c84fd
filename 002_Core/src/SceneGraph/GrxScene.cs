/*
 * Runs the scene as a single DrawableGameComponent that owns the quadtree of instances, the
 * camera, the main lights and the render passes, and exposes them through static members.
 * Initialize must run first: it creates the one instance, registers it in game.Components and
 * initializes SceneMap, and every static accessor dereferences that instance. Each Update culls
 * the quadtree against the camera frustum into a visible list, orders it from the camera position
 * and updates non-static instances. Draw then renders that same list through optional water
 * reflection and refraction passes, an optional shadow depth pass, a depth pass and the main pass,
 * which samples the earlier targets before bloom is applied. Picking helpers turn screen
 * coordinates into a ray or a set of planes for quadtree queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Core.SceneGraph.Grx;
using Core.SceneGraph.Grx.Data;
using static Core.SceneGraph.Grx.Shading;
using Core.SceneGraph.Shadows;
using Core.SceneGraph.Scene;
using Debug = Core.Debug;

namespace Core.SceneGraph {
    public class GrxScene : DrawableGameComponent {
        /// <summary>
        /// Safe-frame margins in pixels.
        /// </summary>
        private const float SafeWidth = 96, SafeHeightLow = 56, SafeHeightHigh = 40;

        /// <summary>
        /// WaterRenderTargetSize gives both the width and the height of the square reflection and
        /// refraction targets; each size is read only when its Enable flag is true at construction.
        /// </summary>
        public struct GrxSceneConfig {
            public bool EnableWaterEffects;
            public bool EnableShadowEffects;
            public int WaterRenderTargetSize;
            public int ShadowRenderTargetSize;
        }

        /// <summary>
        /// Set by Initialize; static members reach the scene through this field, so calling them
        /// before Initialize throws NullReferenceException.
        /// </summary>
        static GrxScene s_sceneManager;
        /// <summary>
        /// Static, so a later construction overwrites it; ShowWaterEffects writes
        /// EnableWaterEffects here, and Draw and SetLights read it on every call.
        /// </summary>
        static GrxSceneConfig _sceneConfig;

        /// <summary>
        /// Holds every inserted instance; Update queries it by frustum, TestXY by ray or by planes.
        /// </summary>
        Quadtree<Instance> myScene;
		
        Camera m_camera;

        RenderData _reflection;
        RenderData _refraction;
        RenderData _renderer;
        RenderData _depth;


        bool m_bShowMapSpheres;
        bool m_bShowMapTextures;

        FlagsObject _flagsRefraction;
        FlagsObject _flagsReflection;
        FlagsObject _flagsRender;

        static bool _bShowWireFrame;
        static bool _bShowQuadtree;
        static bool _bShowSafeFrame;

        /// <summary>
        /// Filled in Update and read by Draw, so each Draw renders the set found by the latest
        /// Update.
        /// </summary>
        GrxObjectOrder _visibles;
        List<Instance> mapItems;

        Vector4 _ambient;
        Light _keyLight, _fillLight;
        /// <summary>
        /// Null until SetLights is called; while null, Update skips the per-instance light update.
        /// </summary>
        List<Build.Assets.Grx.Light> _staticLights;

        /// <summary>
        /// Update clears it at its end and the following Draw adds object, vertex and face counts,
        /// so the totals cover one drawn frame.
        /// </summary>
        Stats m_stats;

        static int _iUpdateTimeStamp = 0;

        #region Memebers
        bool _bPause;       // Pausea toda la escena
        bool _bDrawScene;   // No realiza el dibujado de efectos (E.G. render to texture)
        bool _bClearColor;  // Limpia el fondo... a veces estorba y se quita :)
        #endregion

        /// <summary>
        /// TotalTime accumulates ticks and Frames counts draws until UpdateFrameRate turns them
        /// into FPS.
        /// </summary>
        int FPS;
        float TotalTime;
        int Frames;

        /// <summary>
        /// Stays null unless EnableShadowEffects is true at construction.
        /// </summary>
        ShadowMapManager _shadowManager1;

        #region Constructores
        /// <summary>
        /// Private; the only caller is Initialize.
        /// </summary>
        private GrxScene(Game game, GraphicsDevice device, GrxSceneConfig sceneConfig) :
            base(game) {
            _bPause = false;
            _bClearColor = true;
            _bDrawScene = true;

            _sceneConfig = sceneConfig;

            _bShowWireFrame = false;

            // The float cast avoids integer division: a 1280x720 viewport gives 1.777… rather than
            // 1. The near plane is 1 and the far plane 1300.
            m_camera = new Camera(40, device.Viewport.Width / (float)device.Viewport.Height, 1, 1300);
            m_camera.World = Matrix.Identity;

            // Quadtree con los datos iniciales de la escena
            myScene = new Quadtree<Instance>(0, -6700, -3400, 2100, 2800);

            m_bShowMapSpheres = false;
            m_bShowMapTextures = true;

            _flagsRefraction = FlagsObject.Visible | FlagsObject.Refraction;
            _flagsReflection = FlagsObject.Visible | FlagsObject.Reflection;
            _flagsRender = FlagsObject.TypeObjects;

            _bShowQuadtree = false;

            mapItems = new List<Instance>(64);

            _ambient = new Vector4(0.25f, 0.25f, 0.25f, 1);

            _keyLight = new Light();
            _fillLight = new Light();


            _visibles = new GrxObjectOrder(64); ;

            int backWidth = device.PresentationParameters.BackBufferWidth;
            int backHeight = device.PresentationParameters.BackBufferHeight;

            _renderer = Engine.CreateRenderData(200, ShadingTechnique.ShadingModel,
                 backWidth, backHeight,
                  false, device.PresentationParameters.BackBufferFormat, DepthFormat.Depth24Stencil8);

            // The depth target matches the back buffer size but uses SurfaceFormat.Single, one
            // 32-bit float channel.
            _depth = Engine.CreateRenderData(16, ShadingTechnique.ShadowWhite,
                 backWidth, backHeight,
                  false, SurfaceFormat.Single, DepthFormat.Depth24Stencil8);

            int sizeRenderTarget;

             #region Creamos los efectos, solo si están activos...
            // Reflection and refraction targets exist only when water is enabled at construction.
            // Without them ShowWaterEffects stays off.
            if (_sceneConfig.EnableWaterEffects) {
                // The same size is used for width and height, so both water targets are square.
                sizeRenderTarget = sceneConfig.WaterRenderTargetSize;

                _reflection = Engine.CreateRenderData(64, ShadingTechnique.ShadingModelVertex,
                      sizeRenderTarget, sizeRenderTarget, false, device.PresentationParameters.BackBufferFormat, DepthFormat.Depth16);

                _refraction = Engine.CreateRenderData(64, ShadingTechnique.ShadingModelVertex,
                        sizeRenderTarget, sizeRenderTarget, false, device.PresentationParameters.BackBufferFormat, DepthFormat.Depth16);                
            }

            if (_sceneConfig.EnableShadowEffects) {
                // The shadow map manager gets its own render-target size from the config.
                _shadowManager1 = new ShadowMapManager(device, sceneConfig.ShadowRenderTargetSize);
            }            
            #endregion           
        }
        #endregion

        #region Init
        /// <summary>
        /// Must be called once before any static member. The component is added to game.Components
        /// so XNA calls its LoadContent, Update and Draw in the given update and draw order;
        /// SceneMap is initialized last.
        /// </summary>
        static public void Initialize(Game game, int order, int drawOrder, GraphicsDevice device, 
                                       GrxSceneConfig sceneConfig, bool bEditor) {

            s_sceneManager = new GrxScene(game, device, sceneConfig);            
            s_sceneManager.UpdateOrder = order;
            s_sceneManager.DrawOrder = drawOrder;

            // Añadimos el componente
            game.Components.Add(s_sceneManager);

            SceneMap.Initialize();
        }
        #endregion

        #region Encapsulacions
        /// <summary>
        /// Returns null before Initialize.
        /// </summary>
        static public GrxScene Instance() {
            return s_sceneManager;
        }

        /// <summary>
        /// False both before Initialize and when Engine reports the device as not usable.
        /// </summary>
        static public bool IsOk {
            get { return s_sceneManager != null && GrxScene.IsDeviceOk; }
        }

        static public bool IsDeviceOk {
            get { return Engine.IsDeviceOk; }           
        }        
        #endregion

        #region Componentes virtuales
        #region Dispose
        /// <summary>
        /// Engine.End runs before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing) {
            Engine.End();
            base.Dispose(disposing);
        }
        #endregion

        #region Content
        protected override void LoadContent() {
            Engine.LoadContent();
        }

        /// <summary>
        /// SceneMap is uninitialized before the engine content is unloaded.
        /// </summary>
        protected override void UnloadContent() {
            SceneMap.Uninitialize();

            Engine.UnloadContent();
        }
        #endregion
        #endregion

        #region Camera
        /// <summary>
        /// Replacing the camera changes what is culled in Update, drawn in Draw and hit by the
        /// picking helpers.
        /// </summary>
        static public Camera CurrentCamera {
            get { return s_sceneManager.m_camera; }
            set { s_sceneManager.m_camera = value; }
        }
        #endregion

        static public ShadowMapManager ShadowManager1 {
            get { return s_sceneManager._shadowManager1; }
        }

        #region Cambio de aspectRatio
        static public void SetAspectRatio(int width, int height) {
        }
        #endregion

        #region FAR and FOV
        /// <summary>
        /// The far plane also sets how far the GetRayFromView rays reach.
        /// </summary>
        static public float Far
        {
            get { return s_sceneManager.m_camera.FarPlane; }
            set { s_sceneManager.m_camera.FarPlane = value; }
        }

        /// <summary>
        /// The value is in radians and is clamped between 0.1° and 170° converted to radians: 4
        /// becomes about 2.967, and 0.0001 becomes about 0.001745.
        /// </summary>
        static public float Fov {
            get { return s_sceneManager.m_camera.FoV; }
            set 
            {
                float minFoV = 0.1f;
                float maxFoV = 170f;

                s_sceneManager.m_camera.FoV = Math.Max(MathHelper.ToRadians(minFoV), Math.Min(value, MathHelper.ToRadians(maxFoV)));
            }      
        }
        #endregion

        #region Pause and Drawn
        /// <summary>
        /// When paused, instances get 0 ms, while Engine.Update still receives real time and
        /// culling still runs.
        /// </summary>
        static public bool Pause
        {
            get { return s_sceneManager._bPause; }
            set { s_sceneManager._bPause = value; }
        }

        /// <summary>
        /// False skips culling and instance updates in Update and every pass in Draw; Engine.Draw
        /// still runs.
        /// </summary>
        static public bool DrawScene
        {
            get { return s_sceneManager._bDrawScene; }
            set { s_sceneManager._bDrawScene = value; }
        }
        #endregion

        public override void Update(GameTime time) {
            _iUpdateTimeStamp++;

            int iMS;
            // Elapsed time is truncated to whole milliseconds: a 16.67 ms frame gives 16.
            if (_bPause == true) {
                iMS = 0;
            }
            else {
                iMS = (int)time.ElapsedGameTime.TotalMilliseconds;
            }

            Engine.Update(time);                    

            // Limpiamos los visibles
            _visibles.Clear();

            if (_bDrawScene == true) {
                // Obtenemos los visibles
                BoundingFrustum frustrum;
                // The frustum comes from the current camera; only objects flagged Visible are
                // collected into _visibles.
                m_camera.Frustum(out frustrum);
                myScene.GetItems(m_camera.World.Translation, ref frustrum, FlagsObject.Visible, _visibles.Objects);

                // Los ordenamos
                _visibles.Order(m_camera.World.Translation);

                // Instances carrying any of Helper, Sky, Water or PS skip the static-light update
                // but are still updated.
                FlagsObject flags = FlagsObject.Helper | FlagsObject.Sky | FlagsObject.Water | FlagsObject.PS;

                foreach (Instance i in _visibles.Objects) {
                    // Static-flagged instances get neither lights nor Update.
                    if ((i.Flags & FlagsObject.Static) == 0) {
                        
                        if(_staticLights != null)
                        {
                            if ((i.Flags & flags) == 0)
                                i.UpdateLights(_staticLights);
                        }
                        // Update animation and state
                        i.Update(iMS);
                    }
                }
            }

            // Cleared after the visibles are built, so the next Draw's counts start from zero.
            m_stats.Clear();
        }

        /// <summary>
        /// Incremented once per Update, including paused frames.
        /// </summary>
        internal static int UpdateTimeStamp
        {
            get { return _iUpdateTimeStamp; }
        }
        /// <summary>
        /// When disabled, only clears the screen to black and leaves the frame-rate counters
        /// unchanged.
        /// </summary>
        public override void Draw(GameTime gameTime) {
			if(Enabled)
			{
				Draw((int)gameTime.ElapsedGameTime.TotalMilliseconds);

				// Ticks are 100 ns units, which UpdateFrameRate expects.
				UpdateFrameRate(gameTime.ElapsedGameTime.Ticks);
			}else{
				GraphicsDevice.Clear(Color.Black);
			}
            base.Draw(gameTime);
        }

        #region Flags
        /// <summary>
        /// Each pass draws only objects matching its flags; the constructor defaults are Visible
        /// with Refraction, Visible with Reflection, and TypeObjects.
        /// </summary>
        static public void SetRefractionFlags(FlagsObject f) {
            s_sceneManager._flagsRefraction = f;
        }

        static public void SetReflectionFlags(FlagsObject f) {
            s_sceneManager._flagsReflection = f;
        }

        static public void SetRenderFlags(FlagsObject f) {
            s_sceneManager._flagsRender = f;
        }
        #endregion

        #region SafeFrame
        /// <summary>
        /// Calls compile away outside DEBUG builds. On a 1280x720 viewport the four markers land at
        /// (96,40), (96,664), (1184,40) and (1184,664).
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private void DrawSafeFrame() {
            if (_bShowSafeFrame) {
                Engine.DrawText(0, GrxScene.SafeWidth, GrxScene.SafeHeightHigh, Color.White, 1, "O");
                Engine.DrawText(0, GrxScene.SafeWidth, Engine.Viewport.Height - GrxScene.SafeHeightLow, Color.White, 1, "O");
                Engine.DrawText(0, Engine.Viewport.Width - GrxScene.SafeWidth, GrxScene.SafeHeightHigh, Color.White, 1, "O");
                Engine.DrawText(0, Engine.Viewport.Width - GrxScene.SafeWidth, Engine.Viewport.Height - GrxScene.SafeHeightLow, Color.White, 1, "O");
            }
        }
        #endregion

        #region Quadtree
        public void ClearScene() {
            myScene.Clear();
        }


        #region Insercion y Borrado
        /// <summary>
        /// An inserted item reaches the visible list only at the next Update.
        /// </summary>
        static public void AddToScene(Instance item) {
            s_sceneManager.myScene.Insert(item);
        }

        /// <summary>
        /// Returns whatever the quadtree reports for the removal.
        /// </summary>
        static public bool Remove(Instance item) {
            return s_sceneManager.myScene.Remove(item);
        }
        #endregion
        #endregion
        #region Clear of background
        /// <summary>
        /// Passed as the first flag of the main renderer's Clear while the second stays true.
        /// </summary>
        static public bool ClearColorBeforeDraw {
            get { return s_sceneManager._bClearColor; }
            set { s_sceneManager._bClearColor = value; }
        }
        #endregion

        #region Lights
        /// <summary>
        /// Mutates the existing key and fill Light objects in place and sets the ambient to 0.5
        /// grey. The key light is directional along -Vector3.One; the fill light is an omni placed
        /// far away with very large attenuation.
        /// </summary>
        static public void SetDefaultMainLights() {
            Ambient = new Vector4(0.5f, 0.5f, 0.5f, 1);

            KeyLight.Type = Light.LightType.Directional;
            KeyLight.Color = Color.White.ToVector4();
            KeyLight.Orientation = -Vector3.One;

            FillLight.Type = Light.LightType.Omni;
            FillLight.Color = Color.DarkGray.ToVector4();
            FillLight.Position = new Vector3(10000.0f, -10000.0f, -10000.0f);
            FillLight.Attenuation = new Vector2(1000000.0f, 1000000.0f);
        }

        // Ambient light value in the scene
        static public Vector4 Ambient {
            get { return s_sceneManager._ambient; }
            set { s_sceneManager._ambient = value; }
        }

        /// <summary>
        /// There is no setter; callers change the returned object, and Draw passes it to the
        /// renderers every frame.
        /// </summary>
        static public Light KeyLight {
            get { return s_sceneManager._keyLight; }
        }

        static public Light FillLight {
            get { return s_sceneManager._fillLight; }
        }

        /// <summary>
        /// Update uses the stored list for per-instance lights. The main renderer always receives
        /// it; reflection and refraction receive it only if water is enabled at the time of the
        /// call.
        /// </summary>
        static public void SetLights(List<Build.Assets.Grx.Light> list) {

            s_sceneManager._staticLights = list;

            s_sceneManager._renderer.SetLights(list);

            if (_sceneConfig.EnableWaterEffects) {
                s_sceneManager._reflection.SetLights(list);
                s_sceneManager._refraction.SetLights(list);
            }
        }
        #endregion

        /// <summary>
        /// Builds a ray from the first unprojected point toward the second and returns whether
        /// items is non-empty after the query.
        /// </summary>
        static public bool TestXY(int x, int y, FlagsObject flags, ref List<Instance> items) {
            Vector3 p1, p2;
            GetRayFromView(x, y, out p1, out p2);
            Vector3 dir = p2 - p1;
            // Normalized because the difference spans the whole near-to-far distance.
            dir.Normalize();

            Ray r = new Ray(p1, dir);
            s_sceneManager.myScene.GetItems(ref r, flags, items);

            if (items.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        /// Picks with the volume bounded by the four planes built from the rectangle's corners.
        /// </summary>
        static public bool TestXY(int x, int y, int width, int height, FlagsObject flags, ref List<Instance> items) {
            Plane[] p;

            GetRayFromView(x, y, width, height, out p);
            s_sceneManager.myScene.GetItems(ref p, flags, items);

            if(items.Count>0)
            {
                System.Console.WriteLine("Bounding click ok en {0} objetos", items.Count);

                return true;
            }

            return false;
        }

        #region GetRayFromView
        /// <summary>
        /// Unprojects the pixel with the camera's near and far distances, projection and view,
        /// giving the two points that define the pick ray.
        /// </summary>
        static public void GetRayFromView(int x, int y, out Vector3 p1, out Vector3 p2) {
            Engine.UnProject(
                x, y,
				s_sceneManager.m_camera.NearPlane,
				s_sceneManager.m_camera.FarPlane,
                s_sceneManager.m_camera.Projection,
                s_sceneManager.m_camera.View,
                out p1, out p2);
        }

        static public void GetRayFromView(int x, int y, int width, int height, out Plane[] planes) {
            Vector3 pa1, pa2, pb1, pb2;

            // Sorts the corners so a negative width or height works: x=100 with width=-40 gives
            // xa=60 and xb=100.
            int xa = System.Math.Min(x, x + width);
            int ya = System.Math.Min(y, y + height);
            int xb = System.Math.Max(x, x + width);
            int yb = System.Math.Max(y, y + height);

            GetRayFromView(xa, ya, out pa1, out pa2);
            GetRayFromView(xb, yb, out pb1, out pb2);

            planes = new Plane[4];

            // Each mixes one corner's X and Z with the other corner's Y to supply a third point
            // for the side planes.
            Vector3 noArriba = new Vector3(pb1.X, pa1.Y, pb1.Z);
            Vector3 noAbajo = new Vector3(pa2.X, pb2.Y, pa2.Z);

            // Each Plane is built from three points, so swapping their order flips the normal that
            // the quadtree query tests against.
            planes[0] = new Plane(pa1, noAbajo, pa2);
            planes[1] = new Plane(pb1, noArriba, pb2);
            planes[2] = new Plane(pa1, pa2, noArriba);
            planes[3] = new Plane(pb1, pb2, noAbajo);
        }
        #endregion

        #region Volumenes de colisiones
        /// <summary>
        /// Always returns true and has no setter.
        /// </summary>
        public bool ShowVolumes {
            get { return true; }
        }
        #endregion  

        #region Effectos
        /// <summary>
        /// Can always be turned off, but turns on only if the reflection target was created at
        /// construction.
        /// </summary>
        static public bool ShowWaterEffects {
            get { return _sceneConfig.EnableWaterEffects; }
            set 
            {
                _sceneConfig.EnableWaterEffects = value && s_sceneManager._reflection != null;
            }
        }

        static public bool ShowFog {
            get { return Engine.ShowFog; }
            set { Engine.ShowFog = value; }
        }

        /// <summary>
        /// Static and reset to false by the constructor; Draw copies it into the main renderer
        /// every frame.
        /// </summary>
        static public bool ShowWireFrame {
            get { return _bShowWireFrame; }
            set { _bShowWireFrame = value; }
        }

        static public bool ShowQuadtree {
            get { return _bShowQuadtree; }
            set { _bShowQuadtree = value; }
        }

        static public bool ShowSafeFrame {
            get { return _bShowSafeFrame; }
            set { _bShowSafeFrame = value; }
        }
        #endregion

        #region Mapa: Show Spheres y Show Texure
        static public bool ShowMapTextures {
            get { return s_sceneManager.m_bShowMapTextures; }
            set { 
                foreach(Instance i in s_sceneManager.mapItems)
                {
                    Debug.TODO("Mostrar texturas globales");
                }

                s_sceneManager.m_bShowMapTextures = value;
            }
        }

        /// <summary>
        /// Pushes the value to each map item's ShowBoundingSphere before storing it.
        /// </summary>
        static public bool ShowMapSpheres
        {
            get { 
                return s_sceneManager.m_bShowMapSpheres; 
            }
            set { 
                foreach(Instance i in s_sceneManager.mapItems)
                    i.ShowBoundingSphere = value;

                s_sceneManager.m_bShowMapSpheres = value; 
            }
        }
        #endregion

        #region Dibujamos la escena
        /// <summary>
        /// Pass order: water reflection, water refraction, shadow depth, depth, main render with
        /// primitives, then bloom. Engine.Draw runs even when the scene is not drawn.
        /// </summary>
        private void Draw(int dt) {
            if (_bDrawScene == true) {

                m_stats.m_numObjects += _visibles.Objects.Count;

                Matrix identity = Matrix.Identity;

                if (_sceneConfig.EnableWaterEffects) {
                    // Byte colour scaled to 0–1: 59/255 ≈ 0.231.
                    Vector4 clearBackColor = new Vector4(59, 66, 72, 255) / 255.0f;

#region reflection
                    // El agua
                    Vector4 water = new Vector4(0, -1.0f, 0, 3.0f);

                    // Plane(Vector4) treats XYZ as the normal and W as D, so -y + 3 = 0 clips at y
                    // = 3. The reflection maps y to 6 - y, so a point at y = 5 lands at y = 1.
                    _reflection.EnableClipPlane = true;
                    _reflection.ClipPlane = new Plane(water);
                    Matrix reflmatrix = Matrix.CreateReflection(new Plane(water));

                    // Without full lighting the water passes drop the fill light and use full
                    // white as ambient.
                    if (Engine.FullLighting) {
                        _refraction.SetMainLights(_fillLight, _keyLight, ref _ambient);
                        _reflection.SetMainLights(_fillLight, _keyLight, ref _ambient);
                    }
                    else {
                        Vector4 luz = Vector4.One;

                        _refraction.SetMainLights(null, _keyLight, ref luz);
                        _reflection.SetMainLights(null, _keyLight, ref luz);
                    }

                    // Mirroring reverses triangle winding, so the reflection culls clockwise faces
                    // while refraction and the main pass cull counter-clockwise.
                    _reflection.CullingType = CullMode.CullClockwiseFace;
                    _reflection.SetMatrix(this.m_camera.Projection, this.m_camera.ProjectionFar, this.m_camera.View);
                    _reflection.ActiveRenderTarget();
                    _reflection.Clear(true, true, clearBackColor, 1);

                    _reflection.Submit(_visibles);

                    // The mirror is applied as a pre-transform after Submit and before DrawAll, so
                    // the submitted objects are drawn reflected.
                    _reflection.SetPreTransformMatrix(true, ref reflmatrix);
                    _reflection.DrawAll(_flagsReflection);

                    _reflection.ResolveRenderTarget();
#endregion

#region refraction
                    // Refraction clips at the y = 0 plane, and its pre-transform is set to
                    // identity with the flag false.
                    Vector4 clipPlane = new Vector4(0, -1.0f, 0, 0);

                    _refraction.EnableClipPlane = true;
                    _refraction.ClipPlane = new Plane(clipPlane);
                    _refraction.CullingType = CullMode.CullCounterClockwiseFace;
                    _refraction.SetMatrix(this.m_camera.Projection, this.m_camera.ProjectionFar, this.m_camera.View);
                    _refraction.ActiveRenderTarget();
                    _refraction.Clear(true, true, clearBackColor, 1);

                    _refraction.Submit(_visibles);

                    _refraction.SetPreTransformMatrix(false, ref identity);
                    _refraction.DrawAll(_flagsRefraction);

                    _refraction.ResolveRenderTarget();
#endregion
                }

                #region Shadows
                // Runs before the main pass, which samples its depth texture.
                if (_sceneConfig.EnableShadowEffects) {
                    _shadowManager1.RenderTextureDepth(this.m_camera, dt);
                }
                #endregion

                // Clears to black with alpha 1, disables clipping and draws only opaque objects
                // matching Standar or Static.
                _depth.ActiveRenderTarget();
                _depth.Clear(true, true, new Vector4(0, 0, 0, 1), 1);
                _depth.EnableClipPlane = false;
                _depth.ClipPlane = new Plane(Vector3.Zero, 0);
                _depth.CullingType = CullMode.CullCounterClockwiseFace;
                _depth.SetMatrix(this.m_camera.Projection, this.m_camera.ProjectionFar, this.m_camera.View);
                _depth.WireFrame = false;
                _depth.Submit(_visibles);
                // Only opaque and static objects...
                _depth.DrawOpaque(FlagsObject.Standar | FlagsObject.Static);
                _depth.ResolveRenderTarget();

#region MainRenderer
                // The main pass renders to its own target, which bloom reads after Resolve.
                _renderer.ActiveRenderTarget();
                _renderer.EnableClipPlane = false;
                _renderer.ClipPlane = new Plane(Vector3.Zero, 0);
                _renderer.CullingType = CullMode.CullCounterClockwiseFace;

                _renderer.SetMatrix(this.m_camera.Projection, this.m_camera.ProjectionFar, this.m_camera.View);

                if (Engine.FullLighting) {
                    _renderer.SetMainLights(_fillLight, _keyLight, ref _ambient);
                }
                else {
                    // Objetos perdidos = sin luz..
                    Vector4 luz2 = Vector4.One;

                    // Same fallback as the water passes: no fill light and a white ambient.
                    _renderer.SetMainLights(null, _keyLight, ref luz2);
                }

                _renderer.WireFrame = _bShowWireFrame;

                // Pintamos el fondo y el terreno visible al final :)
                Vector4 clearBackColor2 = new Vector4(0.1294f, 0.149f, 0.1647f, 1.0f);

                _renderer.Clear(_bClearColor, true, clearBackColor2, 1);

                // Binds the resolved water targets to slots 0 and 1, so it must follow their
                // ResolveRenderTarget calls.
                if (_sceneConfig.EnableWaterEffects) {
                    _renderer.SetRenderTarget0(_reflection.GetRenderTarget());
                    _renderer.SetRenderTarget1(_refraction.GetRenderTarget());
                }

                // Slot 2 gets the shadow depth texture, together with the shadow camera's
                // position, projection and view.
                if (_sceneConfig.EnableShadowEffects) {
                     _renderer.SetRenderTarget2(_shadowManager1.GetTextureDepth());
                    Vector3 lightPosition;
                    _shadowManager1.GetWorldTranslation(out lightPosition);
                    _renderer.SetLightPositionShadowMap0(lightPosition);
                    _renderer.SetMatrixShadowMap0(_shadowManager1.CameraShadowMap.Projection, _shadowManager1.CameraShadowMap.View);
                }

                _renderer.Submit(_visibles);
                _renderer.Draw(_flagsRender);

                
                // Primitives are drawn into the main target before it is resolved.
                Engine.Primitives.Draw(this.m_camera);

                _renderer.ResolveRenderTarget();

                // El Ambiental + Bloom...
                int v, f;
                // Vertex and face counts are added to the stats cleared in the last Update.
                _renderer.GetStats(out v, out f);
                m_stats.m_numVertices += v;
                m_stats.m_numFaces += f;

                // Bloom reads the main target after it is resolved.
                Engine.DrawBloom(_renderer.GetRenderTarget());
                #endregion
            }

			Engine.Draw(dt);
        }
        #endregion

        #region CreatePlane
        /// <summary>
        /// Normalizes the normal, forms (normal, height) coefficients, negates them for clipSide
        /// and transforms them by the inverse transpose of view times projection. For example,
        /// normal (0,2,0) with height 3 and clipSide gives (0,-1,0,-3) before the transform.
        /// </summary>
        private Plane CreatePlane(float height, Vector3 planeNormalDirection,
                                          Matrix currentViewMatrix, Matrix projectionMatrix, bool clipSide) {
            planeNormalDirection.Normalize();
            Vector4 planeCoefficients = new Vector4(planeNormalDirection, height);

            if (clipSide)
                planeCoefficients *= -1;

            Matrix worldViewProjection = currentViewMatrix * projectionMatrix;
            Matrix inverseWorldViewProjection = Matrix.Invert(worldViewProjection);
            inverseWorldViewProjection = Matrix.Transpose(inverseWorldViewProjection);

            planeCoefficients = Vector4.Transform(planeCoefficients, inverseWorldViewProjection);
            return new Plane(planeCoefficients);
        }
        #endregion

        #region FrameRate and DrawStatistics
        /// <summary>
        /// 20,000,000 ticks of 100 ns make 2 s, so FPS is half the frame count: 121 frames give 60
        /// through integer division.
        /// </summary>
        void UpdateFrameRate(long ellapsedTicks) {
            TotalTime += ellapsedTicks;
            Frames++;

            // Mostramos el número de frames cada 2 segundos y reseteamos los datos
            // Con esto tenemos un número fijo de FPS
            if (TotalTime >= 20000000.0f) // Si Frames / 2.0f ==> Igual a los FPS
            {
                // Subtracting the integer part leaves only the fraction, which is zero for whole
                // tick counts, so the next window starts from zero rather than carrying the
                // overshoot.
                TotalTime = TotalTime - (int)(TotalTime);
                FPS = Frames / 2;
                Frames = 0;
            }
        }

        private void DrawStatistics() {
        }
        #endregion
    }
}
