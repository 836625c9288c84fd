/*
 * Serves as the abstract base for drawable scene objects. It keeps an unscaled placement matrix, a
 * per-axis scale, flag bits, per-mesh InstanceParams and bounds that are rebuilt only when needed.
 * Placement and scale setters mark the bounds dirty, and reading BoundingSphere or calling
 * UpdateBound rebuilds the world sphere and box from the model-space sphere that subclasses
 * provide. Each frame, UpdateWorld bakes scale into a second matrix and raises a flag;
 * UpdateLights only acts while that flag is up; Update stamps the scene time, moves any shadow
 * model and drops the flag. Subclasses supply drawing, hit tests and mesh lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Core.SceneGraph.Grx.Animation;
using Core.SceneGraph.Helpers;
using Core.SceneGraph.Scene;
using Build.Assets.Grx;

namespace Core.SceneGraph.Grx
{
    /// <summary>
    /// Instances can only be built through the internal constructor, so every subclass has to live
    /// in this assembly.
    /// </summary>
    public abstract class Instance
    {
        protected int _id;
        protected FlagsObject _flags = FlagsObject.None;


        /// <summary>
        /// Placement without scale; all transform setters write here, and the bounds read only its
        /// Translation.
        /// </summary>
        protected Matrix _xform = Matrix.Identity;
        /// <summary>
        /// World matrix with scale folded into its basis rows. UpdateWorld rebuilds it and Update
        /// hands it to the shadow model.
        /// </summary>
        protected Matrix _xformUpdate = Matrix.Identity;
        protected BoundingBox boundingBox;
        /// <summary>
        /// Model-space sphere that subclasses set; UpdateBoundingSphere scales and offsets a copy
        /// of it and leaves this field unchanged.
        /// </summary>
        protected BoundingSphere boundingSphereModel;
        BoundingSphere boundingSphere;
        /// <summary>
        /// Starts true so the first read of BoundingSphere builds the world sphere and box.
        /// </summary>
        bool bDirtyBSphere = true;
        protected Vector3 _scale = Vector3.One;
        /// <summary>
        /// True only when some scale component is more than 0.01 away from 1; SetScale sets it.
        /// </summary>
        protected bool _bHaveScale = false;
        
        protected bool bShowBoundingBox;
        protected bool bShowBoundingSphere;
        protected string _name;
        protected int _numSections = 0;
        protected object _userTag;
        InstanceXNAModel _shadower = null;
        /// <summary>
        /// One entry per mesh section; every per-mesh setter indexes this array, and most of them
        /// treat -1 as no mesh.
        /// </summary>
        protected InstanceParams[] _meshParams;
        int _drawOrder;
        protected Animator _animator;
        Scene.QuadtreeNode _mySceneNode;
        /// <summary>
        /// Raised by UpdateWorld and cleared by Update; UpdateLights does nothing while it is
        /// false.
        /// </summary>
        bool _bUpdateWorld;
        /// <summary>
        /// Stays -1 until Update first runs; after that it holds the scene stamp seen at the last
        /// Update.
        /// </summary>
        protected int _iMyTimeStamp = -1;

        internal Instance(int id, FlagsObject flags)
        {
            _id = id;
            _flags = flags;
            _bUpdateWorld = false;
            
            // New instances sit at draw order 500 until DrawOrder is set.
            _drawOrder = 500;
        }
        
        public abstract bool IsDisposed
        {
            get;
        }

        public int Id
        {
            get { return _id; }
        }

        public FlagsObject Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        /// <summary>
        /// Returns false when the instance was never placed in a scene node, otherwise the node's
        /// own Remove result; _mySceneNode itself is left unchanged here.
        /// </summary>
        public bool SceneRemove()
        {
            bool ok = false;
            if (_mySceneNode != null)
            {
                ok = _mySceneNode.Remove(this);
            }
            return ok;
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gives the unscaled placement; only UpdateWorld builds the scaled world matrix.
        /// </summary>
        public void GetXForm(ref Matrix m)
        {
            m = this._xform;
        }

        public Matrix XForm
        {
            get { return _xform; }
        }

        public void SetXForm(ref Matrix m)
        {
            this._xform = m;
            bDirtyBSphere = true;

        }

        public void SetXForm(Matrix m)
        {
            this._xform = m;
            bDirtyBSphere = true;
        }

        public void SetScale(ref Vector3 scale)
        {
            bDirtyBSphere = true;
            _scale = scale;

            // MathHelper.Distance is the absolute difference. A scale of (1.005, 1, 1) therefore
            // counts as unscaled, and UpdateWorld and the bounds ignore it, while (1, 1.02, 1)
            // sets the flag.
            _bHaveScale = ((MathHelper.Distance(_scale.X, 1.0f) > 0.01f) || (MathHelper.Distance(_scale.Y, 1.0f) > 0.01f) || (MathHelper.Distance(_scale.Z, 1.0f) > 0.01f));
        }

        public void GetScale(out Vector3 scale)
        {
            scale = _scale;
        }

        public Vector3 Position
        {
            get
            {
                return _xform.Translation;
            }
            set
            {
                // Matrix is a struct held in a field, so this writes the translation row in place.
                // Only the bounds are marked dirty; _xformUpdate is not refreshed until
                // UpdateWorld runs.
                _xform.Translation = value;
                bDirtyBSphere = true;
            }
        }

        public void GetPosition(out Vector3 currentTranslation)
        {
            currentTranslation = _xform.Translation;
        }

        public bool Visible
        {
            // Each flag property tests or sets one bit of _flags and leaves the other bits as they
            // were.
            get { return ((_flags & FlagsObject.Visible) != 0); }
            set
            {
                if (value)
                {
                    _flags = _flags | FlagsObject.Visible;
                }
                else
                {
                    _flags = _flags & ~FlagsObject.Visible;
                }
            }
        }

        public bool ReceiveShadows
        {
            get { return ((_flags & FlagsObject.ReceiveShadow) != 0); }
            set
            {
                if (value)
                {
                    _flags = _flags | FlagsObject.ReceiveShadow;
                }
                else
                {
                    _flags = _flags & ~FlagsObject.ReceiveShadow;
                }
            }
        }

        public bool CastShadows
        {
            get { return ((_flags & FlagsObject.CastShadow) != 0); }
            set
            {
                if (value)
                {
                    _flags = _flags | FlagsObject.CastShadow;
                }
                else
                {
                    _flags = _flags & ~FlagsObject.CastShadow;
                }
            }
        }

        public bool Static
        {
            get { return ((_flags & FlagsObject.Static) != 0); }
            set
            {
                if (value)
                {
                    _flags = _flags | FlagsObject.Static;
                }
                else
                {
                    _flags = _flags & ~FlagsObject.Static;
                }
            }
        }

        public InstanceXNAModel ShadowModel
        {
            get { return _shadower; }
            set { _shadower = value; }
        }

        /// <summary>
        /// Returns the box last built by UpdateBoundingSphere without checking the dirty flag.
        /// After a move it keeps the old box until BoundingSphere is read or UpdateBound runs.
        /// </summary>
        public BoundingBox BoungindBox
        {
            get { return boundingBox; }
        }

        public BoundingSphere BoundingSphere
        {
            get
            {
                // Recomputes only when dirty, and the rebuild also replaces boundingBox as a side
                // effect of this getter.
                if (bDirtyBSphere)
                    UpdateBoundingSphere();
                return boundingSphere;
            }
        }

        public bool ShowBoundingBox
        {
            get { return bShowBoundingBox; }
            set { this.bShowBoundingBox = value; }
        }

        public bool ShowBoundingSphere
        {
            get { return bShowBoundingSphere; }
            set
            {
                this.bShowBoundingSphere = value;
                bDirtyBSphere = true;
            }
        }

        public int NumAnimChannels
        {
            get
            {
                // Without an animator the count is 0.
                if (_animator != null)
                    return _animator.NumChannels;
                return 0;
            }
        }


        public Animator GetAnimator()
        {
            return _animator;
        }

        internal abstract void GetStats(out int numVertices, out int numFaces);
        public abstract int GetIdxMesh(string name);
        public abstract int GetMeshCount();
        internal abstract void PutSectionIndex(int myIdx, List<int> _opaqueOrders, List<int> _opaqueMaterialInfo, List<int> _transOrders, List<int> _transMaterialInfo);

        /// <summary>
        /// Forces any pending rebuild so that both boundingSphere and boundingBox match the latest
        /// placement and scale; it does nothing when they are already current.
        /// </summary>
        public void UpdateBound()
        {
            if (bDirtyBSphere)
            {
                UpdateBoundingSphere();
            }
        }

        public void UpdateWorld()
        {
            // Starts from the unscaled placement on each call, so scale is never applied twice.
            _xformUpdate = _xform;
            if (_bHaveScale)
            {
                // Scaling Left by X also scales Right, since Right is its negation. For example,
                // with an identity placement and scale (2, 1, 1), Left goes from (-1, 0, 0) to
                // (-2, 0, 0), so Right becomes (2, 0, 0).
                _xformUpdate.Left = _xformUpdate.Left  * _scale.X;
                _xformUpdate.Up = _xformUpdate.Up * _scale.Y;
                _xformUpdate.Forward = _xformUpdate.Forward * _scale.Z;
             }

            // Lets the next UpdateLights rebuild the light links; Update clears it again.
            _bUpdateWorld = true;
        }

        public void UpdateLights(List<Build.Assets.Grx.Light> lights)
        {
            // Outside the window between UpdateWorld and Update, the previous light links stay as
            // they are.
            if (_bUpdateWorld)
            {
                // Reading the property rebuilds the sphere first if it is dirty.
                BoundingSphere bs = BoundingSphere;
                float radSel = bs.Radius;

                int idxLight = 0;
                foreach (InstanceParams mp in _meshParams)
                {
                    // Every mesh's count is reset before the scan, so the links reflect only this
                    // call's list.
                    mp.NumAffectLights = 0;
                }

                foreach (Build.Assets.Grx.Light l in lights)
                {
                    Vector3 distVs = l.Position - bs.Center;

                    // 거리 기반으로 라이팅을 세팅 한다.
                    float dist = distVs.LengthSquared();
                    // Compares squared values, so no square root is needed: a light reaches the
                    // instance when Attenuation.Y plus the sphere radius exceeds the distance to
                    // the center. For example, Attenuation.Y 6 and radius 5 at distance 10 give
                    // 121 > 100, a hit; at distance 12 the test is 121 > 144, a miss.
                    if ((l.Attenuation.Y + radSel) * (l.Attenuation.Y + radSel) > dist)
                    {
                        foreach (InstanceParams mp in _meshParams)
                        {
                            // All meshes of the instance get the same lights. The value passed is
                            // the light's position in this list, so it only has meaning against
                            // the same list order.
                            mp.AddLightAffect(idxLight);
                        }
                    }
                    idxLight++;
                }
            }
        }

        internal virtual void Update(int dtmsec)
        {
            // Copies the scene-wide counter; it is exposed again through UpdateTimeStamp.
            _iMyTimeStamp = GrxScene.UpdateTimeStamp;

            if (_shadower != null)
            {
                // The shadow model takes the scaled world matrix as its own placement, then its
                // UpdateWorld builds a world matrix from that using the shadow model's own scale.
                _shadower.SetXForm(ref _xformUpdate);
                _shadower.UpdateWorld();
            }

            // Once the flag is cleared, an UpdateLights call after Update does nothing until
            // UpdateWorld runs again.
            _bUpdateWorld = false;
        }

        internal int UpdateTimeStamp
        {
            get { return _iMyTimeStamp; }
        }

        public object Tag
        {
            get
            {
                return _userTag;
            }
            set
            {
                _userTag = value;
            }
        }

        public int DrawOrder
        {
            get { return _drawOrder; }
            set { _drawOrder = value; }
        }


        public void SetAlphaBlend(int idxMesh, bool bValue)
        {
            // -1 means no mesh and does nothing; any other index goes straight to _meshParams.
            // SetDepthWrite, ShowTextures and ShowVertexColors follow the same rule.
            if (idxMesh != -1)
            {
                _meshParams[idxMesh].AlphaBlend = bValue;
            }
        }
        public void SetAlphaBlend(bool bValue)
        {
            for (int i = 0; i < _meshParams.Length; ++i)
            {
                SetAlphaBlend(i, bValue);
            }
        }

        public void SetDepthWrite(bool bValue)
        {
            for (int i = 0; i < _meshParams.Length; ++i)
            {
                SetDepthWrite(i, bValue);
            }
        }

        public void SetDepthWrite(int idxMesh, bool bValue)
        {
            if (idxMesh != -1)
            {
                _meshParams[idxMesh].DepthWrite = bValue;
            }
        }

        public void SetParameter(int idxMesh, InstanceParams.ShaderParams param, float value)
        {
            // A null slot is skipped without error, so setting a parameter that has no slot for
            // this mesh does nothing.
            if (idxMesh != -1 && _meshParams[idxMesh].Parameters[(int)param] != null)
            {
                _meshParams[idxMesh].Parameters[(int)param].SetValue(value);
            }
        }

        public void SetParameter(InstanceParams.ShaderParams shaderParams, float p)
        {
            for (int i = 0; i < _meshParams.Length; ++i)
            {
                SetParameter(i, shaderParams, p);
            }
        }

        public void SetVisibleSection(int idxSection, bool bVisible )
        {
            // Goes through the bool overload, which sets the mesh's Visible property directly
            // instead of a shader slot.
            SetParameter(idxSection, InstanceParams.ShaderParams.Visible_Bool, bVisible);
        }


        public void SetParameter(InstanceParams.ShaderParams shaderParams, Vector3 p)
        {
            for (int i = 0; i < _meshParams.Length; ++i)
            {
                SetParameter(i, shaderParams, p);
            }
        }

        public void SetParameter(InstanceParams.ShaderParams shaderParams, Vector4 p)
        {
            for (int i = 0; i < _meshParams.Length; ++i)
            {
                SetParameter(i, shaderParams, p);
            }
        }

        public void SetParameter(int idxMesh, InstanceParams.ShaderParams param, Vector3 value)
        {
            if (idxMesh != -1 && _meshParams[idxMesh].Parameters[(int)param] != null)
            {
                _meshParams[idxMesh].Parameters[(int)param].SetValue(value);
            }
        }

        public void SetParameter(int idxMesh, InstanceParams.ShaderParams param, Vector4 value)
        {
            // Unlike the float, Vector3, Matrix and Texture2D per-mesh overloads, this one also
            // ignores indices past the end of the array.
            if (idxMesh != -1 && idxMesh < _meshParams.Length && _meshParams[idxMesh].Parameters[(int)param] != null)
            {
                _meshParams[idxMesh].Parameters[(int)param].SetValue(value);
            }
        }

        public void SetParameter(int idxMesh, InstanceParams.ShaderParams param, ref Matrix value)
        {
            if (idxMesh != -1 && _meshParams[idxMesh].Parameters[(int)param] != null)
            {
                _meshParams[idxMesh].Parameters[(int)param].SetValue(ref value);
            }
        }

        public void SetParameter(int idxMesh, InstanceParams.ShaderParams param, Texture2D value)
        {
            if (idxMesh != -1 && _meshParams[idxMesh].Parameters[(int)param] != null)
            {
                _meshParams[idxMesh].Parameters[(int)param].SetValue(value);
            }
        }

        /// <summary>
        /// Writes the slots directly instead of going through the per-mesh overload; null slots are
        /// still skipped.
        /// </summary>
        public void SetParameter(InstanceParams.ShaderParams param, Texture2D value)
        {
            for (int i = 0; i < _meshParams.Length; ++i)
            {
                if (_meshParams[i].Parameters[(int)param] != null)
                    _meshParams[i].Parameters[(int)param].SetValue(value);
            }
        }

        public void SetParameter(InstanceParams.ShaderParams param, bool bValue)
        {
            for (int i = 0; i < _meshParams.Length; ++i)
            {
                SetParameter(i, param, bValue);
            }
        }

        public void SetParameter(int idxMesh, InstanceParams.ShaderParams param, bool bValue)
        {
            if (idxMesh != -1 && idxMesh < _meshParams.Length)
            {
                // Visible_Bool and FarProjection_Bool are held as InstanceParams properties, not
                // in Parameters, so they return before the slot lookup.
                if (param == InstanceParams.ShaderParams.Visible_Bool)
                {
                    _meshParams[idxMesh].Visible = bValue;
                    return;
                }
                else if (param == InstanceParams.ShaderParams.FarProjection_Bool)
                {
                    _meshParams[idxMesh].FarProjection = bValue;
                    return;
                }

                if (_meshParams[idxMesh].Parameters[(int)param] != null)
                {
                    _meshParams[idxMesh].Parameters[(int)param].SetValue(bValue);
                }
            }
        }

        public void SetRenderTechnique(Shading.ShadingTechnique tech)
        {
            for (int i = 0; i < _meshParams.Length; ++i)
            {
                // Applies the same technique to every mesh, replacing any per-mesh override set
                // earlier.
                _meshParams[i].OverrideRenderTech = tech;
            }
        }

        public void SetRenderTechnique(Shading.ShadingTechnique tech, int idxMesh)
        {
            if (idxMesh != -1 && idxMesh < _meshParams.Length)
            {
                
                _meshParams[idxMesh].OverrideRenderTech = tech;
            }
        }

        public void SetDepthBias(bool bEnable)
        {
            for (int i = 0; i < _meshParams.Length; ++i )
            {
                _meshParams[i].DepthBias = bEnable;
            }
        }

        public void SetLightAffect(int idxMesh, int[] idxLights)
        {
            _meshParams[idxMesh].SetLightAffect(idxLights);
        }
        
        public void ShowTextures(int idxMesh, bool bValue)
        {
            if (idxMesh != -1)
            {
                _meshParams[idxMesh].ShowTextures = bValue;
            }
        }
        public void ShowVertexColors(int idxMesh, bool bValue)
        {
            if (idxMesh != -1)
            {
                _meshParams[idxMesh].ShowVertexColors = bValue;
            }
        }


        /// <summary>
        /// Seeds mesh m's parameter slots with the effect's current values, matched by parameter
        /// name. Effect parameters whose names are not listed are ignored, and slots for listed
        /// names that the effect lacks are left untouched.
        /// </summary>
        protected void AssignEffecParameters(int m, Microsoft.Xna.Framework.Graphics.Effect effect)
        {
            foreach (Microsoft.Xna.Framework.Graphics.EffectParameter p in effect.Parameters)
            {
                switch (p.Name)
                {
                    case "MaterialAmbientColor":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.Ambient_V3] = new Core.Collections.Variant(p.GetValueVector3());
                        break;
                    case "MaterialDiffuseColor":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.Diffuse_V3] = new Core.Collections.Variant(p.GetValueVector3());
                        break;
                    // Both names feed the same slot, so if an effect has both, whichever comes
                    // later in effect.Parameters wins.
                    case "SpecularPower":
                    case "Shiny":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.Shiny_F1] = new Core.Collections.Variant(p.GetValueSingle());
                        break;
                    case "t_diff":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.DiffuseTexture_Tex2D] = new Core.Collections.Variant(p.GetValueTexture2D());
                        break;
                    case "t_lightmap":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.LightmapTexture_Tex2D] = new Core.Collections.Variant(p.GetValueTexture2D());
                        break;
                    case "t_normal":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.NormalTexture_Tex2D] = new Core.Collections.Variant(p.GetValueTexture2D());
                        break;
                    case "t_spec":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.SpecularTexture_Tex2D] = new Core.Collections.Variant(p.GetValueTexture2D());
                        break;
                    case "Alpha":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.Alpha_V1] = new Core.Collections.Variant(p.GetValueSingle());
                        break;
                    case "SelfIllum":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.SelfIllum_Bool] = new Core.Collections.Variant(p.GetValueBoolean());
                        break;
                    case "FogBase":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.FogBase_V1] = new Core.Collections.Variant(p.GetValueSingle());
                        break;
                    case "FogNear":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.FogNear_V1] = new Core.Collections.Variant(p.GetValueSingle());
                        break;
                    case "FogFar":
                        _meshParams[m].Parameters[(int)InstanceParams.ShaderParams.FogFar_V1] = new Core.Collections.Variant(p.GetValueSingle());
                        break;
                }
            }
        }


         /// <summary>
         /// Subclasses answer ray, plane and frustum queries; a null ray result means no hit.
         /// </summary>
         internal abstract Nullable<float> Test(ref Ray ray);

        internal abstract PlaneIntersectionType Test(ref Plane plane);

        internal abstract PlaneIntersectionType Test(Plane[] planes);

        internal abstract bool Test(ref BoundingFrustum frustrum);
      
        internal abstract void Draw(RenderDataContext context);
        internal abstract void DrawOpaque(RenderDataContext context);
        internal abstract void DrawWithMeshParams(RenderDataContext context, InstanceParams[] meshParams);

        internal abstract void Draw(RenderDataContext context, int idxSection);
        
        internal int ResourceHash
        {
            // Derived from the name alone, so instances that share a name share a hash. It throws
            // if _name was never set.
            get { return _name.GetHashCode(); }
        }

        internal Scene.QuadtreeNode MySceneNode
        {
            get { return _mySceneNode; }
            set { _mySceneNode = value; }
        }

        private void UpdateBoundingSphere()
        {
            // Starts from the model-space sphere every time, so repeated rebuilds don't compound
            // scale or offset.
            boundingSphere = boundingSphereModel;
            if (_bHaveScale)
            {
                // Uses the largest scale component so the sphere still encloses the mesh under
                // non-uniform scale; for example, radius 2 with scale (1, 3, 0.5) gives radius 6.
                boundingSphere.Radius = boundingSphere.Radius * Math.Max(_scale.X, Math.Max(_scale.Y, _scale.Z));
            }
            // Adds only the translation of _xform to the model center; for example, model center
            // (0, 1, 0) at position (5, 0, 0) gives (5, 1, 0).
            boundingSphere.Center = boundingSphere.Center + _xform.Translation;
            // The box is the cube that encloses the sphere; for example, center (5, 1, 0) with
            // radius 2 spans (3, -1, -2) to (7, 3, 2).
            boundingBox = BoundingBox.CreateFromSphere(boundingSphere);
            bDirtyBSphere = false;
        }


        internal InstanceParams[] MeshParams
        {
            get { return _meshParams; }
        }

    }
}
