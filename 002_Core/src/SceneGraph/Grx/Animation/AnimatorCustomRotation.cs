/*
 * Holds a replacement rotation and position for one bone; ComposeRotation either overrides the
 * animated pose with them or, when ComposeWithAnim is set, combines them with it.
 */
using System.Linq;
using Microsoft.Xna.Framework;

namespace Core.SceneGraph.Grx.Animation
{
    /// <summary>
    /// This class is used to stablish a custom rotation of a bone independently
    /// from the animation generated values. You can use mix functionnality or not.
    /// </summary>
    public class AnimatorCustomRotation
    {
        private int _idxBone;
        private Quaternion _rotation;
        private Vector3 _position;
        private bool _bMixMode;

        internal AnimatorCustomRotation(int idxBone )
        {
            _idxBone = idxBone;
            _rotation = Quaternion.Identity;
            _position = Vector3.Zero;
            _bMixMode = false;
        }

        public int IdxBone
        {
            get { return _idxBone; }
            set { _idxBone = value; }
        }
        public Quaternion Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }
        public Vector3 Position
        {
            get { return _position; }
            set { _position = value; }
        }
        public bool ComposeWithAnim
        {
            get { return _bMixMode; }
            set { _bMixMode = value; }
        }
        internal void ComposeRotation(ref Quaternion m1, ref Vector3 pos, out Quaternion resultrot, out Vector3 resultpos )
        {
            if (_bMixMode )
            {
                // Mix mode multiplies the animated rotation by the custom one, and rotates the
                // animated position by the custom rotation before adding the custom position; e.g.
                // pos (1, 0, 0) with a 90° turn about Y becomes (0, 0, -1), and a custom position
                // of (0, 1, 0) gives (0, 1, -1).
                Quaternion.Multiply( ref m1, ref _rotation, out resultrot );
                resultpos = Vector3.Transform( pos, _rotation );
                resultpos += _position;
            }
            else
            {
                resultrot = _rotation;
                resultpos = _position;
            }
        }
    }
}
