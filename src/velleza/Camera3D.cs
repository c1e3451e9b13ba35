/*
 * Camera game object that caches a view matrix, a projection matrix and their product. All three
 * are rebuilt when the dirty flag is set or the screen size differs from the last build. Ortho
 * mode centres the camera position in the view and projects with y pointing down; otherwise the
 * camera looks from its position at target.
 */
using OpenTK.Graphics.ES20;

namespace velleza
{
	public class Camera3D : GameObject
	{
		private const int DirtyTransformFlag = 1;
		
		public float near = 1, far = 2000, fov = 20, YUp = 1;
		private geom.Matrix3D projectionMatrix = new geom.Matrix3D();
		private float width, height;
		public bool isOrtho;
		private geom.Rectangle2D viewport;
		private geom.Matrix3D invertMatrix = new geom.Matrix3D();
		private geom.Matrix3D combinedMatrix = new geom.Matrix3D();
		public Vec3 target;
		public Camera3D()
		{
			markTransformDirty();
			target = new Vec3();
		}
		public void setupViewport()	
		{
			GL.Viewport( 0, 0, Device.screenWidth, Device.screenHeight );
		}
		
		public void setTarget(float x, float y, float z)
		{
			target = new Vec3{ X = x, Y = y, Z = z };
			markTransformDirty();
		}
		
		/// <summary>
		/// Both matrix getters run the dirty check first, so callers get the matrices from the
		/// latest build.
		/// </summary>
		public geom.Matrix3D getViewMatrix()
		{
			getCombinedMatrix();
			return _localMatrix;
		}
		
		public geom.Matrix3D getProjectionMatrix()
		{
			getCombinedMatrix();
			return projectionMatrix;
		}
	
		public geom.Matrix3D getCombinedMatrix()
		{
			if (hasFlag( DirtyTransformFlag ) || width != Device.screenWidth || height != Device.screenHeight)
			{
				var cameraX = x;
				var cameraY = y;
				var cameraZ = z;
				float w = Device.screenWidth;
				float h = Device.screenHeight;
				if ( isOrtho ) 
				{
					if ( viewport != null )
					{
						w = viewport.width;
						h = viewport.height;
					}
					// Negating the position and adding half the view size puts the camera point at
					// the view centre: x 100 on an 800-wide view gives a translation of 300.
					cameraX = -cameraX + w/2;
					cameraY = -cameraY + h/2;
					cameraZ = -cameraZ;
					_localMatrix.compose( cameraX, cameraY, cameraZ, rotationX, rotationY, rotationZ, scaleX, scaleY, scaleZ );
					
					projectionMatrix.orthographic( 0, w, h, 0, -999999, 999999 );
				} 
				else 
				{
					_localMatrix.lookAt( x, y, z, target.X, target.Y, target.Z, 0, YUp, 0 );
					projectionMatrix.perspective( near, far, fov, w/h );
				}
				clearFlag( DirtyTransformFlag );
				width = w;
				height = h;
				
				geom.Matrix3D.multiply( projectionMatrix, _localMatrix, combinedMatrix );
			}
			return combinedMatrix;
		}
	}
}
