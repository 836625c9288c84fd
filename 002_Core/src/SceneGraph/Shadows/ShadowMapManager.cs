/*
 * Renders a single-channel depth texture for shadow mapping. Callers register occluding model
 * instances and set the shadow camera's view; RenderTextureDepth then updates the registered
 * objects against an orthographic box placed by the main camera's view, passes the shadow camera's
 * matrices as shadow matrix 0 and the main camera's as the regular matrices, draws into the float
 * render target and resolves it so GetTextureDepth can hand the result to later passes.
 */
namespace Core.SceneGraph.Shadows
{
    using Core.SceneGraph.Grx;
    using Core.SceneGraph.Grx.Data;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using Build.Assets.Nemesis;

    public class ShadowMapManager
    {
        public ShadowMapManager(GraphicsDevice device, int iRenderTargetSize)
        {
            _device = device;

            // Built with field of view 75, viewport aspect and range 1 to 1000; RenderTextureDepth
            // later calls SetOrthogonal(600, 600, 0.5, 1000) on it every frame.
            _camera_sm = new Camera(75, (float)device.Viewport.Width / (float)device.Viewport.Height, 1f, 1000f );
            _camera_sm.World = Matrix.Identity;

            _object_sm = new GrxObjectOrder(16);

            // Square target of iRenderTargetSize texels per side, one 32-bit float each and no
            // depth buffer, drawn with the ShadowMap shading technique.
            _render_sm = Engine.CreateRenderData(32,
                Grx.Shading.ShadingTechnique.ShadowMap,
                iRenderTargetSize, iRenderTargetSize,
                false,
                SurfaceFormat.Single,
                DepthFormat.None);

            _boundingDiscarUpdate = new BoundingFrustum(Matrix.Identity);

            // An 850 x 700 box from 0.5 to 700, multiplied with the main camera's view to bound
            // which occluders get updated.
            _ortho = Matrix.CreateOrthographic(850, 700, 0.5f, 700);
        }
        //---------------------------------------------------------------------------
        /// <summary>
        /// View matrix is saved in cameraShadowMap
        /// </summary>
        public void SetViewMatrix(ref Matrix view)
        {
            _camera_sm.View = view;
        }
        //---------------------------------------------------------------------------
        public void AddInstanceOcclusor(InstanceXNAModel instance)
        {
            // Objects and Testing stay the same length; every new occluder starts with a false
            // Testing flag.
            _object_sm.Objects.Add(instance);
            _object_sm.Testing.Add(false);
        }
        //---------------------------------------------------------------------------
        public void RemoveInstanceOcclusor(InstanceXNAModel instance)
        {
            // Testing is shortened from its end rather than at the removed object's position,
            // which keeps the two lengths equal; an instance that was never added changes nothing.
            if (_object_sm.Objects.Count > 0)
                if (_object_sm.Objects.Remove(instance) == true)
                    _object_sm.Testing.RemoveAt(_object_sm.Testing.Count - 1);
        }
        //---------------------------------------------------------------------------
        internal void RenderTextureDepth(Camera viewCamera, int dtmsec)
        {
            _camera_sm.SetOrthogonal(600, 600, 0.5f, 1000);

            _render_sm.SetMatrixShadowMap0(_camera_sm.Projection, _camera_sm.View);

            // The update volume follows the main camera's view but uses the fixed _ortho box
            // instead of the main projection.
            _boundingDiscarUpdate.Matrix = Matrix.Multiply(viewCamera.View, _ortho);
            _object_sm.UpdateObjects(dtmsec, ref _boundingDiscarUpdate);

            _device.DepthStencilState = DS_ShadowRender;
            _device.BlendState = BlendState.Opaque;
            _render_sm.CullingType = CullMode.None;

            _render_sm.SetMatrix(viewCamera.Projection, viewCamera.Projection, viewCamera.View);
            // The target must be active before Clear and drawing, and ResolveRenderTarget must
            // follow the draw before the texture from GetTextureDepth is read.
            _render_sm.ActiveRenderTarget();
            _render_sm.Clear(true, false, Vector4.Zero, 0);
            _render_sm.Submit(_object_sm);
            _render_sm.DrawShadow(FlagsObject.Visible);
            _render_sm.ResolveRenderTarget();
        }
        //---------------------------------------------------------------------------
        internal Microsoft.Xna.Framework.Graphics.RenderTarget2D GetTextureDepth()
        {
            // Holds the depth image written by the latest RenderTextureDepth call.
            return _render_sm.GetRenderTarget();
        }
        //---------------------------------------------------------------------------
        internal void GetWorldTranslation(out Vector3 worldTranslation)
        {
            // The constructor sets World to identity, so this is the zero vector unless World is
            // changed through CameraShadowMap.
            worldTranslation = _camera_sm.World.Translation;
        }
        //---------------------------------------------------------------------------
        internal Camera CameraShadowMap { get { return _camera_sm; } }
        //---------------------------------------------------------------------------
        internal void _SaveDiskTextureDepth(string path)
        {
        }
        //---------------------------------------------------------------------------

        private static DepthStencilState DS_ShadowRender = new DepthStencilState();

        private GraphicsDevice _device;

        Matrix _ortho;

        /// <summary>
        /// Reused every frame; only its Matrix is replaced.
        /// </summary>
        private BoundingFrustum _boundingDiscarUpdate;
        private GrxObjectOrder _object_sm;
        private Camera _camera_sm;
        private RenderData _render_sm;
    }
}
