/*
 * Keeps a camera's projection parameters, in perspective or orthographic form, together with a
 * view matrix and its inverse world matrix, and derives matrices and volumes from them on demand.
 * Each parameter setter only records the value and raises dirty flags. Projection, ProjectionFar
 * and InvProjection rebuild through UpdateProjInvProj when read, GetBox rebuilds its box, and
 * Frustum rebuilds from View times Projection. Setting World derives View at once, while setting
 * View defers World to the next read. Angles are held in radians.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Core.SceneGraph.Grx
{
    public class Camera
    {
        // The status of an AABB relative to the camera view volume.
        public enum ClipStatus
        {
            Inside = 0,
            Outside = 1,
            Clipped = 2
        }

        public enum ProjectionType
        {
            Perspective = 0,
            Orthogonal = 1,
            // Use the user defined projection matrix
           ProjectionMatrixSet = 2
        }
        
		/// <summary>
		/// Defaults to a 60 degree perspective at 4:3 with near 0.1 and far 5000; width and height
		/// stay 0 until an orthographic setup supplies them.
		/// </summary>
		public Camera()
		{
			box = new BoundingBox();
			type = ProjectionType.Perspective;
			this.width = 0.0f;
			this.height = 0.0f;
			this.angleOfView = MathHelper.ToRadians( 60.0f );
			this.aspectRatio = 4.0f / 3.0f;
			this.nearPlane = 0.1f;
			this.farPlane = 5000.0f;
			projDirty = true;
			boxDirty = true;
			_bDirtyWorld = true;
			_bDirtyFrustum = true;
			
			// Just to prevent a crash here because the camera is not properly inited.
			_frustum = new BoundingFrustum( Matrix.Identity );
			_view = Matrix.Identity;
			_world = Matrix.Identity;
		}

		public Camera( float aov, 
		               float aspect, 
		               float nearp, 
		               float farp )
		{
			box = new BoundingBox();
			type = ProjectionType.Perspective;
			this.width = 0.0f;
			this.height = 0.0f;
			this.angleOfView = MathHelper.ToRadians( aov );
			this.aspectRatio = aspect;
			this.nearPlane = nearp;
			this.farPlane = farp;
			_view = Matrix.Identity;
			_world = Matrix.Identity;
			projDirty = true;
			boxDirty = true;
			_bDirtyWorld = true;
			_frustum = new BoundingFrustum( Matrix.Identity );
			_bDirtyFrustum = true;
		}

		public void SetAspectRatio( int width, int height )
		{
		}
		
        /// <summary>
        /// Switches to perspective and replaces angle (given in degrees), aspect, near and far;
        /// width and height are kept, so a later SetProjectionType(Orthogonal) reuses the earlier
        /// orthographic size.
        /// </summary>
        public void SetPerspective( float aov, float aspect, float nearp, float farp )
        {
            type = ProjectionType.Perspective;
			this.angleOfView = MathHelper.ToRadians( aov );
            this.aspectRatio = aspect;
            this.nearPlane = nearp;
            this.farPlane = farp;
            projDirty = true;
            boxDirty = true;
            _bDirtyFrustum = true;
        }

        /// <summary>
        /// Switches to orthographic and replaces width, height, near and far; the stored angle and
        /// aspect ratio stay for a later return to perspective.
        /// </summary>
        public void SetOrthogonal( float w, float h, float nearp, float farp )
        {
            type = ProjectionType.Orthogonal;
            this.width = w;
            this.height = h;
            this.nearPlane = nearp;
            this.farPlane = farp;
            projDirty = true;
            boxDirty = true;
            _bDirtyFrustum = true;
        }

        /// <summary>
        /// With ProjectionMatrixSet neither branch of UpdateProjInvProj applies, so proj and
        /// projFar keep whatever they last held and only invProj is recomputed from proj.
        /// </summary>
        public void SetProjectionType( ProjectionType t )
        {
            type = t;
            projDirty = true;
            boxDirty = true;
            _bDirtyFrustum = true;
        }

        public ProjectionType GetProjectionType()
        {
            return type;
        }

        public void SetWidth( float w )
        {
            width = w;
            projDirty = true;
            boxDirty = true;
            _bDirtyFrustum = true;
        }

        public float GetWidth
        {
            get
            {
                return width;
            }
        }

        public void SetHeight( float h )
        {
            height = h;
            projDirty = true;
            boxDirty = true;
            _bDirtyFrustum = true;
        }

        public float GetHeight
        {
            get
            {
                return height;
            }
        }

        public void SetAngleOfView( float a )
        {
            this.angleOfView = MathHelper.ToRadians( a );
            projDirty = true;
            boxDirty = true;
            _bDirtyFrustum = true;
        }

        public float GetAngleOfView()
        {
            return MathHelper.ToDegrees( angleOfView );
        }

        public void SetAspectRatio( float r )
        {
            this.aspectRatio = r;
            projDirty = true;
            boxDirty = true;
            _bDirtyFrustum = true;
        }

        public float GetAspectRatio()
        {
            return aspectRatio;
        }


		public float NearPlane 
        { 
            get {
                return nearPlane;
            }
            set {
                nearPlane = value;
                projDirty = true;
                boxDirty = true;
				_bDirtyFrustum = true;	
            }
        }

        public float FarPlane 
        {
            get {
                return farPlane;
            }
            set {
                farPlane = value;
                projDirty = true;
                boxDirty = true;
				_bDirtyFrustum = true;	
            }
        }

		/// <summary>
		/// FoV reads and writes radians directly, while SetAngleOfView and GetAngleOfView work in
		/// degrees.
		/// </summary>
		public float FoV
		{
            get {
                return angleOfView;
            }
            set {
                angleOfView = value;
                projDirty = true;
                boxDirty = true;
                _bDirtyFrustum = true;
            }
		}
		
        public Matrix Projection
        {
            get {
                if (projDirty)
                    UpdateProjInvProj();
                return proj;
            }
        }

		/// <summary>
		/// Same projection with the far plane pushed 500 units out, so far 5000 becomes 5500, while
		/// near, angle and size match Projection.
		/// </summary>
		public Matrix ProjectionFar
		{
			get 
			{
				if (projDirty)
				{
                    UpdateProjInvProj();
				}
				return projFar;
			}
		}
		
        /// <summary>
        /// Computed in the same pass as Projection as the inverse of proj, so it matches the matrix
        /// Projection returns.
        /// </summary>
        public Matrix InvProjection
        {
            get {
                if (projDirty)
                    UpdateProjInvProj();
                return invProj;
            }
        }

        public Matrix View
        {
            get {
                return _view;
            }
            set {
                _view = value;
                _bDirtyWorld = true;
				_bDirtyFrustum = true;	
            }
        }

        public Matrix World
        {
            // While _bDirtyWorld is set, each read inverts _view again, because only the World
            // setter clears the flag. After World has been assigned, reads return the stored
            // matrix until View is set again.
            get {
                // Lazy updating.
                if ( _bDirtyWorld ) 
                {
                    Matrix.Invert( ref _view, out _world );
                }
                return _world;
            }
            // Derives View as the inverse of the given world matrix immediately, so both are in
            // step with no pending inversion.
            set {
                _world = value;
                Matrix.Invert( ref _world, out _view );
                _bDirtyWorld = false;
                _bDirtyFrustum = true;
            }
        }

       // Get the world space bounding box for this camera
		// View and Projection matrix need to refresh first
        public BoundingBox GetBox()
        {
            if (boxDirty)
            {
                boxDirty = false;
                if (type == ProjectionType.Perspective ||
                    type == ProjectionType.ProjectionMatrixSet )
                {
                    float scale = (float)System.Math.Tan( angleOfView * 0.5f );
                    box.Min.Z = nearPlane;
                    box.Max.Z = farPlane;
                    box.Max.Y = scale * farPlane;
                    box.Min.Y = -box.Max.Y;
                    box.Max.X = box.Max.Y * aspectRatio;
                    box.Min.X = -box.Max.X;
                }
                else
                {
                    // Hack here because till now it wasn't imposible to calculated
                    // correctly
					box.Min.X = -width * 0.5f;
					box.Min.Y = -height * 0.5f;
					box.Min.Z = -1000000;
					box.Max.X = width * 0.5f;
					box.Max.Y = height * 0.5f;
					box.Max.Z = 1000000;
                }
            }
            return box;
        }

        // Compute the view volume, centered about the origins, i.e., indentity 
        // view matrix
        public void GetViewVolume( out float minx, out float maxx, 
            out float miny, out float maxy, 
            out float minz, out float maxz )
        {
			// Unlike GetBox this sizes the volume at the near plane and uses the perspective
			// formula whatever the projection type. At 60 degrees, near 0.1 and 4:3, maxy is about
			// 0.0577 and maxx about 0.0770.
			maxy = nearPlane * (float)Math.Tan( angleOfView * 0.5f );
			miny = -maxy;
			maxx = aspectRatio * maxy;
			minx = -maxx;
			minz = nearPlane;
			maxz = farPlane;
        }

		/// <summary>
		/// BoundingFrustum is a class, so the caller receives the camera's own instance and sees it
		/// change when a later call rebuilds it. Reading Projection here also refreshes a stale
		/// projection before the product is taken.
		/// </summary>
		public void Frustum( out BoundingFrustum frustum )
		{
			if ( _bDirtyFrustum )
			{
				// Need to change the frustum
				_bDirtyFrustum = false;
				_frustum.Matrix =  View * Projection;
			}
			
			frustum = _frustum;
		}
		
		// Report the clip status of a world AABB in the current view volume
        public ClipStatus GetClipStatus( Matrix myTransform,
            Matrix otherViewProjection )
        {
            // InvProjection takes this camera's clip-space box back to view space, myTransform
            // moves it on, and otherViewProjection carries it into the other clip space, so the
            // corners of this camera's volume are tested against the other view volume.
            Matrix clipMatrix = InvProjection * myTransform * otherViewProjection;
            // Starting with every bit set lets the first corner's outcode pass through the AND
            // unchanged.
            int bitAnd = 0xffff; // init with all planes
            int bitOr = 0;
        
            // Check every corner of this UG to see if it is inside or outside
            // of the view volume.
            for ( int i = 0; i < 8; i++ )
            {
                Vector4 p = new Vector4(0, 0, 0, 1 );
				int j;
				Vector4 result = new Vector4();

                // Bits 0, 1 and 2 of i choose x = ±1, y = ±1 and z = 0 or 1, so i = 0..7 visits
                // every corner once; i = 5 gives (-1, 1, 0).
                if ( ( i & 1 ) != 0 )
                {
                    p.X = -1.0f;
                }
                else
                {
                    p.X = 1.0f;
                }
                if ( ( i & 2 ) != 0 )
                {
                    p.Y = -1.0f;
                }
                else
                {
                    p.Y = 1.0f;
                }
 				if ( ( i & 4 ) != 0 )
                {
                    p.Z = 0.0f;
                }
                else
                {
                    p.Z = 1.0f;
                }
               
                result = Vector4.Transform( p, clipMatrix );

                j = 0;
                // Set corresponding bit if outside of bounds
                if ( result.X < -result.W )
                {
                    j |= 1;
                }
                else if ( result.X > result.W )
                {
                    j |= 2;
                }
                if ( result.Y < -result.W )
                {
                    j |= 4;
                }
                else if ( result.Y > result.W )
                {
                    j |= 8;
                }
                if ( result.Z < -result.W )
                {
                    j |= 16;
                }
                else if ( result.Z > result.W )
                {
                    j |= 32;
                }
                bitAnd &= j;
                bitOr |= j;
            }
            // An empty OR means every corner passed every plane. A bit that survives the AND means
            // all eight corners lie beyond the same plane, so nothing can be visible; anything
            // else straddles a plane.
            if ( bitOr == 0 )
                return ClipStatus.Inside;
            if ( bitAnd != 0 )
                return ClipStatus.Outside;
            return ClipStatus.Clipped;
        }

        private void UpdateProjInvProj()
        {
            projDirty = false;
            if (type == ProjectionType.Perspective)
            {
                proj = Matrix.CreatePerspectiveFieldOfView(
                    angleOfView, aspectRatio, nearPlane, farPlane );
                
                projFar = Matrix.CreatePerspectiveFieldOfView(
                    angleOfView, aspectRatio, nearPlane, farPlane + 500.0f );
            }
            else if (ProjectionType.Orthogonal == type)
            {
                proj = Matrix.CreateOrthographic( width, height, nearPlane, farPlane );
                projFar = Matrix.CreateOrthographic( width, height, nearPlane, farPlane + 500.0f );
            }

            // Runs for every projection type, inverting proj whether or not a branch above rebuilt
            // it.
            invProj = Matrix.Invert( proj );
        }
  
        ProjectionType type;
        float width;
        float height;
        float angleOfView;
        float aspectRatio;
        float nearPlane;
        float farPlane;
        /// <summary>
        /// Each flag guards one cache: projDirty for proj, projFar and invProj, boxDirty for box,
        /// _bDirtyFrustum for _frustum and _bDirtyWorld for _world.
        /// </summary>
        bool projDirty;
        bool boxDirty;
        bool _bDirtyFrustum;
        bool _bDirtyWorld;
		Matrix proj;
		Matrix projFar;
        Matrix invProj;
        Matrix _view;		
        Matrix _world;
        BoundingFrustum _frustum;
        BoundingBox box;
    };
}
