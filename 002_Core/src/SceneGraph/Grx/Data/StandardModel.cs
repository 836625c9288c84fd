/*
 * Wraps an XNA Model and draws its meshes with custom effects. Setting a model, through the second
 * constructor, the ModelAsset setter or either Upload, runs UpdateModel. UpdateModel reads
 * skinning, materials, physics and nulls from the model's Tag when it is a ModelDataExtra, then
 * rebuilds the bone parent list, the per-effect parameter handles and the technique index table.
 * The three draw methods refresh absolute bone transforms at most once per
 * GrxScene.UpdateTimeStamp, then call DrawMesh. DrawMesh builds the world matrix, picks a
 * technique, sets matrices, bones, material and light values, and draws the parts bound to each
 * effect. A model must be set before any draw.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Build.Assets.Grx;
using Build.Assets.Physic;

using Core.Collections;
using Core.Threading;
using Core.SceneGraph.Grx.Animation;

namespace Core.SceneGraph.Grx.Data
{
    using ShadingTechnique = Shading.ShadingTechnique;

    internal class StandardModel
    {
        #region Members

        /// <summary>
        /// Null until a model is set and again after Dispose; IsDisposed reports exactly this.
        /// </summary>
        Model _model;
        /// <summary>
        /// Empty when the instance was built from a Model; Upload(loader) only loads when this is
        /// non-empty.
        /// </summary>
        string assetPath;
        GraphicsDevice _gdevice;
        AnimationBaseBinding _animBindings;
        SkinningData _skinningData;
        MaterialInfo _materials;
        PhysicAsset _physicInfo;
        Nulls _nullList;

        /// <summary>
        /// Parameter handles indexed [mesh][effect], in the order of mesh.Effects, filled by
        /// UpdateEffectParams; DrawMesh reaches them through its running partCounter.
        /// </summary>
        EffectLightingParam[][] _meshEffectParams;

        /// <summary>
        /// Stamp of the last bone transform copy; starting at -1 makes the first draw copy, as long
        /// as the scene stamp is not -1 then.
        /// </summary>
        int _iTimeStampTransforms;
        /// <summary>
        /// Absolute bone transforms, sized to the bone count in UpdateModel and indexed by
        /// ModelBone.Index.
        /// </summary>
        Matrix[] _transforms;
        /// <summary>
        /// Holds one entry per bone from the skinning root onward, each a parent index shifted by
        /// _idxRootOffset; the root's entry is -1.
        /// </summary>
        List<int> _idxParents; // for UpBone
        /// <summary>
        /// Position in Bones of the bone named like the first skinning joint.
        /// </summary>
        int _idxRootOffset;
        /// <summary>
        /// Technique index per [mesh, effect, ShadingTechnique as int]; the last dimension has 4
        /// slots, and any technique name not found leaves 0, so technique 0 is used.
        /// </summary>
        int[,,] _meshEffectIdxTechniques;

        #endregion
        /// <summary>
        /// Stores only the path; the model stays null, and IsDisposed true, until Upload(loader)
        /// runs.
        /// </summary>
        public StandardModel(GraphicsDevice gdevice, string assetPath)
        {
            _gdevice = gdevice;
            _iTimeStampTransforms = -1;
            this.assetPath = assetPath;
        }

        /// <summary>
        /// Builds every cache at once from the given model, with an empty asset path.
        /// </summary>
        public StandardModel(GraphicsDevice gdevice, Model model)
        {
            _gdevice = gdevice;
            _iTimeStampTransforms = -1;
            this.assetPath = string.Empty;

            UpdateModel(model);
        }

        /// <summary>
        /// Only drops the model reference; cached transforms, handles and Tag data stay in place.
        /// </summary>
        public void Dispose()
        {
           _model = null;
        }
        #region Properties
        /// <summary>
        /// The setter rebuilds all caches; the value must not be null, since UpdateModel reads its
        /// Bones at once.
        /// </summary>
        public Model ModelAsset 
        {
            get { return _model; }
            set { UpdateModel(value); }
        }

        public SkinningData SkinningData() 
        {
            return _skinningData; 
        }
        public Nulls GetNullList() 
        {
            return _nullList;
        }

        public string AssetPath
        {
            get { return assetPath; }
        }

        public bool IsDisposed
        {
            get { return _model == null; }
        }
        #endregion

        /// <summary>
        /// With an empty path nothing is loaded and the current model, if any, is kept; only a
        /// console message is written.
        /// </summary>
        public void Upload(ContentBackgroundLoader loader)
        {
            if (assetPath.Length > 0)
            {
                UpdateModel(loader.LoadModel(assetPath, true));
            }
            else
            {
                System.Console.WriteLine("I can't loading asset without path, must be a model uploaded");
            }
        }


        /// <summary>
        /// Sets _model and rebuilds its transforms, parents, effect parameters and technique
        /// indices, as the ModelAsset setter does.
        /// </summary>
        public void Upload(Microsoft.Xna.Framework.Graphics.Model asset)
        {
            UpdateModel(asset);
        }

        #region IdxBoneBinding

        /// <summary>
        /// Adds a binding only after CreateIdxBoneBindings has run and with a non-null anim; it
        /// passes the first skinning joint's name as the root, so skinning data with at least one
        /// joint is required.
        /// </summary>
        internal void AddAnimationBind(int animKey, int hashAnimAsset, AnimAsset anim) 
        {
            if (_animBindings != null && anim != null)
            {
                _animBindings.AddIdxBoneBinding(animKey, hashAnimAsset,_skinningData.Joints[0].Name, this.ModelAsset.Bones, anim);
            }
        }

        internal AnimationBaseBinding GetIdxBoneBindings() 
        {
            return _animBindings;
        }

        /// <summary>
        /// Creates the binding container once; later calls keep the existing bindings.
        /// </summary>
        internal void CreateIdxBoneBindings() 
        {
            if (_animBindings == null)
            {
                _animBindings = new AnimationBaseBinding();
            }
        }
        #endregion

        #region Parents
        /// <summary>
        /// Empty when the model has no skinning joints.
        /// </summary>
        internal IList<int> IdxParents { get { return _idxParents; } }
        #endregion

        public MaterialInfo Materials { 
            get { return _materials; }
            set { _materials = value; }
        }
       
        public PhysicAsset PhysicInfo
        {
            get { return _physicInfo; }
            set { _physicInfo = value; }
        }
        #region Draws
        /// <summary>
        /// Draws every mesh in order; meshParams needs an entry per mesh index. The render state is
        /// set only when the material group differs from the previous mesh, so groups 0, 0, 1 give
        /// two SetRenderState calls.
        /// </summary>
        internal void Draw(ref Matrix modelMatrix, RenderDataContext context, InstanceParams[] meshParams)
        {
            // The copy is shared by all three draw methods, so several draws in one update reuse a
            // single copy.
            if (_iTimeStampTransforms != GrxScene.UpdateTimeStamp)
            {
                _model.CopyAbsoluteBoneTransformsTo(_transforms);
                _iTimeStampTransforms = GrxScene.UpdateTimeStamp;
            }
            int materialGroup = -1;
            for (int i = 0; i < _model.Meshes.Count; i++)
            {
                int grp = meshParams[i].MaterialGroup;
                if (grp != materialGroup)
                {
                    materialGroup = grp;
                    RenderData.SetRenderState(grp, CullMode.CullCounterClockwiseFace, false);
                }
                DrawMesh(ref modelMatrix, context, meshParams, i);
            }
        }

        /// <summary>
        /// Sets the depth-stencil state per mesh from the low bit of its material group, with no
        /// change check and no SetRenderState call: group 2 gives DS_Opaque, group 3 gives
        /// DS_Blending.
        /// </summary>
        internal void DrawOpaque(ref Matrix modelMatrix, RenderDataContext context, InstanceParams[] meshParams)
        {
            if (_iTimeStampTransforms != GrxScene.UpdateTimeStamp)
            {
                _model.CopyAbsoluteBoneTransformsTo(_transforms);
                _iTimeStampTransforms = GrxScene.UpdateTimeStamp;
            }
            for (int i = 0; i < _model.Meshes.Count; i++)
            {
                int grp = meshParams[i].MaterialGroup;
                if ((grp & 1) == 0)
                {
                    _gdevice.DepthStencilState = RenderStates.DS_Opaque;
                }
                else
                {
                    _gdevice.DepthStencilState = RenderStates.DS_Blending;
                }
                DrawMesh(ref modelMatrix, context, meshParams, i);
            }
        }

        /// <summary>
        /// Draws only the mesh at index section, which also selects its entry in meshParams.
        /// </summary>
        internal void Draw(ref Matrix modelMatrix, RenderDataContext context, InstanceParams[] meshParams, int section)
        {
            if (_iTimeStampTransforms != GrxScene.UpdateTimeStamp)
            {
                _model.CopyAbsoluteBoneTransformsTo(_transforms);
                _iTimeStampTransforms = GrxScene.UpdateTimeStamp;
            }
            DrawMesh(ref modelMatrix, context, meshParams, section);
        }

        /// <summary>
        /// The loop runs once per effect of the mesh, setting that effect's parameters and drawing
        /// every part that uses it.
        /// </summary>
        private void DrawMesh(ref Matrix modelMatrix, RenderDataContext context, InstanceParams[] meshParams, int section)
        {
            Variant[] variantsData = meshParams[section].Parameters;
            ModelMesh mesh = _model.Meshes[section];
            Matrix finalWorld;
            // With a pre-transform the world is modelMatrix × (bone × PreTransformMatrix); without
            // it, modelMatrix × bone, both as Matrix.Multiply orders its operands.
            if (context.UsePreTransform)
            {
                Matrix temp;
                Matrix.Multiply(ref _transforms[mesh.ParentBone.Index], ref context.PreTransformMatrix, out temp);
                Matrix.Multiply(ref modelMatrix, ref temp, out finalWorld);
            }
            else
            {
                Matrix.Multiply(ref modelMatrix, ref _transforms[mesh.ParentBone.Index], out finalWorld);
            }
            // Position of the current effect in mesh.Effects, matching the second index of
            // _meshEffectParams and _meshEffectIdxTechniques.
            int partCounter = 0;
            foreach (Microsoft.Xna.Framework.Graphics.Effect effect in mesh.Effects)
            {
                // Parameter handles belong to this effect.
                EffectLightingParam effectParams = _meshEffectParams[section][partCounter];
                ShadingTechnique tech;
                // The per-mesh override counts only in a ShadingModel pass, and
                // ShadingTechniqueCount in OverrideRenderTech means no override; in a ShadowMap
                // pass the context's type is always used.
                if (context.ShadingType == ShadingTechnique.ShadingModel && (meshParams[section].OverrideRenderTech != ShadingTechnique.ShadingTechniqueCount))
                {
                    tech = meshParams[section].OverrideRenderTech;
                }
                else
                {
                    tech = context.ShadingType;
                }

                // For example, a ShadowMap pass reads the index recorded for the technique named
                // "techShadow", or 0 if the effect has none.
                int idxTec = _meshEffectIdxTechniques[section, partCounter, (int)tech];
                effect.CurrentTechnique = effect.Techniques[idxTec];

                // Both branches send the inverse transpose of the world matrix; they differ only
                // in using the far or the normal projection and view-projection.
                if (meshParams[section].FarProjection)
                {
                    Matrix worldInverse, worldInverseTranspose;
                    Matrix.Invert(ref finalWorld, out worldInverse);
                    Matrix.Transpose(ref worldInverse, out worldInverseTranspose);
                    Matrix wvp;
                    Matrix.Multiply(ref finalWorld, ref context.ViewProjectionFarMatrix, out wvp);
                    effectParams._epProjection.SetValue(context.ProjectionFarMatrix);
                    effectParams._epWorldInverseTranspose.SetValue(worldInverseTranspose);
                    effectParams._epWorldViewProjection.SetValue(wvp);
                }
                else
                {
                    Matrix worldInverse, worldInverseTranspose;
                    Matrix.Invert(ref finalWorld, out worldInverse);
                    Matrix.Transpose(ref worldInverse, out worldInverseTranspose);

                    Matrix wvp;
                    Matrix.Multiply(ref finalWorld, ref context.ViewProjectionMatrix, out wvp);
                    effectParams._epProjection.SetValue(context.ProjectionMatrix);
                    effectParams._epWorldInverseTranspose.SetValue(worldInverseTranspose);
                    effectParams._epWorldViewProjection.SetValue(wvp);

                }
                // Shadow setup runs only for effects exposing "t_sm0"; the light view-projection
                // is sent in a ShadowMap pass or when _renderTarget2 is set, and that target is
                // bound only when present.
                if (effectParams._epsm0 != null)
                {
                    if (context.ShadingType == ShadingTechnique.ShadowMap || context._renderTarget2 != null)
                    {
                        effectParams._epLightViewProjection.SetValue(context.ViewProjectionMatrixShadowMap0);
                    }
                    if (context._renderTarget2 != null)
                    {
                        effectParams._epsm0.SetValue(context._renderTarget2);
                    }
                }

                effectParams._epView.SetValue(context.ViewMatrix);
                effectParams._epWorld.SetValue(finalWorld);
                effectParams._epViewInverse.SetValue(context.ViewInvMatrix);
                // The clip plane goes to the shader as a Vector4 of its normal and D.
                effectParams._epClipPlane.SetValue(new Microsoft.Xna.Framework.Vector4(context.ClipPlane.Normal, context.ClipPlane.D));

                // Skinning always uses the bones of meshParams[0], whatever the section. With a
                // pre-transform, TempBones are rebuilt once per update stamp, each bone times
                // PreTransformMatrix, and reused by later meshes and effects in the same update.
                if (meshParams[section].HaveBlendVertex)
                {
                    if (context.UsePreTransform)
                    {
                        if (meshParams[0]._iTimeStampTempBones != GrxScene.UpdateTimeStamp)
                        {
                            meshParams[0]._iTimeStampTempBones = GrxScene.UpdateTimeStamp;
                            for (int i = 0; i < meshParams[0].TempBones.Length; i++)
                            {
                                Matrix.Multiply(ref meshParams[0].Bones[i], ref context.PreTransformMatrix, out meshParams[0].TempBones[i]);
                            }
                        }
                        effectParams._epBones.SetValue(meshParams[0].TempBones);
                    }
                    else
                    {
                        effectParams._epBones.SetValue(meshParams[0].Bones);
                    }
                }
                { //Material properties                      
                    // Skipped in a ShadowMap pass. Slots read: 0 ambient, 1 diffuse, 3 diffuse
                    // texture, 4 normal, 5 specular, 6 lightmap, 7 alpha, 8 to 10 fog, 12
                    // self-illumination; a null slot leaves the effect's previous value in place.
                    if (context.ShadingType != ShadingTechnique.ShadowMap)
                    {
                        if (variantsData[7] != null)
                        {
                            effectParams._epAlpha.SetValue(variantsData[7].GetValueSingle());
                        }
                        if (variantsData[12] != null)
                        {
                            effectParams._epSelfIllum.SetValue(variantsData[12].GetValueBoolean());
                        }
                        if (variantsData[8] != null)
                        {
                            effectParams._epFogBase.SetValue(variantsData[8].GetValueSingle());
                        }
                        if (variantsData[9] != null)
                        {
                            effectParams._epFogNear.SetValue(variantsData[9].GetValueSingle());
                        }
                        if (variantsData[10] != null)
                        {
                            effectParams._epFogFar.SetValue(variantsData[10].GetValueSingle());
                        }
                        if (variantsData[0] != null)
                        {
                            effectParams._epMaterialAmbientColor.SetValue(variantsData[0].GetValueVector3());
                        }
                        if (variantsData[1] != null)
                        {
                            effectParams._epMaterialDiffuseColor.SetValue(variantsData[1].GetValueVector3());
                        }
                        if (variantsData[3] != null)
                        {
                            effectParams._ept_diff.SetValue(variantsData[3].GetValueTexture2D());
                        }
                        // The lightmap is sent only while its changed flag is set; clearing it
                        // means only the first effect reaching here gets it, and later effects and
                        // draws keep what they already hold.
                        if (variantsData[6] != null)
                        {
                            if (variantsData[6].ValueAsChanged)
                            {
                                effectParams._ept_lightmap.SetValue(variantsData[6].GetValueTexture2D());
                                variantsData[6].ValueAsChanged = false;
                            }
                        }
                        if (variantsData[4] != null)
                        {
                            effectParams._ept_normal.SetValue(variantsData[4].GetValueTexture2D());
                        }
                        if (variantsData[5] != null)
                        {
                            effectParams._ept_spec.SetValue(variantsData[5].GetValueTexture2D());
                        }
                        effectParams._epAmbientLightColor.SetValue(context.AmbientColor);

                        // Only the first two main lights are sent, so Colors and Directions need
                        // at least two entries.
                        effectParams._epLightColor1.SetValue(context.MainLights.Colors[0]);
                        effectParams._epLightDirection1.SetValue(context.MainLights.Directions[0]);


                        effectParams._epLightColor2.SetValue(context.MainLights.Colors[1]);
                        effectParams._epLightDirection2.SetValue(context.MainLights.Directions[1]);
                    }
                }
                // Only pass 0 is applied, after all values are set, so the draws below use this
                // effect's current values.
                effect.Techniques[idxTec].Passes[0].Apply();

                // Each part is drawn under the effect it is bound to, so the outer loop draws each
                // part once.
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    if (part.Effect != effect)
                        continue;
                    _gdevice.SetVertexBuffer(part.VertexBuffer);
                    _gdevice.Indices = part.IndexBuffer;
                    _gdevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                        part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                }
                partCounter++;
            }                       
        }
        #endregion
        #region Privates
        /// <summary>
        /// Tag data is replaced only when the Tag is a ModelDataExtra; otherwise the values from an
        /// earlier model stay. The Tag must be read before UpdateIdxParents, which needs
        /// _skinningData, and the list is made fresh because that method only appends.
        /// </summary>
        private void UpdateModel(Model model)
        {
            _model = model;
            _transforms = new Matrix[_model.Bones.Count];
            if (_model.Tag is ModelDataExtra)
            {
                _skinningData = (_model.Tag as ModelDataExtra).Skinning;
                _materials = (_model.Tag as ModelDataExtra).Materials;
                _physicInfo = (_model.Tag as ModelDataExtra).PhysicInfo;
                _nullList = (_model.Tag as ModelDataExtra).Nulls;

            }
            _idxParents = new List<int>(_model.Bones.Count);
            UpdateIdxParents();
            UpdateEffectParams();
            UpdateIdxTechniques();
        }

        private void UpdateIdxTechniques()
        {
            // The table is rectangular, so its second size is the largest effect count among
            // meshes: effect counts 1, 3 and 2 give a 3 × 3 × 4 table.
            if (_model.Meshes.Count > 0)
            {
                int maxParts=int.MinValue;
                int countParts;
                foreach (ModelMesh modelMesh in _model.Meshes)
                {
                    countParts= modelMesh.Effects.Count;
                    if (countParts > maxParts)
                        maxParts = countParts;
                }

                _meshEffectIdxTechniques = new int[_model.Meshes.Count, maxParts, 4];
                int meshIdx = 0;
                foreach (ModelMesh modelMesh in _model.Meshes)
                {
                    int partIdx = 0;
                    foreach (Microsoft.Xna.Framework.Graphics.Effect effect in modelMesh.Effects)
                    {
                        int techIdx = 0;
                        foreach (Microsoft.Xna.Framework.Graphics.EffectTechnique tech in effect.Techniques)
                        {
                            // Only these four names are recorded; other techniques are skipped but
                            // still advance techIdx.
                            switch (tech.Name)
                            {
                                case "ShadingModel": _meshEffectIdxTechniques[meshIdx, partIdx, (int)ShadingTechnique.ShadingModel] = techIdx; break;
                                case "techShadow": _meshEffectIdxTechniques[meshIdx, partIdx, (int)ShadingTechnique.ShadowMap] = techIdx; break;
                                case "ShadingModelVertex": _meshEffectIdxTechniques[meshIdx, partIdx, (int)ShadingTechnique.ShadingModelVertex] = techIdx; break;
                                case "ShadowWhite": _meshEffectIdxTechniques[meshIdx, partIdx, (int)ShadingTechnique.ShadowWhite] = techIdx; break;
                            }
                            techIdx++;
                        }
                        partIdx++;
                    }
                    meshIdx++;
                }
            }
        }

        private void UpdateEffectParams()
        {   
            // The array is created again whenever the model's mesh count differs.
            if (_meshEffectParams == null || _meshEffectParams.Length != _model.Meshes.Count)
            {
                // When the count matches, the outer array is reused, but each row is still
                // replaced below.
                _meshEffectParams = new EffectLightingParam[_model.Meshes.Count][];
            }           
            int i = 0;
            foreach (Microsoft.Xna.Framework.Graphics.ModelMesh mesh in _model.Meshes)
            {
                // One set of parameter handles per effect of the mesh.
                _meshEffectParams[i] = new EffectLightingParam[mesh.Effects.Count];
                for (int e = 0; e < mesh.Effects.Count; ++e)
                {
                    // Each handle is looked up by name in this effect; of all these handles,
                    // DrawMesh null-checks only _epsm0, and uses it to gate shadow setup.
                    EffectLightingParam param = new EffectLightingParam();
                    param._epView = mesh.Effects[e].Parameters["View"];
                    param._epProjection = mesh.Effects[e].Parameters["Projection"];
                    param._epWorld = mesh.Effects[e].Parameters["World"];
                    param._epWorldInverseTranspose = mesh.Effects[e].Parameters["WorldInverseTranspose"];
                    param._epWorldViewProjection = mesh.Effects[e].Parameters["WorldViewProjection"];
                    param._epView = mesh.Effects[e].Parameters["View"];
                    param._epViewInverse = mesh.Effects[e].Parameters["ViewInverse"];
                    param._epProjection = mesh.Effects[e].Parameters["Projection"];
                    param._epBones = mesh.Effects[e].Parameters["Bones"];
                    param._epAmbientLightColor = mesh.Effects[e].Parameters["AmbientLightColor"];                
                    param._epMaterialAmbientColor = mesh.Effects[e].Parameters["MaterialAmbientColor"];
                    param._epMaterialDiffuseColor = mesh.Effects[e].Parameters["MaterialDiffuseColor"];
                    param._ept_diff = mesh.Effects[e].Parameters["t_diff"];
                    param._ept_lightmap = mesh.Effects[e].Parameters["t_lightmap"];
                    param._ept_normal = mesh.Effects[e].Parameters["t_normal"];
                    param._ept_spec = mesh.Effects[e].Parameters["t_spec"];
                    param._epAlpha = mesh.Effects[e].Parameters["Alpha"];
                    param._epSelfIllum = mesh.Effects[e].Parameters["SelfIllum"];
                    param._epFogBase = mesh.Effects[e].Parameters["FogBase"];
                    param._epFogNear = mesh.Effects[e].Parameters["FogNear"];
                    param._epFogFar = mesh.Effects[e].Parameters["FogFar"];
                    param._epClipPlane = mesh.Effects[e].Parameters["ClipPlane"];

                    param._epLightColor1 = mesh.Effects[e].Parameters["LightColor1"];
                    param._epLightDirection1 = mesh.Effects[e].Parameters["LightDirection1"];

                    param._epLightColor2 = mesh.Effects[e].Parameters["LightColor2"];
                    param._epLightDirection2 = mesh.Effects[e].Parameters["LightDirection2"];

                    param._epSM0Matrix = mesh.Effects[e].Parameters["ShadowTextureMatrix0"];
                    param._epsm0 = mesh.Effects[e].Parameters["t_sm0"];
                    param._epLightViewProjection = mesh.Effects[e].Parameters["g_mLightProjectionView"];
                
                    _meshEffectParams[i][e] = param;
                }
                ++i;
            }
        }

        /// <summary>
        /// Bones before the one named like the first skinning joint are skipped; that bone gets -1
        /// and sets _idxRootOffset. Each later bone gets its parent's position minus that offset.
        /// </summary>
        private void UpdateIdxParents()
        {
            // Without skinning joints the list stays empty.
            if (_skinningData != null && _skinningData.Joints.Count > 0)
            {
                bool finRoot = false;
                _idxRootOffset = 0;
                int index;
                foreach (Microsoft.Xna.Framework.Graphics.ModelBone bone in this.ModelAsset.Bones)
                {
                    if (finRoot)
                    {
                        // With the root at bone 2, bone 3 whose parent is bone 2 gets 0, and bone
                        // 4 whose parent is bone 3 gets 1.
                        index = this.ModelAsset.Bones.IndexOf(bone.Parent) - _idxRootOffset;
                        _idxParents.Add(index);
                    }
                    else if (bone.Name == _skinningData.Joints[0].Name) // from parent 0
                    {
                        finRoot = true;
                        _idxParents.Add(-1);
                        _idxRootOffset = this.ModelAsset.Bones.IndexOf(bone);
                    }
                }
            }
        }
        #endregion
    }
}
