/*
 * Keeps particles in a vertex array, four vertices each, used as a ring of slots. Upload loads
 * settings, effect and texture and builds both buffers, and it must run first, since the other
 * calls read what it sets. AddParticle writes new particles at _firstFree; Update advances the
 * clock, retires old ones from _firstActive and moves live ones with the emitter. Draw copies the
 * array to the GPU when it changed and draws the live span in one or two runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Core.SceneGraph.Grx.PS
{
    /// <summary>
    /// GPU particles: each particle is a quad written once with its start position, velocity and
    /// time, and the vertex shader moves it from there. Particles live in a ring buffer between
    /// _firstActive and _firstFree and retire in order once older than Settings.Duration.
    /// </summary>
    public class ParticleSystem
    {
        /// <summary>
        /// Shared by every instance.
        /// </summary>
        private static Random _random = new Random();

        private GraphicsDevice _gdevice;
        private string _settingsName;
        private ParticleSettings _settings;
        private Effect _effect;
        private ParticleVertex[] _particles;
        private DynamicVertexBuffer _vertexBuffer;
        private IndexBuffer _indexBuffer;
        /// <summary>
        /// Ring indices count particles, not vertices. Equal indices mean empty, and one slot
        /// always stays free, so at most MaxParticles minus one are live.
        /// </summary>
        private int _firstActive;
        private int _firstFree;
        /// <summary>
        /// Set whenever _particles changes, so that Draw copies it to the vertex buffer once.
        /// </summary>
        private bool _bDirty;
        /// <summary>
        /// Seconds summed from Update calls; new particles are stamped with it.
        /// </summary>
        private float _fCurrentTime;
        /// <summary>
        /// Minimum and maximum vertical speed: taken from the settings on the first Upload only,
        /// then kept across reloads and changed only by SetVerticalSpeed.
        /// </summary>
        private Vector2 _verticalSpeed;
        private Vector2 _spiral;
        /// <summary>
        /// Rotates the random part of each new particle's velocity; TransformNormal ignores its
        /// translation.
        /// </summary>
        private Matrix _matrix = Matrix.Identity;
        private Vector3 _applyOffset;

        public ParticleSystem(GraphicsDevice gdevice, string settingsName)
        {
            _gdevice = gdevice;
            _settingsName = settingsName;
        }

        public ParticleSettings Settings
        {
            get { return _settings; }
        }

        public Matrix Matrix
        {
            get { return _matrix; }
            set { _matrix = value; }
        }

        /// <summary>
        /// Movement of the emitter since the last update.
        /// </summary>
        public Vector3 ApplyOffset
        {
            get { return _applyOffset; }
            set { _applyOffset = value; }
        }

        public bool IsDisposed
        {
            // True before the first Upload and after Dispose.
            get { return _vertexBuffer == null || _vertexBuffer.IsDisposed; }
        }

        public bool IsSomethingVisible
        {
            get { return _firstActive != _firstFree; }
        }

        public void Upload(ContentManager content)
        {
            // A reload frees the previous buffers and effect first.
            if (_vertexBuffer != null)
                Dispose();

            bool bFirst = _settings == null;
            _settings = content.Load<ParticleSettings>(_settingsName);
            if (bFirst)
                _verticalSpeed = new Vector2(_settings.MinVerticalVelocity, _settings.MaxVerticalVelocity);

            // Cloned because ContentManager hands out one shared instance per asset, and this
            // system sets its own parameters on it.
            _effect = content.Load<Effect>("shaders\\particles\\particleeffect").Clone();
            _effect.Parameters["Texture"].SetValue(content.Load<Texture2D>(_settings.TextureName));

            int max = _settings.MaxParticles;
            // Four vertices a particle; their corners are set once here, and AddParticle writes
            // the remaining fields.
            _particles = new ParticleVertex[max * 4];
            for (int i = 0; i < max; i++)
            {
                _particles[i * 4].Corner = new Short2(-1, -1);
                _particles[i * 4 + 1].Corner = new Short2(1, -1);
                _particles[i * 4 + 2].Corner = new Short2(1, 1);
                _particles[i * 4 + 3].Corner = new Short2(-1, 1);
            }
            _vertexBuffer = new DynamicVertexBuffer(_gdevice, ParticleVertex.VertexDeclaration, max * 4, BufferUsage.WriteOnly);

            // Two triangles a particle, (0,1,2) and (0,2,3) of its four vertices, so particle i's
            // indices start at i*6.
            ushort[] indices = new ushort[max * 6];
            for (int i = 0; i < max; i++)
            {
                indices[i * 6] = (ushort)(i * 4);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                indices[i * 6 + 3] = (ushort)(i * 4);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }
            _indexBuffer = new IndexBuffer(_gdevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            _indexBuffer.SetData<ushort>(indices);

            // The new array has every particle at time zero and the ring empty; the dirty flag
            // makes Draw upload it.
            _firstActive = _firstFree = 0;
            _bDirty = true;
        }

        public void Dispose()
        {
            // Expects the buffers and effect to exist, as they do after Upload.
            _vertexBuffer.Dispose();
            _indexBuffer.Dispose();
            _effect.Dispose();
            _vertexBuffer = null;
            _indexBuffer = null;
            _effect = null;
        }

        /// <summary>
        /// Retires every live particle at once.
        /// </summary>
        public void HardStop()
        {
            // The vertex data stays in place but falls outside the span that is drawn.
            _firstActive = _firstFree;
        }

        /// <summary>
        /// Angular speed (radians per second) and radius of the turn around the vertical axis.
        /// </summary>
        public void SetSpiralParams(float angularSpeed, float radius)
        {
            _spiral = new Vector2(angularSpeed, radius);
        }

        public void SetVerticalSpeed(float fMinVertSpeed, float fMaxVertSpeed)
        {
            _verticalSpeed = new Vector2(fMinVertSpeed, fMaxVertSpeed);
        }

        /// <summary>
        /// Dropped when the ring buffer is full.
        /// </summary>
        public void AddParticle(ref Vector3 pos, ref Vector3 vel)
        {
            // With MaxParticles 100, _firstFree 99 and _firstActive 0, next wraps to 0 and the
            // particle is dropped.
            int next = (_firstFree + 1) % _settings.MaxParticles;
            if (next == _firstActive)
                return;

            // A horizontal speed in a random direction of the XZ plane plus a vertical speed, each
            // picked uniformly between its minimum and maximum.
            float horizontal = MathHelper.Lerp(_settings.MinHorizontalVelocity, _settings.MaxHorizontalVelocity, (float)_random.NextDouble());
            float angle = (float)_random.NextDouble() * MathHelper.TwoPi;
            float vertical = MathHelper.Lerp(_verticalSpeed.X, _verticalSpeed.Y, (float)_random.NextDouble());
            // The random part is rotated by Matrix and then added to the caller's velocity.
            Vector3 velocity = vel + Vector3.TransformNormal(new Vector3(horizontal * (float)Math.Cos(angle), vertical, horizontal * (float)Math.Sin(angle)), _matrix);
            // Next(255) gives 0 to 254 for each channel.
            Color random = new Color((byte)_random.Next(255), (byte)_random.Next(255), (byte)_random.Next(255), (byte)_random.Next(255));

            // All four vertices of the slot get the same data; only the Corner set in Upload tells
            // them apart.
            for (int i = _firstFree * 4; i < _firstFree * 4 + 4; i++)
            {
                _particles[i].Position = pos;
                _particles[i].Velocity = velocity;
                _particles[i].Random = random;
                _particles[i].Time = _fCurrentTime;
            }
            _firstFree = next;
            _bDirty = true;
        }

        /// <summary>
        /// Ages the particles by dtmsec milliseconds and retires those past their life.
        /// </summary>
        public void Update(int dtmsec)
        {
            // dtmsec is in milliseconds: 16 adds 0.016 s.
            _fCurrentTime += dtmsec * 0.001f;

            // Particles are stamped in the order they are added, so the oldest sits at
            // _firstActive and the loop stops at the first one still younger than Duration. With
            // Duration 1 and the clock at 5.2, a particle stamped at 4.1 retires.
            while (_firstActive != _firstFree && _fCurrentTime - _particles[_firstActive * 4].Time >= _settings.Duration)
                _firstActive = (_firstActive + 1) % _settings.MaxParticles;

            // With Innertia, the emitter's movement is added to every live particle's start
            // position, so they follow the emitter.
            if (_settings.Innertia && _applyOffset != Vector3.Zero)
            {
                for (int p = _firstActive; p != _firstFree; p = (p + 1) % _settings.MaxParticles)
                {
                    for (int i = p * 4; i < p * 4 + 4; i++)
                        _particles[i].Position += _applyOffset;
                }
                _bDirty = true;
            }
        }

        public void Draw(RenderDataContext context, int idxSection)
        {
            if (IsDisposed || !IsSomethingVisible)
                return;

            if (_bDirty)
            {
                // Copies the whole array, free slots included.
                _vertexBuffer.SetData<ParticleVertex>(_particles);
                _bDirty = false;
            }

            EffectParameterCollection parameters = _effect.Parameters;
            parameters["View"].SetValue(context.ViewMatrix);
            parameters["Projection"].SetValue(context.ProjectionMatrix);
            parameters["ViewportScale"].SetValue(new Vector2(0.5f / _gdevice.Viewport.AspectRatio, -0.5f));
            parameters["CurrentTime"].SetValue(_fCurrentTime);
            parameters["Duration"].SetValue(_settings.Duration);
            parameters["Gravity"].SetValue(_settings.Gravity);
            parameters["StartSize"].SetValue(_settings.StartSize);
            parameters["EndSize"].SetValue(_settings.EndSize);
            parameters["Spiral"].SetValue(_spiral);

            _gdevice.SetVertexBuffer(_vertexBuffer);
            _gdevice.Indices = _indexBuffer;

            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Each particle is two triangles, and its first index is six times its slot.
                if (_firstActive < _firstFree)
                {
                    _gdevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, _firstActive * 6, (_firstFree - _firstActive) * 2);
                }
                else
                {
                    // Wrapped ring: first the run from _firstActive to the end, then the run from
                    // 0 to _firstFree. With MaxParticles 100, _firstActive 90 and _firstFree 5,
                    // this draws 10 particles from index 540 and then 5 from index 0.
                    _gdevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, _firstActive * 6, (_settings.MaxParticles - _firstActive) * 2);
                    // Skipped when _firstFree sits exactly at the start of the array.
                    if (_firstFree > 0)
                        _gdevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, _firstFree * 2);
                }
            }
        }

        /// <summary>
        /// Particles always go into the transparent list, with the material of their settings.
        /// </summary>
        internal void PutSectionIndex(int myIdx, List<int> _opaqueOrders, List<int> _opaqueMaterialInfo, List<int> _transOrders, List<int> _transMaterialInfo)
        {
            // The opaque lists are left as they are.
            _transOrders.Add(myIdx);
            _transMaterialInfo.Add(_settings.Material);
        }
    }
}
