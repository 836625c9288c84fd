/*
 * Samples one keyframe clip into an AnimBoneResult on each update. Update first resets every joint
 * to the skeleton's local pose from SkinningData with Updated false. It then advances the clip
 * time, wraps it and counts loops. For each animated channel it interpolates keyframes and
 * composes them with the local transform of the joint named by the binding array. StartClip must
 * run before Update, which throws otherwise. Locator deltas, copying state from another player and
 * blending two bone results support movement and transitions.
 */
using System;
using Microsoft.Xna.Framework;
using Build.Assets.Grx;


namespace Core.SceneGraph.Grx.Animation
{
    /// <summary>
    /// Computes and manages the skinning transforms for a model. Uses a 
    /// SkinningData asset in order to get clip, bone, and mesh data.
    /// </summary>
    public class AnimationPlayer
    {
        private AnimAsset _animAsset;
        private SkinningData _skinningDataValue;
        private float _currentTimeValue;
        private int _currentKeyframe;
        /// <summary>
        /// Maps each channel index of the clip to a joint index in SkinningData, so it needs at
        /// least as many entries as the clip has channels.
        /// </summary>
        private int[] _idxBoneBindings;
        private float _FPSFactor;
        private int _numLoops;
        private int _numMaxLoops;
        private bool _bAtEnd;
        private Quaternion _lastRotationLocator;
        private Vector3 _lastPositionLocator;

        /// <summary>
        /// Constructs a new animation player.
        /// </summary>
        public AnimationPlayer(SkinningData skinningData)
        {
             if (skinningData == null)
             {
                 throw new ArgumentNullException("SkinningData");
             }

             _numLoops = 0;
             _numMaxLoops = 1;
             _bAtEnd = false;

             _skinningDataValue = skinningData;
             _idxBoneBindings = null;
             _FPSFactor = 1.0f;
             _lastRotationLocator = Quaternion.Identity;
             _lastPositionLocator = Vector3.Zero;
        }


        /// <summary>
        /// Starts decoding the specified animation clip.
        /// </summary>
        public void StartClip(AnimAsset asset, int[] idxBoneBindings, int loops)
        {
            _numLoops = 0;
            // loops is compared for equality after the count rises from zero, so a value of zero
            // or less never matches and the clip keeps looping.
            _numMaxLoops = loops;
            _bAtEnd = false;
            _animAsset = asset;
            _currentTimeValue = 0f;
            _FPSFactor = 1.0f;
            _currentKeyframe = 0;
            _idxBoneBindings = idxBoneBindings;
            _lastRotationLocator = Quaternion.Identity;
            _lastPositionLocator = Vector3.Zero;
        }

        /// <summary>
        /// Resets the bones to the skeleton's base pose.
        /// </summary>
        public void StartUpBaseFrame(ref AnimBoneResult bones)
        {
            for (int i = 0; i < _skinningDataValue.Joints.Count; i++)
            {
                bones.Rotation[i] = _skinningDataValue.Joints[i].LocalRotation;
                bones.Position[i] = _skinningDataValue.Joints[i].LocalPosition;
                bones.Updated[i] = false;
            }
        }


        /// <summary>
        /// Gets whether the animation is at the end
        /// </summary>
        public bool AtEnd
        {
            get 
            {
                return _bAtEnd;
            }
        }

        /// <summary>
        /// Returns the locator's change since the previous call, not its absolute pose: the
        /// rotation is inverse(last) times current, the position is a difference, and both current
        /// values are then stored. A second call at the same time yields identity and zero. Without
        /// a locator channel the outputs are reset and false is returned.
        /// </summary>
        public bool GetCurrentLocator(ref Quaternion rot, ref Vector3 position)
        {
            if (CurrentClip.LocatorChannel != null)
            {
                Quaternion QLocatorRot;
                Vector3 QLocatorPos;

                InterpolateKey(_currentTimeValue, CurrentClip.LocatorChannel, out QLocatorRot, out QLocatorPos);
            
                Quaternion qDiffRot;
                Quaternion.Inverse(ref _lastRotationLocator, out qDiffRot);
                Quaternion.Multiply(ref qDiffRot, ref QLocatorRot, out rot);
                
                position = QLocatorPos - _lastPositionLocator;

                _lastRotationLocator = QLocatorRot;
                _lastPositionLocator = QLocatorPos;
                return true;
            }
            else
            {
                rot = Quaternion.Identity;
                position = Vector3.Zero;
            
            }
            return false;
        }

        /// <summary>
        /// Advances the current animation position.
        /// </summary>
        public void Update(int dtmsec, ref AnimBoneResult bones)
        {
            StartUpBaseFrame(ref bones);
            UpdateBoneTransforms(dtmsec, ref bones);
        }

        /// <summary>
        /// Copy the information about the passed AnimationPlayer into the current animation player
        /// </summary>
        internal void Swap(AnimationPlayer source)
        {
            // Copies every field from source, including the same bone binding array reference, and
            // leaves source unchanged.
            _animAsset = source._animAsset;
            _currentKeyframe = source._currentKeyframe;
            _currentTimeValue = source._currentTimeValue;
            _FPSFactor = source._FPSFactor;
            _idxBoneBindings = source._idxBoneBindings;
            _skinningDataValue = source._skinningDataValue;
            _numLoops = source._numLoops;
            _numMaxLoops = source._numMaxLoops;
            _bAtEnd = source._bAtEnd;
            _lastPositionLocator = source._lastPositionLocator;
            _lastRotationLocator = source._lastRotationLocator;
        }

