/*
 * Wraps a loaded model as one drawable scene instance with a per-mesh parameter block, local
 * bounds and an optional animator. The constructor merges the mesh bounds and prepares one
 * InstanceParams per mesh. The scene then calls Update to queue skinning work, the Test overloads
 * to cull against a frustum, planes or rays, PutSectionIndex to sort visible meshes into opaque
 * and transparent queues, and the Draw methods to render with the current world transform. The
 * first mesh's bone array is handed to the animator worker and is what GetWorldBoneMatrix reads.
 */
namespace Core.SceneGraph.Grx
{
    using Build.Assets.Grx;
    using Core.SceneGraph.Grx.Animation;
    using Core.SceneGraph.Grx.Data;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class InstanceXNAModel : Instance
    {
        /// <summary>
        /// Static, so one setting is shared by every instance.
        /// </summary>
        private static bool _bShowFog = true;
        private StandardModel _model;

        internal InstanceXNAModel(StandardModel model, string name, int id, FlagsObject flags) : base(id, flags)
        {
            this._model = model;
            this._numSections = this._model.ModelAsset.Meshes.Count;
            this._name = name;
            if (this._model.ModelAsset.Meshes.Count > 0)
            {
                // Merging starts from a zero-radius sphere at the origin, so the result always
                // encloses the model origin as well as every mesh sphere.
                this.boundingSphereModel = new BoundingSphere(Vector3.Zero, 0f);
                for (int i = 0; i < this._model.ModelAsset.Meshes.Count; i++)
                {
                    this.boundingSphereModel = BoundingSphere.CreateMerged(this.boundingSphereModel, this._model.ModelAsset.Meshes[i].BoundingSphere);
                }
                // The box is the axis-aligned cube around the merged sphere, not a tight fit to
                // the vertices.
                BoundingBox.CreateFromSphere(ref this.boundingSphereModel, out this.boundingBox);
            }
            else
            {
                // With no meshes, fall back to a unit sphere at the instance position and a box
                // spanning -1 to 1 on each axis.
                this.boundingSphereModel = new BoundingSphere(base.Position, 1f);
                this.boundingBox = new BoundingBox(-Vector3.One, Vector3.One);
            }
            this._meshParams = new InstanceParams[this._model.ModelAsset.Meshes.Count];
            for (int k = 0; k < this._model.ModelAsset.Meshes.Count; k++)
            {
                int drawFlags;
                if (this._model.Materials != null)
                {
                    drawFlags = this._model.Materials.DrawFlags[k];
                }
                else
                {
                    drawFlags = 0;
                }
                // Only the first mesh's params get true; draw flags come from the material table
                // by mesh index, or 0 when the model has no materials.
                this._meshParams[k] = new InstanceParams(k == 0, drawFlags);
                // Skinning support is judged from the first part of each mesh only.
                this._meshParams[k].HaveBlendVertex = this.HaveBlendVertex(this._model.ModelAsset.Meshes[k].MeshParts[0]);
                foreach (Effect effect in this._model.ModelAsset.Meshes[k].Effects)
                {
                    base.AssignEffecParameters(k, effect);
                }
            }
        }

        public void EnableAnimationModel(int numChannels, int numCustomBones)
        {
            // Creates the animator at most once; later calls keep the existing one and ignore new
            // channel and bone counts.
            if (this._animator == null)
            {
                this._model.CreateIdxBoneBindings();
                this._animator = new Animator(numChannels, numCustomBones, this._model);
            }
        }

        internal override void PutSectionIndex(int myIdx, List<int> _opaqueOrders, List<int> _opaqueMaterialInfo, List<int> _transOrders, List<int> _transMaterialInfo)
        {
            for (int i = 0; i < this._numSections; i++)
            {
                if (this._meshParams[i].Visible)
                {
                    int materialGroup = this._meshParams[i].MaterialGroup;
                    // Meshes whose material uses either blending flag go to the transparent queue
                    // and all others to the opaque one; each order list stays index-aligned with
                    // its material list.
                    if ((materialGroup & (MaterialInfo.Blending | MaterialInfo.SaturateBlending)) != 0)
                    {
                        // The key packs the instance index in the low 16 bits and the section
                        // above them, e.g. instance 5, section 2 gives 5 | 131072 = 131077; this
                        // decodes cleanly only while myIdx is below 65536.
                        _transOrders.Add(myIdx | (i << 16));
                        _transMaterialInfo.Add(materialGroup);
                    }
                    else
                    {
                        _opaqueOrders.Add(myIdx | (i << 16));
                        _opaqueMaterialInfo.Add(materialGroup);
                    }
                }
            }
        }

        internal override void Update(int dtmsec)
        {
            // Skips the update unless the scene's stamp is newer than this instance's.
            if (GrxScene.UpdateTimeStamp > this.UpdateTimeStamp)
            {
                base.Update(dtmsec);
                if (this._animator != null)
                {
                    float distanceSquared = Vector3.DistanceSquared(GrxScene.CurrentCamera.World.Translation, this._xformUpdate.Translation);
                    int level;
                    // Animation level comes from squared camera distance: under 100 units gives 0,
                    // under 150 gives 1, under 350 gives 2, beyond that distance squared over 75
                    // squared, so 400 units gives 160000 / 5625 = 28 after truncation and just
                    // past 350 already gives 21.
                    if (distanceSquared < 10000f)
                    {
                        level = 0;
                    }
                    else if (distanceSquared < 22500f)
                    {
                        level = 1;
                    }
                    else if (distanceSquared < 122500f)
                    {
                        level = 2;
                    }
                    else
                    {
                        level = (int)(distanceSquared / 5625f);
                    }
                    // The first mesh's bone array is passed to the worker together with the world
                    // transform.
                    AnimatorWorker.Instance.AddAnimator(this._animator, dtmsec, ref this._xformUpdate, this._meshParams[0].Bones, level);
                }
            }
        }

        internal override bool Test(ref BoundingFrustum frustrum)
        {
            // Uses the inherited BoundingSphere, not the local model sphere; anything short of
            // fully outside counts as a hit.
            ContainmentType type = frustrum.Contains(this.BoundingSphere);
            return (type != ContainmentType.Disjoint);
        }

        internal override PlaneIntersectionType Test(ref Plane plane)
        {
            // The plane is moved into model space with the inverse world matrix so it can be
            // tested against the local bounds.
            Matrix matrix = Matrix.Invert(this._xformUpdate);
            Plane localPlane;
            Plane.Transform(ref plane, ref matrix, out localPlane);
            return BoundingBox.CreateFromSphere(this.boundingSphereModel).Intersects(localPlane);
        }

        internal override PlaneIntersectionType Test(Plane[] planes)
        {
            Matrix matrix = Matrix.Invert(this._xformUpdate);
            // Returns Back as soon as the local box lies wholly behind any plane; a box that
            // straddles planes still returns Front.
            for (int i = 0; i < planes.Length; i++)
            {
                Plane plane = Plane.Transform(planes[i], matrix);
                if (BoundingBox.CreateFromSphere(this.boundingSphereModel).Intersects(plane) == PlaneIntersectionType.Back)
                {
                    return PlaneIntersectionType.Back;
                }
            }
            return PlaneIntersectionType.Front;
        }

        internal override float? Test(ref Ray ray)
        {
            Ray localRay;
            // The ray is moved into model space, so a returned distance is in local units, which
            // differ from world units when the transform scales.
            Matrix matrix = Matrix.Invert(this._xformUpdate);
            localRay.Position = Vector3.Transform(ray.Position, matrix);
            localRay.Direction = Vector3.TransformNormal(ray.Direction, matrix);
            return BoundingBox.CreateFromSphere(this.boundingSphereModel).Intersects(localRay);
        }

        internal override void Draw(RenderDataContext context)
        {
            // A disposed model is only reported on the console and nothing is drawn.
            if (this._model.IsDisposed)
            {
                Console.WriteLine("InstanceModel::Draw - Model as been lost, need udpate");
            }
            else
            {
                this._model.Draw(ref this._xformUpdate, context, this._meshParams);
            }
        }

        internal override void Draw(RenderDataContext context, int section)
        {
            this._model.Draw(ref this._xformUpdate, context, this._meshParams, section);
        }

        internal override void DrawOpaque(RenderDataContext context)
        {
            if (this._model.IsDisposed)
            {
                Console.WriteLine("InstanceModel::DrawOpaque - Model as been lost, need udpate");
            }
            else
            {
                this._model.DrawOpaque(ref this._xformUpdate, context, this._meshParams);
            }
        }

        internal override void DrawWithMeshParams(RenderDataContext context, InstanceParams[] meshParams)
        {
            if (this._model.IsDisposed)
            {
                Console.WriteLine("InstanceModel::Draw - Model as been lost, need udpate");
            }
            else
            {
                // Draws every section with the caller's parameter blocks instead of this
                // instance's own.
                for (int i = 0; i < this._numSections; i++)
                {
                    this._model.Draw(ref this._xformUpdate, context, meshParams, i);
                }
            }
        }

        internal override void GetStats(out int numVertices, out int numFaces)
        {
            numVertices = 0;
            numFaces = 0;
            // Totals vertices and primitives over every part of every mesh.
            foreach (ModelMesh mesh in this._model.ModelAsset.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    numVertices += part.NumVertices;
                    numFaces += part.PrimitiveCount;
                }
            }
        }

