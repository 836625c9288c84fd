/*
 * Holds per-bone animation output as parallel rotation, position and updated-flag arrays, all
 * sized to the channel's maximum bone count, plus one overall flag.
 */
using Microsoft.Xna.Framework;

namespace Core.SceneGraph.Grx.Animation
{
    public class AnimBoneResult
    {


        #region Bone Results

        public bool bUpdate;
        public Quaternion[] Rotation = new Quaternion[AnimatorChannel.NumMaxBones];
        public Vector3[] Position = new Vector3[AnimatorChannel.NumMaxBones];
        public bool[] Updated = new bool[AnimatorChannel.NumMaxBones];


        #endregion

    }
}
