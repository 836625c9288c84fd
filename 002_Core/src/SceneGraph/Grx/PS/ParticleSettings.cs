using Microsoft.Xna.Framework;
using Build.Assets.Grx;

namespace Core.SceneGraph.Grx.PS
{
    /// <summary>
    /// Settings asset of a particle system, loaded by name through the content manager.
    /// </summary>
    public class ParticleSettings
    {
        public string TextureName;
        /// <summary>
        /// Size of the ring buffer: particles added while it is full are dropped.
        /// </summary>
        public int MaxParticles = 100;
        /// <summary>
        /// Life of each particle in seconds.
        /// </summary>
        public float Duration = 1f;
        public float MinHorizontalVelocity = 0f;
        public float MaxHorizontalVelocity = 0f;
        public float MinVerticalVelocity = 0f;
        public float MaxVerticalVelocity = 0f;
        public Vector3 Gravity = Vector3.Zero;
        public float StartSize = 1f;
        public float EndSize = 1f;
        /// <summary>
        /// MaterialInfo code of the transparent pass.
        /// </summary>
        public int Material = MaterialInfo.Particles_NoZWrite_Saturate;
        /// <summary>
        /// Radius of the emitter's bound.
        /// </summary>
        public float VolumenUpdate = 100f;
        /// <summary>
        /// True: live particles move along with the emitter and take none of its velocity.
        /// </summary>
        public bool Innertia = false;
    }
}
