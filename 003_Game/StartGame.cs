using System;
using Core.Cameras;
using Core.Input;
using Core.Net;
using Core.Physic;
using Core.SceneGraph;
using Core.SceneGraph.Grx;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Start
{
    /// <summary>
    /// Creates the engine's parts, loads the map given on the command line, and draws the scene
    /// through the free camera until Escape or the window is closed.
    /// </summary>
    public class StartGame : Game
    {
        const int FreeCameraId = 0;

        GraphicsDeviceManager _graphics;
        string _mapAsset;
        string _physicAsset;
        int _mapStep;       // next SceneMap.Load step, -1 when nothing is loading
        int _frameLimit;    // START_FRAMES: frames to run before exiting by itself (tests)

        public StartGame(string[] args)
        {
            _graphics = new GraphicsDeviceManager(this);
            // The engine's content and the game's (level physics) share one folder.
            Content.RootDirectory = "Content";
            _mapAsset = args.Length > 0 ? args[0] : null;
            _physicAsset = args.Length > 1 ? args[1] : null;
            _mapStep = -1;
            int.TryParse(Environment.GetEnvironmentVariable("START_FRAMES"), out _frameLimit);
        }

        #region Game
        protected override void Initialize()
        {
            // Runtime mode: bloom exists only then, and it puts the scene on the back buffer.
            Engine.Initialize(this, GraphicsDevice, "Content", true, true);

            GrxScene.GrxSceneConfig config = new GrxScene.GrxSceneConfig();
            config.EnableWaterEffects = true;
            config.EnableShadowEffects = true;
            config.WaterRenderTargetSize = 512;
            config.ShadowRenderTargetSize = 1024;
            GrxScene.Initialize(this, 3, 0, GraphicsDevice, config, false);

            InputState.Initialize(this, 0);

            CameraManager.Initialize(this, 1);
            CameraManager.Instance().AddGameControl(FreeCameraId, new FreeCameraControl(new Vector3(0, 20, -50), Vector3.Zero));
            CameraManager.Instance().SelectCamera(FreeCameraId);

            Components.Add(PhysicManager.CreateInstance(this, 2, 1));
            NetworkManager.Initialize(this, 4, 1, 1);

            // GrxScene's LoadContent loads the engine's content.
            base.Initialize();

            GrxScene.SetDefaultMainLights();

            if (_mapAsset != null && SceneMap.LoadMap(_mapAsset))
            {
                _mapStep = 0;
            }
            if (_physicAsset != null)
            {
                PhysicManager.Instance.Load(_physicAsset);
            }

            // Black at once, and the fade in starts once the map is in (Update).
            Engine.FadeOutScreen(1);
        }

        protected override void Update(GameTime gameTime)
        {
            if (InputState.Instance.KeyIsDown(Keys.Escape) || --_frameLimit == 0)
            {
                Exit();
            }

            // One map step a frame, until the last instance is in.
            if (_mapStep >= 0 && SceneMap.Load(_mapStep++))
            {
                _mapStep = -1;
            }

            if (_mapStep < 0 && Engine.IsFadeBlack())
            {
                Engine.FadeInScreen(1000, 0);
            }

            GrxScene.CurrentCamera.View = CameraManager.Instance().GetMatrixView();

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            double ms = gameTime.ElapsedGameTime.TotalMilliseconds;
            Engine.DrawText(0, 10, 10, Color.White, 1.0f, "{0:0} fps", ms > 0 ? 1000.0 / ms : 0.0);

            base.Draw(gameTime);

            Engine.OnEndDraw();
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            // The physics worker thread ends with the game, so the process can exit.
            PhysicManager.Instance.Clear();

            base.OnExiting(sender, args);
        }
        #endregion
    }
}
