/*
 * Base for a mover that travels from a source point to a destination under velocity and angular
 * velocity limits, with subclasses advancing it in Update through the protected fields. A new
 * sensor starts arrived, without a path and with zero limits; Goto begins a leg by clearing
 * Arrived and setting HavePath.
 */
using Microsoft.Xna.Framework;

namespace Core.Physic.Controllers
{
    public abstract class PlaneMoveSensor
    {
		public PlaneMoveSensor()
		{
            _maxAngVelocity = 0;
            _maxVelocity = 0;
			_arrived = true;
			_bHavePath = false;
		}
		
		public void Goto( Vector3 nextDestination, float maxVelocity, float maxAngVelocity )
		{
			// The previous destination becomes the new source, so consecutive Goto calls chain
			// legs; on the first call the source is the zero vector unless Destination was
			// assigned earlier.
			this._source = _destination;
			this._destination = nextDestination;

			_maxVelocity = maxVelocity;
			_maxAngVelocity = maxAngVelocity;
			_arrived = false;
			_bHavePath = true;
		}
		
		public abstract void Update( GameTime time );

		#region Public Properties
		
		public bool Arrived
        {
            get { return _arrived; }
            set { _arrived = value; }
        }
		
		public Vector3 Source
        {
            get { return _source; }
            set { _source = value; }
        }

		public Vector3 Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }

		public float MaxVelocity
        {
            get { return _maxVelocity; }
        }

		public float MaxAngVelocity
        {
            get { return _maxAngVelocity; }
        }
		
		public bool HavePath
		{
			get { return _bHavePath; }
		}
		#endregion

		protected bool _arrived;
		protected Vector3 _source;
		protected Vector3 _destination;
        protected float _maxAngVelocity;
        protected float _maxVelocity;
		protected bool _bEnable;
		protected bool _bHavePath;

    }
}
