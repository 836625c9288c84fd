using System.Collections.Generic;
using Build.Assets.Grx;
using Core.SceneGraph.Grx.Data;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Core.SceneGraph.Grx
{
	public class LightsContext
	{
		private int[] _types;
		private Vector4[] _colors;
		private Vector3[] _positions;
		private Vector3[] _directions;
		private Vector4[] _parameters;

		public LightsContext(int numLights)
		{
			_types = new int[numLights];
			for (var i = 0; i < numLights; i++) {
				_types[i] = (int)LightType.Off;
			}
			
			_colors = new Vector4[numLights];
			_positions = new Vector3[numLights];
			_directions = new Vector3[numLights];
			_parameters = new Vector4[numLights];
		}

		public bool IsEnable(int n){
			return (int) LightType.Off != _types[n];
		}

		public int[] LightTypes{
			get { return _types; }
		}

		public Vector4[] Colors
		{
			get { return _colors; }
			set { _colors = value; }
		}

		public Vector3[] Positions
		{
			get { return _positions; }
			set { _positions = value; }
		}

		public Vector3[] Directions
		{
			get { return _directions; }
			set { _directions = value; }
		}

		public Vector4[] Parameters
		{
			get { return _parameters; }
			set { _parameters = value; }
		}
    }

	public class RenderDataContext
	{
		public bool EnableClipPlane = false;
		public Vector4 AmbientColor;
        public Vector3 CameraPos;


        public Matrix ViewMatrix;
        public Matrix ViewInvMatrix;
        public Matrix ProjectionMatrix;
        public Matrix ProjectionFarMatrix;
        public Matrix ViewProjectionMatrix;
        public Matrix ViewProjectionFarMatrix;
        public Matrix ViewInvProjectionMatrix;
        public Matrix ViewInvProjectionFarMatrix;
        public Matrix RenderTarget2View;
        public Matrix RenderTarget2Projection;

        public Matrix ViewMatrixShadowMap0;
        public Matrix ProjectionMatrixShadowMap0;
        public Matrix ViewProjectionMatrixShadowMap0;
        public Vector3 PositionLightShadowMap0;

		public Plane ClipPlane = new Plane(0f, 1f, 0f, 0f);

        public LightsContext MainLights = new LightsContext( 2 );
        public LightsContext Lighting = new LightsContext( 2 );

		public Shading.ShadingTechnique ShadingType;

        public bool _wireFrame;

        public bool UsePreTransform;
        public Matrix PreTransformMatrix;

        public RenderTarget2D _renderTarget0;
		public RenderTarget2D _renderTarget1;
        public RenderTarget2D _renderTarget2;
        private List<Build.Assets.Grx.Light> _staticLights;
		internal List<Build.Assets.Grx.Light> StaticLights {
			get { return _staticLights; }
			set { _staticLights = value; }
		}
	}

	public class RenderData
	{
        private static GraphicsDevice _gdevice;

        private GrxObjectOrder _objects;

        private RenderTarget2D _renderTarget;

        private RenderDataContext context = new RenderDataContext();

        internal RenderData(int capacity, Shading.ShadingTechnique shadingType, GraphicsDevice gdevice)
		{
            _gdevice = gdevice;
            context.ShadingType = shadingType;

            context.ViewMatrix = Matrix.Identity;
            context.ViewInvMatrix = Matrix.Identity;
            context.ViewProjectionMatrix = Matrix.Identity;
            context.ViewProjectionFarMatrix = Matrix.Identity;
            context.ViewInvProjectionMatrix = Matrix.Identity;
            context.ViewInvProjectionFarMatrix = Matrix.Identity;

            context.ViewMatrixShadowMap0 = Matrix.Identity;
            context.ProjectionMatrixShadowMap0 = Matrix.Identity;
            context.PositionLightShadowMap0 = Vector3.Zero;
            _cullingType = CullMode.CullCounterClockwiseFace;

            WireFrame = false;
		}

        internal RenderData( int capacity, Shading.ShadingTechnique shadingType, GraphicsDevice gdevice, int width, int height, bool mipMap, SurfaceFormat surfaceFormat, DepthFormat depthFormat, int iMultisampleCount )
            : this( capacity, shadingType, gdevice )
		{
			_renderTarget = new RenderTarget2D( gdevice, width, height, mipMap, surfaceFormat, depthFormat, iMultisampleCount, RenderTargetUsage.DiscardContents );
		}

		public void Reset()
		{
			_objects = null;
            if (_renderTarget != null)
                _renderTarget.Dispose();
            _renderTarget = null;
            context.UsePreTransform = false;

        }

        private CullMode _cullingType;
        public CullMode CullingType
        {
            get { return _cullingType; }
            set { _cullingType = value; }

        }


        public void ActiveRenderTarget()
        {
            _gdevice.SetRenderTarget(_renderTarget);
        }

        public void ActiveRenderTargets( RenderData rtTwo )
        {
            _gdevice.SetRenderTargets(rtTwo._renderTarget, _renderTarget);
        }

        public void ResolveRenderTarget()
        {
            _gdevice.SetRenderTarget(null);
        }


        public void Clear( bool bColor, bool bDepth, Vector4 color, int iStencil )
        {
            if (bColor)
            {
                if (bDepth)
                {
                    _gdevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, color, 1f, iStencil);
                }
                else
                {
                    _gdevice.Clear(ClearOptions.Target, color, 1f, iStencil);
                }
            }
            else
            {
                if (bDepth)
                {
                    _gdevice.Clear(ClearOptions.DepthBuffer, color, 1f, iStencil);
                }
                else
                {
                    _gdevice.Clear(ClearOptions.Stencil, color, 1f, iStencil);
                }
            }
            context._renderTarget0 = null;
            context._renderTarget1 = null;
            context._renderTarget2 = null;

        }

        public void SetMatrix(Matrix projection, Matrix projectionFar, Matrix view)
        {
            context.ProjectionMatrix = projection;
            context.ProjectionFarMatrix = projectionFar;
            context.ViewMatrix = view;

            Matrix.Invert(ref view, out context.ViewInvMatrix);
            context.ViewProjectionMatrix = context.ViewMatrix * projection;
            context.ViewProjectionFarMatrix = context.ViewMatrix * projectionFar;

            context.CameraPos = context.ViewInvMatrix.Translation;
        }

        internal void SetMatrixRenderTarget2(Matrix projection, Matrix view)
        {
            context.RenderTarget2View = view;
            context.RenderTarget2Projection = projection;
        }
        public void GetViewMatrixShadowMap0(out Matrix msm0)
        {
            msm0 = context.ViewMatrixShadowMap0;
        }

        public void GetProjectionMatrixShadowMap0(out Matrix msm0)
        {
            msm0 = context.ProjectionMatrixShadowMap0;
        }


        public void SetMatrixShadowMap0(Matrix proj, Matrix view)
        {
            context.ProjectionMatrixShadowMap0 = proj;
            context.ViewMatrixShadowMap0 = view;
            Matrix.Multiply(ref view, ref proj, out context.ViewProjectionMatrixShadowMap0);
        }

        public void SetLightPositionShadowMap0(Vector3 vPos)
        {
            context.PositionLightShadowMap0 = vPos;
        }

        public void GetLightPositionShadowMap0(out Vector3 vPos)
        {
            vPos = context.PositionLightShadowMap0;
        }

        public void SetRenderTarget0(RenderTarget2D renderTarget2D)
        {
            context._renderTarget0 = renderTarget2D;
        }

        public void SetRenderTarget1(RenderTarget2D renderTarget2D)
        {
            context._renderTarget1 = renderTarget2D;
        }

        public void SetRenderTarget2(RenderTarget2D renderTarget2D)
        {
            context._renderTarget2 = renderTarget2D;
        }

        public void Submit(GrxObjectOrder objects)
        {
            _objects = objects;
        }


		public bool WireFrame { get { return context._wireFrame; } set { context._wireFrame = value; } }

		public bool EnableClipPlane {
			get { return context.EnableClipPlane; }
			set { context.EnableClipPlane = value; }
		}

		public Plane ClipPlane {
			get { return context.ClipPlane; }
			set { context.ClipPlane = value; }
		}

		public RenderTarget2D GetRenderTarget()
		{
			return _renderTarget;
		}

        int m_numVertices = 0;
        int m_numFaces = 0;
		internal void Draw(FlagsObject flags)
        {
            m_numVertices = 0;
            m_numFaces = 0;

			int prev_material = -1;

            SetRenderState(0, _cullingType, context._wireFrame);

            // Render objects that don't have any transparent primitives,

            int index = 0;

            foreach (int val in _objects.OpaqueIndexOrders)
			{
                var info = _objects.Objects[val & 0xffff];
			
				if ((info.Flags & FlagsObject.Visible) != 0 && ( info.Flags & flags )!=0)
				{
                    int objectMaterial = _objects.OpaqueMaterialInfo[index];
					
					if ( objectMaterial != prev_material)
					{
                        SetRenderState(objectMaterial, _cullingType, context._wireFrame);
					}

                    int idx = val >> 16;
                    context.Lighting.LightTypes[0] = (int)LightType.Off;
                    context.Lighting.LightTypes[1] = (int)LightType.Off;

					info.Draw(context, idx);

                    prev_material = objectMaterial;
				}
                index++;
			}

            
            // Do the same rendering for transparent objects
			prev_material = 0;
			SetRenderState(0, _cullingType, context._wireFrame);
            index = 0;
            foreach (int val in _objects.TransIndexOrders)
			{
                var info = _objects.Objects[val & 0xffff];

				if ((info.Flags & FlagsObject.Visible) != 0 &&  ( info.Flags & flags )!=0 )
				{
                    int objectMaterial = _objects.TransMaterialInfo[index];

                    if (objectMaterial != prev_material)
					{
                        SetRenderState(objectMaterial, _cullingType, context._wireFrame);
					}

                    int idx = val >> 16;
                    context.Lighting.LightTypes[0] = (int)LightType.Off;
                    context.Lighting.LightTypes[1] = (int)LightType.Off;

                    info.Draw(context,idx);

                    prev_material = objectMaterial;
				}
                index++;
			}
		}

		internal void DrawAll(FlagsObject flagsObject)
		{
            foreach( var info in _objects.Objects )
			{
                if ((info.Flags & FlagsObject.Visible) != 0 && (info.Flags & flagsObject) != 0)
                    info.Draw(context);
			}
		}

		internal void DrawOpaque(FlagsObject flagsObject)
		{
            _gdevice.BlendState = BlendState.Opaque;
            _gdevice.RasterizerState = RenderStates.RS_CullCCF_Solid;
            foreach (var info in _objects.Objects)
			{
                if ((info.Flags & FlagsObject.Visible) != 0 && (info.Flags & flagsObject) != 0)
                    info.DrawOpaque(context);
			}
		}

        internal void DrawShadow( FlagsObject flagsObject )
        {
            int index = 0;
            foreach ( var info in _objects.Objects )
            {
                
                if ( _objects.Testing[index] && ( info.Flags & flagsObject ) != 0 && info.ShadowModel!=null )
                   info.ShadowModel.DrawWithMeshParams( context, info.MeshParams );
                index++;
            }
        }

		internal static void SetRenderState(int material, CullMode _cullingType, bool bWired)
		{
			bool bZWrite = false;
            switch (material & (~((int)MaterialFlags.SelfIlluminated | (int)MaterialFlags.Glossy)))
            {
                case (int)MaterialFlags.Solid:
                    _gdevice.BlendState = RenderStates.BS_Blending;
                    _gdevice.DepthStencilState = RenderStates.DS_Blending_ZWrite;
                    bZWrite = true;
                    break;
                case (int)MaterialFlags.Opaque:
                    _gdevice.BlendState = BlendState.Opaque;
                    _gdevice.DepthStencilState = RenderStates.DS_Opaque;
                    break;
                case (int)MaterialFlags.Alpha:
                    _gdevice.BlendState = RenderStates.BS_Blending;
                    _gdevice.DepthStencilState = RenderStates.DS_Blending;
                    break;
                case (int)MaterialFlags.Add:
                    _gdevice.BlendState = RenderStates.BS_SaturateBlending;
                    _gdevice.DepthStencilState = RenderStates.DS_Blending;
                    bZWrite = true;
                    break;
                case (int)MaterialFlags.AlphaSolid:
                    _gdevice.BlendState = RenderStates.BS_Blending;
                    _gdevice.DepthStencilState = RenderStates.DS_Blending;
                    break;
                case (int)MaterialFlags.AddSolid:
                    _gdevice.BlendState = BlendState.Additive;
                    _gdevice.DepthStencilState = RenderStates.DS_Blending;
                    break;
                case (int)MaterialFlags.AlphaMask:
                    _gdevice.BlendState = BlendState.NonPremultiplied;
                    _gdevice.DepthStencilState = RenderStates.DS_Blending;
                    break;
                case (int)MaterialFlags.Custom:
                    _gdevice.BlendState = BlendState.Opaque;
                    _gdevice.DepthStencilState = RenderStates.DS_Blending;
                    break;
                default:
#if DEBUG
				throw new System.Exception("RenderStateGroup not found");
#else
                    break;
#endif
            }

            RenderStates.RasterizerType rasterizerType = bWired ? RenderStates.RasterizerType.CullNone_Wired : RenderStates.RasterizerType.CullNone_Solid;

            if (bZWrite == false && ((material & (int)MaterialFlags.SelfIlluminated) == 0))
			{
                rasterizerType = (RenderStates.RasterizerType)((int)rasterizerType + (int)_cullingType);
			}

            if ((material & (int)MaterialFlags.Glossy) != 0)
			{
                rasterizerType = (RenderStates.RasterizerType)((int)rasterizerType+6) ;
			}
            
            _gdevice.RasterizerState = RenderStates.RS_Array[(int)rasterizerType];

		}

        public void SetMainLights(Core.SceneGraph.Scene.Light fillLight, Core.SceneGraph.Scene.Light keyLight, ref Vector4 ambient)
        {
            context.AmbientColor = ambient;
            if (keyLight != null)
            {
                context.MainLights.LightTypes[0] = (int)keyLight.Type;
                context.MainLights.Colors[0] = keyLight.Color;
                context.MainLights.Positions[0] = keyLight.Position;
                context.MainLights.Directions[0] = keyLight.Orientation;
                context.MainLights.Parameters[0] = new Vector4(keyLight.Attenuation.X, keyLight.Attenuation.Y, keyLight.Angles.X, keyLight.Angles.Y);
                
            }
            else
            {
                context.MainLights.LightTypes[0] = (int) LightType.Off;
            }
            if (fillLight != null)
            {
                context.MainLights.LightTypes[1] = (int)fillLight.Type;
                context.MainLights.Colors[1] = fillLight.Color;
                context.MainLights.Positions[1] = fillLight.Position;
                context.MainLights.Directions[1] = fillLight.Orientation;
                context.MainLights.Parameters[1] = new Vector4(fillLight.Attenuation.X, fillLight.Attenuation.Y, fillLight.Angles.X, fillLight.Angles.Y);
            }
            else
            {
                context.MainLights.LightTypes[1] = (int)LightType.Off;
            }
        }

        public void SetLights(List<Build.Assets.Grx.Light> list)
        {
            context.StaticLights = list;
        }

        public void DisableLights(Vector4 ambient)
        {
            context.AmbientColor = ambient;
            for (int i = 0; i < context.Lighting.LightTypes.Length; i++)
            {
                context.Lighting.LightTypes[i] = (int)LightType.Off;
            }
        }

        public void SetPreTransformMatrix( bool bEnable, ref Matrix transfroem )
        {
            context.UsePreTransform = bEnable;
            context.PreTransformMatrix = transfroem;
        }

        public void GetStats(out int numVertices, out int numFaces)
        {
            numVertices = m_numVertices;
            numFaces = m_numFaces;
        }


        public void _DrawStaticLights()
        {
            if( context.StaticLights!=null)
			foreach (Build.Assets.Grx.Light light in context.StaticLights)
			{
				Vector3 _lightpos=new Vector3(light.Position.X,0,light.Position.Z);

				Matrix mw = GrxScene.CurrentCamera.World;

				Vector3 _campos=new Vector3(mw.Translation.X,0, GrxScene.CurrentCamera.World.Translation.Z);

				float cr = light.Color.X;
				float cg = light.Color.Y;
				float cb = light.Color.Z;

				uint corR = (uint)((ushort)(cr * 255f)) <<16;
				uint corG = (uint)((ushort)(cg * 255f)) <<8;
				uint corB = (uint)(ushort)(cb * 255f);

				switch (light.Type)
				{
					case LightType.Off:
						break;
					case LightType.Pop:
						break;
					case LightType.Spot:
						break;
				}
			}
		}


	}
}
