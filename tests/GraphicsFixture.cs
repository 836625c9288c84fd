using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.Xna.Framework;
using Core.SceneGraph;
using Core.SceneGraph.Grx;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// The one Game of the test run (MonoGame allows one at a time). Its GraphicsDevice belongs to
    /// the thread that created it, so every test that draws runs its code through Run.
    /// </summary>
    public class GraphicsFixture : IDisposable
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Thread _thread;

        public Game Game { get; private set; }
        public GraphicsDeviceManager Graphics { get; private set; }

        public GraphicsFixture()
        {
            _thread = new Thread(() => { foreach (Action a in _queue.GetConsumingEnumerable()) a(); });
            _thread.IsBackground = true;
            _thread.Start();
            Run(() =>
            {
                Game = new Game();
                Graphics = new GraphicsDeviceManager(Game);
                Game.RunOneFrame();
            });
        }

        /// <summary>
        /// Initialises the engine once on this Game, content root "Content", loading no content.
        /// Call it inside Run.
        /// </summary>
        public void InitEngine()
        {
            if (_bEngine)
                return;
            Engine.Initialize(Game, Game.GraphicsDevice, "Content", false, true);
            _bEngine = true;
        }

        bool _bEngine;
        bool _bScene;

        /// <summary>
        /// Initialises the engine (InitEngine) and the scene (water passes on) once on this Game,
        /// as the start program does; adding the scene component loads the engine's content from
        /// the Content folder that Content/Content.targets writes next to the test assembly.
        /// </summary>
        public void EnsureEngine()
        {
            Run(() =>
            {
                InitEngine();
                if (_bScene)
                    return;
                GrxScene.GrxSceneConfig config = new GrxScene.GrxSceneConfig();
                config.EnableWaterEffects = true;
                config.WaterRenderTargetSize = 128;
                config.EnableShadowEffects = true;
                config.ShadowRenderTargetSize = 128;
                GrxScene.Initialize(Game, 0, 0, Game.GraphicsDevice, config, false);
                _bScene = true;
            });
        }

        /// <summary>Runs the action on the graphics thread and rethrows what it throws.</summary>
        public void Run(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                _queue.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            _queue.CompleteAdding();
        }
    }

    [CollectionDefinition("Graphics")]
    public class GraphicsCollection : ICollectionFixture<GraphicsFixture>
    {
    }
}
