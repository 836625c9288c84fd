/*
 * Holds the current waypoint and the one after it, each with its own speed factor. SetPoints fills
 * both at once. SwapWayPoint advances by moving next into current and taking a new next, so it
 * must be given waypoints in travel order. Enable and Breaking are only stored here.
 */
namespace Core.Physic.Controllers
{
    using Microsoft.Xna.Framework;

    public class ShipMovements
    {
        protected bool _bEnable;
        private bool _bBreaking = false;
        
        private float _speedFactor;
        private float _nextSpeedFactor;
        private Vector3 _currentViewPoint = new Vector3();
        private Vector3 _nextViewPoint = new Vector3();

        public ShipMovements()
        {
            _bEnable = false;
        }

        public bool Enable
        {
            get { return _bEnable; }
            set { _bEnable = value; }
        }

        public Vector3 CurrentPos
        {
            get { return _currentViewPoint; }
        }

        public Vector3 NextPos
        {
            get { return _nextViewPoint; }
        }

        public bool Breaking
        {
            get { return _bBreaking; }
            set { _bBreaking = value; }
        }

        public float CurrentSpeedFactor
        {
            get { return _speedFactor; }
		}

        public void SetPoints(Vector3 current, float speedFactor, Vector3 next, float nextSpeedFactor)
        {
            _currentViewPoint = current;
            _speedFactor = speedFactor;

            _nextViewPoint = next;
            _nextSpeedFactor = nextSpeedFactor;
        }

        /// <summary>
        /// The old current waypoint is discarded. The next speed factor is kept internally, since
        /// no property exposes it.
        /// </summary>
        public void SwapWayPoint(Vector3 next, float speedFactor)
        {
            _currentViewPoint = _nextViewPoint;
            _speedFactor = _nextSpeedFactor;

            _nextViewPoint = next;
            _nextSpeedFactor = speedFactor;
        }
    }
}