        /// <summary>
        /// Helper used by the Update method to refresh the BoneTransforms data.
        /// </summary>
        public void UpdateBoneTransforms(int dtmsec, ref AnimBoneResult bones)
        {
            if (_animAsset == null)
            {
                throw new InvalidOperationException("AnimationPlayer.Update was called before StartClip");
            }

            // Update the animation position.
            float time;

            // Once at the end the time is frozen, so later updates keep sampling the last frame.
            if (_bAtEnd == true)
            {
                time = _currentTimeValue;
            }
            else
            {
                time = _currentTimeValue + ((float)dtmsec) * _FPSFactor;
            }

            // If we reached the end, loop back to the start.
            time  %= _animAsset.Duration;
            // A smaller time after the modulo means the clip wrapped. With Duration 1000, time
            // 950, dtmsec 100 and factor 1, 1050 % 1000 = 50 < 950, so the loop count rises. At
            // the maximum the time is pinned at 999 and AtEnd is set; otherwise playback continues
            // from 50. A single advance counts at most one loop.
            if (time < _currentTimeValue)
            {
                _numLoops ++;
                if (_numLoops == _numMaxLoops)
                {
                    _currentTimeValue = _animAsset.Duration-1;
                    time = _currentTimeValue;
                    _bAtEnd = true;
                }
                else
                {
                    _currentTimeValue = time;
                }
                _currentKeyframe = 0;
            }
            else
            {
                _currentTimeValue = time;
            }
            // Read keyframe matrices.

            int c = CurrentClip.Channels.Count; // cantidad de huesos
            for (int i = 0; i < c; i ++)
            {
                    Quaternion QBoneRot;
                    Vector3 QBonePos;
    
                    InterpolateKey(time, CurrentClip.Channels[i].Value, out QBoneRot, out QBonePos);
                    int Idx = _idxBoneBindings[i];
                    Joint joint = _skinningDataValue.Joints[Idx];
                    // The key rotation is applied after the joint's local rotation. The key
                    // position is rotated by that local rotation and added to the local position,
                    // so keys are offsets from the joint's rest pose. Joints without a channel
                    // keep the base pose from StartUpBaseFrame.
                    Quaternion.Multiply(ref joint.LocalRotation, ref QBoneRot, out bones.Rotation[Idx]);
                    Vector3.Transform(ref QBonePos, ref joint.LocalRotation, out bones.Position[Idx]);
                    bones.Position[Idx] += joint.LocalPosition;
                    bones.Updated[Idx] = _animAsset.ModifiedChannels[i];
            }
        }

        /// <summary>
        /// Gets the current AnimationClip that the AnimationPlayer is playing.
        /// </summary>
    
        public AnimAsset CurrentClip
        {
            get { return _animAsset; }
        }


        /// <summary>
        /// Gets the current play position.
        /// </summary>
        public float CurrentTime
        {
            get { return _currentTimeValue; }
        }

        /// <summary>
        /// The setter is ignored while no clip is set, and StartClip puts the factor back to 1, so
        /// it must be set after StartClip. Negative values become 0, which freezes the clip time.
        /// </summary>
        internal float FactorFPS
        {
            get { return  _FPSFactor; }
            set
            {
                if (_animAsset  != null )
                {
                    _FPSFactor = Math.Max(0.0f, value);
                }
            }
        }

        /// <summary>
        /// factor 0 gives bones1 and factor 1 gives bones2, with spherical interpolation for
        /// rotations and linear for positions. The count comes from the output's Rotation array, so
        /// both inputs need at least that many entries. Updated flags are not touched.
        /// </summary>
        public static void Blend(ref AnimBoneResult bones1, ref AnimBoneResult bones2, 
                                 float factor, ref AnimBoneResult bones)
        {
            int cant = bones.Rotation.Length;
            for (int i = 0; i < cant ; i ++)
            {
                Quaternion.Slerp(ref bones1.Rotation[i], ref bones2.Rotation[i], factor, out bones.Rotation[i]);
                bones.Position[i] = Vector3.Lerp(bones1.Position[i], bones2.Position[i], factor);
            }
        }

        /// <summary>
        /// Helper used by UpdateBoneTransforms to interpolate keyframes.
        /// </summary>
        private void InterpolateKey(float time, AnimationChannel channel, out Quaternion rotation, 
                                    out Vector3 position )
        {
            // Scans from the first key for the pair with kf.Time <= time < kf2.Time. With keys at
            // 0, 100 and 200 and time 150, it stops with kf at 100 and kf2 at 200, giving amount
            // 0.5. With a single key, or a time before the first key, both are the same key and it
            // is returned as is. The channel needs at least one key.
            Keyframe kf = channel.Keyframes[0];
            Keyframe kf2 = kf;

            int len = channel.Keyframes.Count;
            for (int j = 1; j < len ; j ++)
            {
                if (kf2.Time > time)
                {
                    break;
                }
                kf = kf2;
                kf2 = channel.Keyframes[j];
            }
            float total = ((float) kf2.Time) - ((float) kf.Time);
            if (total != 0f)
            {
                float amount = (time - kf.Time) / total;
                Quaternion.Slerp(ref kf.Rotation, ref kf2.Rotation, amount, out rotation);
                position = Vector3.Lerp(kf.Position, kf2.Position, amount);

            }
            else
            {
                rotation = kf.Rotation;
                position = kf.Position;
            }
        }
    }
}
