using Microsoft.Xna.Framework;

namespace Core.SceneGraph.Grx.Animation
{
    /// <summary>
    /// Holds one frame of per-bone results; all three arrays are sized for 39 bones and indexed by
    /// the same bone slot.
    /// </summary>
    public class AnimBoneResult
    {


        #region Bone Results

        public bool bUpdate;
        public Quaternion[] Rotation = new Quaternion[39];
        public Vector3[] Position = new Vector3[39];
        public bool[] Updated = new bool[39];


        #endregion

    }
}
