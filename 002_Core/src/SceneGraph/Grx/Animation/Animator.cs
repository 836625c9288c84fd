/*
 * Poses a skinned model from several animation channels and produces its skinning matrices.
 * PlayAnim and BlendAnim look up an animation key in the model's bone bindings and start it on one
 * channel. Update advances the channels, either on every call or only every few calls, into one
 * result buffer per channel. ApplyWorldMatrix then takes each bone's pose from one channel, folds
 * in any custom bone rotations and chains parent and child matrices under rootMatrix. The caller's
 * bones array receives each joint's inverse bind pose times its world matrix. Custom rotations
 * come from a fixed pool of slots handed out by CreateCustomBone and returned by
 * ReleaseCustomBone.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using Build.Assets.Grx;

namespace Core.SceneGraph.Grx.Animation
{
    public class Animator
    {
        Data.StandardModel _model;

        /// <summary>
        /// There is one channel and one result buffer per channel, at matching indices. Results
        /// persist between calls and are reused on calls where sampling is throttled.
        /// </summary>
        AnimatorChannel [] _animChannels;
        AnimationBaseBinding _idxBoneBindings;

        AnimBoneResult [] _boneResults;
        AnimatorCustomRotation [] _customRotation;

        /// <summary>
        /// Per-bone scratch arrays rebuilt by ApplyWorldMatrix on every Update: whether something
        /// drove the bone, and which channel index supplies its pose.
        /// </summary>
        bool [] _bUpdates = new bool [64];
        int [] _fromAnimLayer = new int [64];

        /// <summary>
        /// World matrices of the current pose, indexed like the model's joints.
        /// </summary>
        Matrix [] _worldbones;

        // Debug
        bool _bDrawSkeleton;

        /// <summary>
        /// Custom rotation slots start with IdxBone -1, which marks them free. Every channel and
        /// result buffer is created up front, so channel indices stay valid for the life of the
        /// animator.
        /// </summary>
        internal Animator(int maxAnimChannels, int numCustomBones, Data.StandardModel model)
        {
            _customRotation = new AnimatorCustomRotation [numCustomBones];

            for (int i = 0; i < _customRotation.Length; i ++)
                _customRotation [i] = new AnimatorCustomRotation(-1);
            
            _bDrawSkeleton = false;

            _iUpdateCountToAnim = 0;

            _idxBoneBindings = model.GetIdxBoneBindings();
            System.Diagnostics.Debug.Assert(_idxBoneBindings != null);

            _model = model;
            _animChannels = new AnimatorChannel [maxAnimChannels];
            _boneResults = new AnimBoneResult [maxAnimChannels];
            for (int x = 0; x < maxAnimChannels; x ++)
			{
				_animChannels [x] = new AnimatorChannel(model.SkinningData());	// Create all chanels even if numChannel is different of animationChannels found in model.

                _boneResults [x] = new AnimBoneResult();

                for (int y = 0; y < AnimatorChannel.NumMaxBones; y ++)
                {
                    _boneResults [x].Rotation [y] = Quaternion.Identity;
                    _boneResults [x].Position [y] = Vector3.Zero;
                    _boneResults [x].Updated [y] = false;
                }
			}

            _worldbones = new Matrix [AnimatorChannel.NumMaxBones];
        }

        public int NumChannels
        {
            get
            {
                return _animChannels.Length;
            }
        }

        public bool IsAnimAtEnd(int idxChannel)
        {
            return _animChannels [idxChannel].IsAnimAtEnd();
        }

        /// <summary>
        /// Channel indices at or past the count, and keys without a binding, are ignored and leave
        /// the channel as it was.
        /// </summary>
        public void PlayAnim(int idxChannel, int animKey, int loops)
        {
            if (idxChannel < _animChannels.Length)
            {
                AnimationBinding animBinding = _idxBoneBindings.GetIdxBoneBindings (animKey);
                if (animBinding != null)
                    _animChannels [idxChannel].PlayAnim(animKey, animBinding, loops);
            }
        }

        /// <summary>
        /// Applies the same checks as PlayAnim; the channel decides whether a real blend happens or
        /// the clip simply starts.
        /// </summary>
        public void BlendAnim (int idxChannel, int animKey, int msec, int numLoops)
        {
            if (idxChannel < _animChannels.Length)
            {
                AnimationBinding animBinding = _idxBoneBindings.GetIdxBoneBindings(animKey);
                if (animBinding != null)
                    _animChannels [idxChannel].BlendAnim(animKey, animBinding, msec, numLoops);
            }
        }

        public void ResumeAnim(int idxChannel)
        {
            // An index of -1 addresses every channel.
            if (idxChannel == -1)
            {
                for (int x = 0; x < _animChannels.Length; x ++)
                    _animChannels [x].ResumeAnim();
            }
            else
                _animChannels [idxChannel].ResumeAnim();
        }

        public void PauseAnim(int idxChannel)
        {
            if (idxChannel == -1)
            {
                for (int x = 0; x < _animChannels.Length; x++)
                    _animChannels [x].PauseAnim();
            }
            else
                _animChannels [idxChannel].PauseAnim();
        }

        /// <summary>
        /// A linear search by joint name that returns the first match. A miss logs the asset path,
        /// asserts in debug builds and returns -1.
        /// </summary>
        public int GetBoneIndex(string name)
        {
            SkinningData skinningData = _model.SkinningData();
            for (int i = 0; i < skinningData.Joints.Count; i ++)
            {
                if (skinningData.Joints [i].Name == name)
                    return i;
            }

            Console.WriteLine("Bone not exist in model {0}", _model.AssetPath);
            System.Diagnostics.Debug.Assert(false);

            return -1;
        }

        /// <summary>
        /// Hands out the first free slot, tagged with the bone index, and returns null when all
        /// slots are taken. The same bone can be claimed by several slots.
        /// </summary>
        public AnimatorCustomRotation CreateCustomBone(int idx)
        {
            for (int i = 0; i < _customRotation.Length; i ++)
            {
                if (_customRotation [i].IdxBone == -1)
                {
                    _customRotation [i].IdxBone = idx;
                    return _customRotation [i];
                }
            }

            return null;
        }

        /// <summary>
        /// Marks the matching slot free again so CreateCustomBone can reuse it; a value that is not
        /// in the pool changes nothing.
        /// </summary>
        public void ReleaseCustomBone(AnimatorCustomRotation c)
        {
            foreach (AnimatorCustomRotation i in _customRotation)
            {
                if (i == c)
                {
                    i.IdxBone = -1;
                    break;
                }
            }
        }

        public float GetCurrentFactorFPS (int idxChannel)
        {
            return _animChannels [idxChannel].CurrentFPS;
        }

        public void SetCurrentFactorFPS (int idxChannel, float fps)
        {
            // The channel applies the factor to both of its players.
            _animChannels [idxChannel].CurrentFPS = fps;
        }

        public bool _DrawSkeleton
        {
            get
            {
                return _bDrawSkeleton;
            }
            set
            {
                _bDrawSkeleton = value;
            }
        }

        /// <summary>
        /// Returns false for a channel index past the count, or when the channel reports no
        /// locator.
        /// </summary>
        public bool GetCurrentLocator (int idChannel, ref Quaternion rot, ref Vector3 position)
        {
            return (idChannel < _animChannels.Length && _animChannels [idChannel].GetCurrentLocator(ref rot, ref position));
        }

        /// <summary>
        /// Counts calls since the last sample. _iTimeToAnim sums their milliseconds so a throttled
        /// sample advances clips by the whole skipped time; for example, three 16 ms calls advance
        /// the clips by 48 ms.
        /// </summary>
        int _iUpdateCountToAnim;
        int _iTimeToAnim;

        /// <summary>
        /// iNearestLevel throttles sampling. With 0 the channels advance every call; with N &gt; 0
        /// they advance every N+1 calls (2 gives calls 3, 6, 9...) by the time of all those calls.
        /// Those calls also pass true to end blends at once. World and skin matrices are rebuilt
        /// on every call from the last results, so rootMatrix changes show immediately.
        /// </summary>
        internal void Update(int dtmsec, ref Matrix rootMatrix, ref Matrix [] bones, int iNearestLevel)
        {
            // With no channels nothing is sampled and every skin matrix is simply rootMatrix.
            if (_animChannels.Length > 0)
            {
                bool bUpdate = (iNearestLevel == 0 || !(_iUpdateCountToAnim < iNearestLevel));
                if (iNearestLevel > 0)
                    _iUpdateCountToAnim ++;
                _iTimeToAnim += dtmsec;

                if (bUpdate)
                {
                    _iUpdateCountToAnim = 0;

                    int idxChannel = 0;
                    foreach (AnimatorChannel channel in _animChannels)
                    {
                        channel.Update(_iTimeToAnim, ref _boneResults [idxChannel], (iNearestLevel > 0));
                        idxChannel ++;
                    }
                    // Clearing the accumulated time after sampling keeps it from being applied
                    // twice.
                    _iTimeToAnim = 0;
                }
                
                // AnimBoneResult vs boneIdx
                for (int x = 0, max = _model.SkinningData().Joints.Count; x < max; x ++)
                    _worldbones [x] = Matrix.Identity;

                // Results are passed even on calls that did not sample; the flag tells
                // ApplyWorldMatrix whether they were just refreshed.
                ApplyWorldMatrix(ref rootMatrix, _model.IdxParents, ref _boneResults, bUpdate);

                // Move to model-space.
                for (int x = 0; x < _model.IdxParents.Count; x ++)
                    bones [x] = _model.SkinningData().Joints [x].InvBindPose * _worldbones [x];

                // Has an effect only in DEBUG builds.
                _DrawDebugSkeleton();
            }
            else
            {
                for (int x = 0; x < bones.Length; x ++)
                    bones [x] = rootMatrix;
            }
        }
        
        /// <summary>
        /// Builds _worldbones in three passes: pick one source channel per bone, fold in custom
        /// rotations, then walk the bones in index order, multiplying each local matrix by its
        /// parent's world matrix, or by rootMatrix for a root. Parents must come before their
        /// children in idxParents, because a parent's world matrix is read as already computed in
        /// this pass. The parameter shadows the field of the same name and receives the same array
        /// from Update.
        /// </summary>
        void ApplyWorldMatrix(ref Matrix rootMatrix, IList<int> idxParents, ref AnimBoneResult [] _boneResults, bool bNewResults)
        {
            int numBones = idxParents.Count;
            for(int x = 0; x < numBones; x ++)
            {
                _bUpdates [x] = false;
                _fromAnimLayer [x] = 0;
            }

            // The lowest-index channel that set bUpdate and marked a bone as updated supplies that
            // bone. For example, if channel 0 updates bones 0 to 10 and channel 1 updates all
            // bones, bone 5 comes from channel 0 and bone 20 from channel 1. Bones that no channel
            // marked keep channel 0.
            for(int i = 0; i < _boneResults.Length; i ++)
            {
                if (_boneResults [i].bUpdate == true)
                {
                    for(int x = 0; x < numBones; x ++)
                    {
                        if(!_bUpdates [x])
                        {
                            if (_boneResults [i].Updated [x] == true)
                                _bUpdates [x] = true;

                            if(_bUpdates [x])
                                _fromAnimLayer [x] = i;
                        }
                    }
                }
            }

            // The custom rotation is composed into every channel's result for its bone, so it
            // applies whichever channel was chosen. It writes into _boneResults in place, so only
            // results the channels have just refreshed take it.
            for (int x = 0; x < _customRotation.Length; x ++)
            {
                int bone = _customRotation [x].IdxBone;
                if (bone != -1 && bNewResults)
                {
                    for (int i = 0; i < _boneResults.Length; i ++)
                    {
                        // Only the entry y == bone is touched, in every channel's result, so the
                        // rotation is composed once per channel on each refreshed sample.
                        for(int y = 0; y < numBones; y ++)
                        {
                            if (y == bone)
                            {
                                _bUpdates [y] = true;
                                _customRotation [x].ComposeRotation(ref _boneResults [i].Rotation [y], ref _boneResults [i].Position [y],
                                    out _boneResults [i].Rotation [y], out _boneResults [i].Position [y]);
                                if(_fromAnimLayer [y] == -1)
                                    _fromAnimLayer [y] = 0;
                            }
                        }
                    }
                }
            }

            Matrix animMatrix;
            for(int x = 0; x < numBones; x ++)
            {
                int layer = _fromAnimLayer [x];
                int parentIdx = idxParents [x];
                if (parentIdx != -1)
                {
                    if (layer != -1)
                    {
                        // The local matrix is the rotation from the quaternion, with the sampled
                        // position as its translation.
                        Matrix.CreateFromQuaternion(ref _boneResults [layer].Rotation [x], out animMatrix);
                        animMatrix.Translation = _boneResults [layer].Position [x];
                        // Under XNA's row-vector convention, local times parent applies the bone's
                        // own transform first and then the parent's.
                        _worldbones [x] = animMatrix * _worldbones [parentIdx];
                    }
                    else
                    {
                        _worldbones [x] = _worldbones [parentIdx];
                    }
                }
                else
                {
                    if (layer != -1)
                    {
                        Matrix.CreateFromQuaternion(ref _boneResults [layer].Rotation [x], out animMatrix);
                        animMatrix.Translation = _boneResults [layer].Position [x];

                        // Root bones hang directly under rootMatrix, which places the whole
                        // skeleton in the world.
                        _worldbones [x] = animMatrix * rootMatrix;
                    }
                    else
				        _worldbones [x] = rootMatrix;
                }
            }
        }

        /// <summary>
        /// Calls to this method are kept only in builds that define DEBUG.
        /// </summary>
        [System.Diagnostics.ConditionalAttribute("DEBUG")]
        void _DrawDebugSkeleton()
        {
            if (_bDrawSkeleton)
            {
                for (int i = 0; i < _model.SkinningData().Joints.Count; i ++)
                {
                    Vector3 bonePos = _worldbones [i].Translation;

                    int idxParent = _model.SkinningData().Joints [i].IdxParent;
                    if (idxParent != -1)
                    {
                        Vector3 parentPos = _worldbones [idxParent].Translation;
                    }
                }
            }
        }
    }
}