        public override int GetIdxMesh(string name)
        {
            if (this._model != null)
            {
                // Returns the first mesh whose name matches, or -1 when none does or there is no
                // model.
                for (int i = 0; i < this._model.ModelAsset.Meshes.Count; i++)
                {
                    if (this._model.ModelAsset.Meshes[i].Name == name)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public int GetIdxBone(string name)
        {
            if (this._model.SkinningData() != null)
            {
                int idxJoint = 0;
                // The result is the joint's position in the skinning data's joint order; -1 means
                // no skinning data or no match.
                foreach (Build.Assets.Grx.Joint joint in this._model.SkinningData().Joints)
                {
                    if (joint.Name == name)
                    {
                        return idxJoint;
                    }
                    idxJoint++;
                }
            }
            return -1;
        }

        public void GetWorldBoneMatrix(int idxBone, out Matrix m44World)
        {
            // Reads from the first mesh's bone array, the one Update hands to the animator.
            m44World = this._meshParams[0].Bones[idxBone];
        }

        public override int GetMeshCount()
        {
            if (this._model != null)
            {
                return this._model.ModelAsset.Meshes.Count;
            }
            return 0;
        }

        public Build.Assets.Grx.Nulls GetNullList()
        {
            return this._model.GetNullList();
        }

        public Build.Assets.Physic.PhysicAsset GetPhysicInfo()
        {
            return this._model.PhysicInfo;
        }

        private bool HaveBlendVertex(ModelMeshPart modelMeshPart)
        {
            // True if any vertex element of this part carries blend indices or blend weights.
            for (int i = 0; i < modelMeshPart.VertexBuffer.VertexDeclaration.GetVertexElements().Length; i++)
            {
                if ((modelMeshPart.VertexBuffer.VertexDeclaration.GetVertexElements()[i].VertexElementUsage == VertexElementUsage.BlendIndices) || (modelMeshPart.VertexBuffer.VertexDeclaration.GetVertexElements()[i].VertexElementUsage == VertexElementUsage.BlendWeight))
                {
                    return true;
                }
            }
            return false;
        }

        public override bool IsDisposed
        {
            get
            {
                return this._model.IsDisposed;
            }
        }

        public bool HaveSkeleton
        {
            get
            {
                // Needs skinning data with at least one joint.
                return (this._model.SkinningData() != null && this._model.SkinningData().Joints.Count > 0);
            }
        }

        public static bool ShowFog
        {
            get
            {
                return _bShowFog;
            }
            set
            {
                _bShowFog = value;
            }
        }
    }
}
