using JigLibX.Physics;
using JigLibX.Math;

using Microsoft.Xna.Framework;

namespace Core.Physic.Controllers
{
    /// <summary>
    /// Almacena el valor de salida del la controladora
    /// </summary>
    struct ChipBoxOutput
    {
        /// <summary>
        /// The World and Body versions hold the same quantities in world space and in body space.
        /// </summary>
        public Vector3 ForceWorld;
        public Vector3 ForceBody;
        public Vector3 ForceAngularWorld;
        public Vector3 ForceAngularBody;
    }

    /// <summary>
    /// Interface para definir cualquier controladora genérica.
    /// </summary>
    interface ControllerChipBox
    {
        /// <summary>
        /// dt is the time step of the frame.
        /// </summary>
        void Update(float dt);
    }
}
