/*
 * Holds the state every camera shares: an enabled flag, an updated flag, view and projection
 * matrices that start as identity, and lens settings. Subclasses override Update, call the base to
 * raise the updated flag, and write _view. OnActivate and OnDeactivate toggle the enabled flag.
 * Deactivating also clears the updated flag, so it is raised again only by the next Update.
 */
using Microsoft.Xna.Framework;

namespace Core.Cameras
{
    public abstract class BaseCamera : ICamera
    {
        private bool _bEnabled;
        /// <summary>
        /// Raised by Update, cleared by OnDeactivate, and read through Updated.
        /// </summary>
        private bool _bUpdated;
        protected Matrix _view = Matrix.Identity;
        protected Matrix _projection = Matrix.Identity;
        /// <summary>
        /// Defaults are a 4:3 aspect ratio and a 45° field of view, stored in radians.
        /// </summary>
        private float aspectRatio = 4.0f/3.0f;
        private float fieldOfView = MathHelper.ToRadians(45);
        private float nearPlaneDistance = 1.0f;
        private float farPlaneDistance = 10000.0f;

        public BaseCamera()
        {
            _bEnabled = false;
            _bUpdated = false;
        }
        public void OnActivate()
        {
            _bEnabled = true;
        }
        public void OnDeactivate()
        {
            _bEnabled = false;
            _bUpdated = false;
        }

        public bool IsEnabled
        {
            get
            {
                return _bEnabled;
            }
            // Unlike OnDeactivate, setting this to false leaves the updated flag as it is.
            set
            {
                _bEnabled = value;
            }
        }

        public Matrix View
        {
            get
            {
                return _view;
            }
        }
        public Matrix Projection
        {
            get
            {
                return _projection;
            }
        }

        public bool Updated
        {
            get
            {
                return _bUpdated;
            }
        }

        public float AspectRatio
        {
            get
            {
                return aspectRatio;
            }
            set
            {
                aspectRatio = value;
            }
        }
        public float FieldOfView
        {
            get
            {
                return fieldOfView;
            }
            set
            {
                fieldOfView = value;
            }
        }
        public float NearPlaneDistance
        {
            get
            {
                return nearPlaneDistance;
            }
            set
            {
                nearPlaneDistance = value;
            }
        }
        public float FarPlaneDistance
        {
            get
            {
                return farPlaneDistance;
            }
            set
            {
                farPlaneDistance = value;
            }
        }

        /// <summary>
        /// Overrides should call this so Updated reports true. dtmsec is elapsed time in
        /// milliseconds, as FreeCameraControl's conversion shows.
        /// </summary>
        public virtual void Update(int dtmsec)
        {
            _bUpdated = true;
        }
    }
}
