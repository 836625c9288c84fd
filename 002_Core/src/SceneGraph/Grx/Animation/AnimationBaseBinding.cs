/*
 * Caches, per animation key, a table mapping each channel of an animation asset to a model bone
 * index counted from a named root bone; AddIdxBoneBinding builds a table on first use of a key,
 * and GetIdxBoneBindings returns it, or null when the key was never added.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Build.Assets.Grx;

namespace Core.SceneGraph.Grx.Animation
{
    /// <summary>
    /// Class with animation in a idx bones interpretation
    /// </summary>
    internal class AnimationBinding
    {
        private int _hashAnimAsset;
        private int[] _boneIdx;

        public AnimationBinding(int hashAnim, int[] idxBones)
        {
            _hashAnimAsset = hashAnim;
            _boneIdx = idxBones;
        }

        public int HashAnimAsset { get { return _hashAnimAsset; } }
        public int[] BoneIdx { get { return _boneIdx; } }
    }
    /// <summary>
    /// Las llaves es idx model (0) y hash id anim (1).
    /// El valor es la tabla de ids.
    /// </summary>
    internal class AnimationBaseBinding
    {
        private Dictionary<int, AnimationBinding> _animIdxBoneBindings;

        public AnimationBaseBinding()
        {
            _animIdxBoneBindings = new Dictionary<int, AnimationBinding>(8);
        }
        internal void AddIdxBoneBinding(int animKey, int hashAnimAsset, string root, ModelBoneCollection modelBoneCollection, AnimAsset anim)
        {
            // A key already present keeps its first binding; later calls with different assets or
            // roots are ignored.
            if (_animIdxBoneBindings.ContainsKey(animKey) == false)
            {
                // Entries start at 0, so a channel with no matching bone, or every channel when
                // the root name is absent, maps to offset 0, the root itself.
                int[] idxBones = new int[anim.Channels.Count];
                int i, j, k;

                for (i = 0; i < modelBoneCollection.Count; i++)
                {
                    if (modelBoneCollection[i].Name == root)
                    {
                        for (j = 0; j < anim.Channels.Count; j++)
                        {
                            //scan for max elements
                            for (k = i; k < modelBoneCollection.Count; k++)
                            {
                                if (anim.Channels[j].Key == modelBoneCollection[k].Name)
                                {
                                    // Only bones from the root onwards are searched, and the first
                                    // name match wins; with the root at index 5 and the channel's
                                    // bone at 8, the stored offset is 3.
                                    idxBones[j] = k - i;
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }

                _animIdxBoneBindings.Add(animKey, new AnimationBinding(hashAnimAsset, idxBones));
            }
        }
        internal AnimationBinding GetIdxBoneBindings(int animKey)
        {
            AnimationBinding ab;
            if (_animIdxBoneBindings.TryGetValue(animKey, out ab))
            {
                return ab;
            }
            return null;
        }
    }
}
