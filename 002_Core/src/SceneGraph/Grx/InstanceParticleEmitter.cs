/*
 * Emits particles into a ParticleSystem at a fixed rate along the path the instance moved between
 * updates, and passes drawing and section sorting on to that system. Update converts milliseconds
 * to seconds and carries unused time between calls, so fractional particles accumulate. It spreads
 * each frame's particles evenly between the previous and the current position. While Playing is
 * false the schedule still advances but no particle is added. Turning playback on resets the
 * leftover time and the previous position, so no burst or streak appears from time spent stopped.
 */
using System;
using Core.SceneGraph.Grx.PS;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Core.SceneGraph.Grx
{
    /// <summary>
    /// Instancia de un emisor de particulas
    /// </summary>
    public class InstanceParticleEmitter : Instance
    {
        ParticleSystem particleSystem;
        /// <summary>
        /// Seconds per particle, set through NumParticles.
        /// </summary>
        float timeBetweenParticles;
        Vector3 previousPosition;

        /// <summary>
        /// Time not yet used up by a whole particle, carried into the next Update.
        /// </summary>
        float timeLeftOver;

        private bool _bPlaying;

        /// <summary>
        /// Emisor de particulas
        /// </summary>
        /// <param name="gdevice"></param>
        /// <param name="particleSystem"></param>
        /// <param name="position"></param>
        /// <param name="particlesPerSecond"></param>
        public InstanceParticleEmitter(int id, GraphicsDevice gdevice, FlagsObject flags, ParticleSystem particleSystem, Vector3 position, float particlesPerSecond)
            : base(id, flags)
        {
            this.particleSystem = particleSystem;
            // Setting NumParticles first makes timeBetweenParticles valid before the next line
            // copies it.
            this.NumParticles = particlesPerSecond;
            timeLeftOver = timeBetweenParticles;
            this.previousPosition = position;
            // A 1000-radius sphere is used until Upload replaces it with the system's
            // VolumenUpdate radius.
            boundingSphereModel = new BoundingSphere(Vector3.Zero, 1000f);
            boundingBox = BoundingBox.CreateFromSphere(boundingSphereModel);

            _bPlaying = false;
        }

        /// <summary>
        /// Establece el numero de particulas por segundo
        /// </summary>
        public float NumParticles
        {
            set
            {
                // For example, 20 per second gives 0.05 s. A value of 0 gives positive infinity,
                // so the emission loop never runs.
                timeBetweenParticles = 1f / value;
                timeLeftOver = timeBetweenParticles;
            }
        }

        public override bool IsDisposed
        {
            get
            {
                return particleSystem.IsDisposed;
            }
        }

        public bool Playing
        {
            get
            {
                return _bPlaying;
            }
            set
            {
                _bPlaying = value;
                // Resetting here avoids a catch-up burst and a streak from the old position when
                // playback starts.
                if (value)
                {
                    timeLeftOver = timeBetweenParticles;
                    previousPosition = Position;
                }
            }
        }

        public void HardStop()
        {
            _bPlaying = false;
            particleSystem.HardStop();
        }

        public bool IsSomethingVisible
        {
            get
            {
                return particleSystem.IsSomethingVisible;
            }
        }

        public void SetSpiralParams(float angularSpeed, float radius)
        {
            particleSystem.SetSpiralParams(angularSpeed, radius);
        }

        public void SetVerticalSpeed(float fMinVertSpeed, float fMaxVertSpeed)
        {
            particleSystem.SetVerticalSpeed(fMinVertSpeed, fMaxVertSpeed);
        }

        public void Upload(ContentManager content)
        {
            particleSystem.Upload(content);

            // The bound is sized from the loaded settings, so culling depends on Upload having
            // run.
            boundingSphereModel = new BoundingSphere(Vector3.Zero, particleSystem.Settings.VolumenUpdate);
            boundingBox = BoundingBox.CreateFromSphere(boundingSphereModel);
            UpdateBound();
        }

        /// <summary>
        /// Libera recursos
        /// </summary>
        public void Dispose()
        {
            // The system is kept, so Engine.LoadContent can upload it again.
            if (!particleSystem.IsDisposed)
            {
                particleSystem.Dispose();
            }
        }

        /// <summary>
        /// Actualiza el emisor
        /// </summary>
        /// <param name="dtmsec">Tiempo en milisegundos</param>
        internal override void Update(int dtmsec)
        {
            float dt = dtmsec * 0.001f;

            // Update the particle system.
            particleSystem.Matrix = _xformUpdate;
            // Offset by how far the emitter moved since the last update.
            particleSystem.ApplyOffset = Position - previousPosition;

            // If there is time left over from the previous update, use
            // that before we start trying to create any new particles.
            if (dt > 0f)
            {
                Vector3 momentum;
                // With Innertia set, particles get no velocity from the emitter's movement.
                if (particleSystem.Settings.Innertia)
                {
                    momentum = Vector3.Zero;
                }
                else
                {
                    momentum = ((Position - previousPosition) / dt);
                }

                // For example, with a spacing of 0.05, a leftover of 0.02 and dt 0.1, time is 0.12
                // and currentTime starts at −0.02. Particles are placed at mu 0.3 and 0.8, and
                // 0.02 is carried over.
                float time = timeLeftOver + dt;
                float currentTime = -timeLeftOver;

                // Create the correct number of particles for this time step.
                while (time >= timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    time -= timeBetweenParticles;

                    float mu = currentTime / dt;
                    Vector3 pos = Vector3.Lerp(previousPosition, Position, mu);

                    // Time is consumed even when not playing, so stopping does not store up
                    // particles.
                    if (_bPlaying)
                    {
                        particleSystem.AddParticle(ref pos, ref momentum);
                    }
                }

                // Store any time we didn't use, so it can be part of the next update.
                timeLeftOver = time;
            }

            // Updated after emission, so the next frame interpolates from here.
            previousPosition = Position;

            particleSystem.Update(dtmsec);
        }

        internal override void Draw(RenderDataContext context)
        {
            particleSystem.Draw(context, 0);
        }

        internal override void DrawOpaque(RenderDataContext context)
        {
            particleSystem.Draw(context, 0);
        }

        internal override void DrawWithMeshParams(RenderDataContext context, InstanceParams[] meshParams)
        {
            particleSystem.Draw(context, 0);
        }

        internal override void Draw(RenderDataContext context, int idxSection)
        {
            particleSystem.Draw(context, idxSection);
        }

        internal override void GetStats(out int numVertices, out int numFaces)
        {
            // Stats are reported as zero vertices and zero faces.
            numVertices = 0;
            numFaces = 0;
        }

        public override int GetIdxMesh(string name)
        {
            return 0;
        }

        public override int GetMeshCount()
        {
            return 1;
        }

        internal override void PutSectionIndex(int myIdx,
            System.Collections.Generic.List<int> _opaqueOrders,
            System.Collections.Generic.List<int> _opaqueMaterialInfo,
            System.Collections.Generic.List<int> _transOrders,
            System.Collections.Generic.List<int> _transMaterialInfo)
        {
            particleSystem.PutSectionIndex(myIdx, _opaqueOrders, _opaqueMaterialInfo, _transOrders, _transMaterialInfo);
        }

        internal override float? Test(ref Ray ray)
        {
            // Rays never hit a particle emitter.
            return null;
        }

        internal override PlaneIntersectionType Test(ref Plane plane)
        {
            // Plane tests always report Back.
            return PlaneIntersectionType.Back;
        }

        internal override PlaneIntersectionType Test(Plane[] planes)
        {
            return PlaneIntersectionType.Back;
        }

        internal override bool Test(ref BoundingFrustum frustrum)
        {
            // Only the bounding sphere is tested. Anything except Disjoint counts as visible.
            ContainmentType contains = frustrum.Contains(this.BoundingSphere);
            return !(contains == ContainmentType.Disjoint);
        }
    }
}
