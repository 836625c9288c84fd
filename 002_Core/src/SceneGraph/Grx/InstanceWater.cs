/*
 * A scene instance for one water surface, with a single section. It keeps its own WaterParams and
 * forwards updates and drawing to the Water object, using the instance transform. The ray and
 * plane tests transform into model space and use a box around the water's model bounding sphere.
 * The frustum test uses the BoundingSphere property instead.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Core.Collections;
using Core.SceneGraph.Grx.Data;

namespace Core.SceneGraph.Grx
{
    public class InstanceWater : Instance
    {
        private Water _water;
        private WaterParams _waterParams = new WaterParams();

        internal InstanceWater(Water water, string name, int id, FlagsObject flags)
            : base(id, flags)
        {
            _water = water;
            boundingSphereModel = water.BSphere;
            _name = name;
            _numSections = 1;
            _waterParams.SetDefault();

            _meshParams = new InstanceParams[_numSections];
            _meshParams[0] = new InstanceParams(false, 0);
            // Slots FogNear_V1 and FogFar_V1 of the mesh parameters are preset to 800 and 1300;
            // their meaning is set by the water drawing code.
            _meshParams[0].Parameters[(int)InstanceParams.ShaderParams.FogNear_V1] = new Variant(800f);
            _meshParams[0].Parameters[(int)InstanceParams.ShaderParams.FogFar_V1] = new Variant(1300f);
        }

        public override bool IsDisposed
        {
            // Counts as disposed when no water is attached or when the water itself is disposed.
            get { return _water == null || _water.IsDisposed; }
        }

        internal override void PutSectionIndex(int myIdx, List<int> _opaqueOrders, List<int> _opaqueMaterialInfo, List<int> _transOrders, List<int> _transMaterialInfo)
        {
            _opaqueOrders.Add(myIdx);
            // Always registered as opaque with material info 0.
            _opaqueMaterialInfo.Add(0);
        }

        public override int GetIdxMesh(string name)
        {
            // Water has no named meshes, so this lookup returns -1 and the count is 0.
            return -1;
        }

        public override int GetMeshCount()
        {
            return 0;
        }

        public WaterParams Params
        {
            get { return _waterParams; }
        }

        internal override void Update(int dtmsec)
        {
            base.Update(dtmsec);
            _water.Update(dtmsec);
        }

        internal override void Draw(RenderDataContext context)
        {
            _water.Draw(context, ref _waterParams, ref _xformUpdate, _meshParams, 0);
        }

        internal override void DrawWithMeshParams(RenderDataContext context, InstanceParams[] meshParams)
        {
        }

        internal override void Draw(RenderDataContext context, int section)
        {
            if (context.UsePreTransform)
            {
                // The pre-transform is applied before the instance transform; the product is held
                // locally because Water.Draw takes the matrix by ref.
                Matrix world = context.PreTransformMatrix * _xformUpdate;
                _water.Draw(context, ref _waterParams, ref world, _meshParams, section);
                return;
            }

            _water.Draw(context, ref _waterParams, ref _xformUpdate, _meshParams, section);
        }

        internal override void DrawOpaque(RenderDataContext context)
        {
            Draw(context);
        }

        internal override void GetStats(out int numVertices, out int numFaces)
        {
            numVertices = _water.NumVertices;
            numFaces = _water.NumFaces;
        }

        internal override bool Test(ref BoundingFrustum frustrum)
        {
            ContainmentType containment = frustrum.Contains(BoundingSphere);
            return containment != ContainmentType.Disjoint;
        }

        internal override float? Test(ref Ray ray)
        {
            Ray localRay;
            // Moves the ray into model space so it can be tested against the untransformed box.
            Matrix inverse = Matrix.Invert(_xformUpdate);
            localRay.Position = Vector3.Transform(ray.Position, inverse);
            localRay.Direction = Vector3.TransformNormal(ray.Direction, inverse);
            return BoundingBox.CreateFromSphere(boundingSphereModel).Intersects(localRay);
        }

        internal override PlaneIntersectionType Test(ref Plane plane)
        {
            Matrix inverse = Matrix.Invert(_xformUpdate);
            Plane localPlane;
            Plane.Transform(ref plane, ref inverse, out localPlane);
            // The box encloses the model sphere, so the test is looser than the sphere itself.
            return BoundingBox.CreateFromSphere(boundingSphereModel).Intersects(localPlane);
        }

        internal override PlaneIntersectionType Test(Plane[] planes)
        {
            Matrix inverse = Matrix.Invert(_xformUpdate);
            // Returns Back at the first plane with the box fully behind it; otherwise it reports
            // Front, including for intersecting planes.
            for (int i = 0; i < planes.Length; i++)
            {
                Plane localPlane;
                Plane.Transform(ref planes[i], ref inverse, out localPlane);
                PlaneIntersectionType result = BoundingBox.CreateFromSphere(boundingSphereModel).Intersects(localPlane);
                if (result == PlaneIntersectionType.Back)
                {
                    return PlaneIntersectionType.Back;
                }
            }

            return PlaneIntersectionType.Front;
        }
    }
}
