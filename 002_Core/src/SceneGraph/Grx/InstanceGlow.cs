/*
 * Wraps a GlowPoint as a scene Instance with one section and a fixed model bound of radius 100 at
 * the origin. Every draw path copies the instance position and the X component of its scale onto
 * the glow point before drawing it. Ray and plane queries return fixed answers, while the frustum
 * test uses the world bounding sphere. Dispose drops the glow point, after which IsDisposed is
 * true; Update and every draw path need it to still be present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Core.SceneGraph.Grx.Glow;
using Core.SceneGraph.Helpers;

namespace Core.SceneGraph.Grx
{
    public class InstanceGlow : Instance
    {
        GlowPoint _glowPoint;

        internal InstanceGlow (int id, GraphicsDevice gdevice, FlagsObject flags, GlowPoint gp, ref Vector3 position) :base(id, flags)
        {
            // gdevice and position are not stored; the glow's placement comes from SetXForm or
            // Position.
            _glowPoint = gp;

            // The radius is fixed at 100 whatever the glow's size; the world sphere is built from
            // this on first read.
            boundingSphereModel = new BoundingSphere(Vector3.Zero, 100);
            boundingBox = BoundingBox.CreateFromSphere(boundingSphereModel);
        }

        public override bool IsDisposed
        {
            get
            {
                // Dispose sets the glow point to null, which counts as disposed.
                return (_glowPoint == null || _glowPoint.IsDisposed);
            }
        }

        public void Upload(ContentManager content)
        {
            _glowPoint.Upload(content);

            // Resets the model bound after upload; UpdateBound then refreshes the world bound only
            // if it is already dirty.
            boundingSphereModel = new BoundingSphere(Vector3.Zero, 100);
            boundingBox = BoundingBox.CreateFromSphere(boundingSphereModel);
            UpdateBound();
        }

        public void Dispose()
        {
            if (_glowPoint != null)
            {
                _glowPoint.Dispose();
                // Setting the field to null makes repeated Dispose calls do nothing and makes
                // IsDisposed report true.
                _glowPoint = null;
            }
        }

        internal override void Update(int dtmsec)
        {
            // Only the glow point advances; the base Update, which sets the timestamp and moves a
            // shadow model, is not run here.
            _glowPoint.Update(dtmsec);
        }

        internal override void Draw(RenderDataContext context)
        {
            _glowPoint.Position = this.Position;
            Vector3 scale;
            GetScale(out scale);
            // Only X is passed on, so a scale of (2, 5, 1) draws the glow at 2.
            _glowPoint.Scale = scale.X;
            _glowPoint.Draw(context, 0);
        }


        internal override void DrawOpaque(RenderDataContext context)
        {
           
        }

         /// <summary>
         /// meshParams is not used; this draws exactly as Draw(context) does.
         /// </summary>
         internal override void DrawWithMeshParams(RenderDataContext context, InstanceParams[] meshParams)
         {
             _glowPoint.Position = this.Position;
             Vector3 scale;
             GetScale(out scale);
             _glowPoint.Scale = scale.X;
             _glowPoint.Draw(context, 0);

        }

        internal override void Draw(RenderDataContext context, int idxSection)
        {
            _glowPoint.Position = this.Position;
            Vector3 scale;
            GetScale(out scale);
            _glowPoint.Scale = scale.X;

            _glowPoint.Draw(context, idxSection);

        }

        internal override void GetStats(out int numVertices, out int numFaces)
        {
            numVertices = 0;
            numFaces = 0;
        }

        public override int GetIdxMesh(string name)
        {
            // return the only section that we have in glow point..
            return 0;
        }

        public override int GetMeshCount()
        {
            return 1;
        }

        internal override void PutSectionIndex(int myIdx, List<int> _opaqueOrders, List<int> _opaqueMaterialInfo, List<int> _transOrders, List<int> _transMaterialInfo)
        {
            _glowPoint.PutSectionIndex(myIdx, _opaqueOrders, _opaqueMaterialInfo, _transOrders, _transMaterialInfo);
        }

         internal override Nullable<float> Test(ref Ray ray)
         {
             // Never reports a ray hit.
             return null;
         }

        internal override PlaneIntersectionType Test(ref Plane plane)
        {
            // Always reports Intersecting, so culling against planes never rejects the glow.
            return PlaneIntersectionType.Intersecting;
        }

        internal override PlaneIntersectionType Test(Plane[] planes)
        {
            return PlaneIntersectionType.Intersecting;
        }

        
        internal override bool Test(ref BoundingFrustum frustrum)
        {
            // Partial overlap counts as visible; only a sphere lying wholly outside the frustum
            // returns false.
            ContainmentType ctype = frustrum.Contains(BoundingSphere);
            return (ctype != ContainmentType.Disjoint);

        }
    }
}
