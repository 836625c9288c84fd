/*
 * A single shared instance that runs animators. CreateInstance builds it once and later calls keep
 * it. Instance is null before creation and after DestroyInstance. AddAnimator calls the animator's
 * Update at once rather than queueing it.
 */
using Microsoft.Xna.Framework;

namespace    Core.SceneGraph.Grx.Animation
{
    class    AnimatorWorker
    {
        //
        // Instance 
        //
        private static AnimatorWorker _instance;

        public static void CreateInstance()
        {
            if (_instance == null)
            {
                _instance = new AnimatorWorker();
            }
        }

        public static void DestroyInstance()
        {
            _instance = null;
        }

        public static AnimatorWorker Instance
        {
            get
            {
                return _instance;
            }
        }


        public void AddAnimator(Animator animator, int dtmsec, ref Matrix xform, Matrix[] bones, int iNearestLevel)
        {
            animator.Update(dtmsec, ref xform, ref bones, iNearestLevel);
        }

    }
}
