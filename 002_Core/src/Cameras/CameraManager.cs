using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Core.Cameras
{
    public class CameraManager : GameComponent
    {
        private CameraManager(Game game)
            : base(game)
        {
            m_uiControls = new Dictionary<Int32, ICamera>();
            m_idActive = -1;
        }

        public static void Initialize(Game game, Int32 order)
        {
            if (_gameControls == null)
            {
                _gameControls = new CameraManager(game);
                _gameControls.UpdateOrder = order;

                game.Components.Add(_gameControls);
            }
        }

        /// <summary>
        /// Singleton
        /// </summary>
        public static CameraManager Instance()
        {
            return _gameControls;
        }

        public void AddGameControl(Int32 id, ICamera ctrl)
        {
            if (!_gameControls.m_uiControls.ContainsKey(id))
            {
                _gameControls.m_uiControls.Add(id, ctrl);
            }
            else
            {
                throw new Exception(String.Format("Already exist UI control with {0} key", id));
            }
        }

        public void RemoveControl(Int32 id)
        {
            if (_gameControls.m_uiControls.Remove(id))
            {
                if (_gameControls.m_idActive == id)
                {
                    if (_gameControls.m_cameraActive != null)
                    {
                        _gameControls.m_cameraActive.OnDeactivate();
                    }
                    _gameControls.m_cameraActive = null;
                    _gameControls.m_idActive = -1;
                    Dictionary<Int32, ICamera>.Enumerator itor = _gameControls.m_uiControls.GetEnumerator();
                    while (itor.MoveNext())
                    {
                        _gameControls.m_idActive = itor.Current.Key;
                        _gameControls.m_cameraActive = itor.Current.Value;
                        _gameControls.m_cameraActive.OnActivate();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Devuelve el elemento del HUD asignado al identificador indicado.
        /// </summary>
        /// <param name="id">Identificador del objeto.</param>
        public T GetUIControl<T>(Int32 id) where T : ICamera
        {
            ICamera ctrl;

            if (_gameControls.m_uiControls.TryGetValue(id, out ctrl))
            {
                return (T)ctrl;
            }

            return default(T);
        }

        public void SelectCamera(Int32 id)
        {
            ICamera ctrl;
            if (_gameControls.m_uiControls.TryGetValue(id, out ctrl))
            {
                if (_gameControls.m_cameraActive != null)
                {
                    _gameControls.m_cameraActive.OnDeactivate();
                }
                _gameControls.m_idActive = id;
                _gameControls.m_cameraActive = ctrl;
                _gameControls.m_cameraActive.OnActivate();
            }
        }

        public void SelectNextCamera()
        {
            bool start = false;
            Int32 first = -1;
            Dictionary<Int32, ICamera>.Enumerator itor = _gameControls.m_uiControls.GetEnumerator();
            while (itor.MoveNext())
            {
                if (first == -1)
                    first = itor.Current.Key;
                if (_gameControls.m_cameraActive == null)
                {
                    SelectCamera(itor.Current.Key);
                    break;
                }
                else
                {
                    if (start)
                    {
                        SelectCamera(itor.Current.Key);
                        start = false;
                        break;
                    }
                    if (_gameControls.m_cameraActive == itor.Current.Value)
                    {
                        start = true;
                    }
                }
            }
            if (start)
            {
                SelectCamera(first);
            }

        }

        public Matrix GetMatrixView()
        {
            if (m_cameraActive != null)
            {
                return m_cameraActive.View;
            }
            return Matrix.Identity;
        }

        #region Overrider GameComponent
        public override void Update(GameTime time)
        {
            int timeElapsed;
#if XBOX360
            timeElapsed = time.ElapsedGameTime.Milliseconds;
#else
            timeElapsed = (int)time.ElapsedGameTime.TotalMilliseconds;
#endif
            foreach (ICamera item in m_uiControls.Values)
            {
                item.Update(timeElapsed);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Devuelve el identificador de la cámara activa.
        /// Por defecto el identificador es -1.
        /// </summary>
        public int Active
        {
            get { return m_idActive; }
        }

        public bool Updated
        {
            get
            {
                bool fin = false;
                if (m_cameraActive != null)
                {
                    BaseCamera bCamera = m_cameraActive as BaseCamera;
                    fin = bCamera.Updated;
                }
                return fin;
            }
        }
        #endregion

        #region Variables
        Dictionary<Int32,ICamera> m_uiControls;
        Int32 m_idActive;
        ICamera m_cameraActive;
        static CameraManager _gameControls;

        #endregion
    }
}
