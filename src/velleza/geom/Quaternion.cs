/*
 * Stores a rotation as a quaternion x, y, z, w and fills it from an axis and angle (normalized
 * afterwards) or from three Euler angles using half-angle sines and cosines. Matrix3D turns these
 * into rotation matrices.
 */
using System;

namespace velleza.geom
{

	/// <summary>
	/// Quaternion. for 3D rotation.
	/// </summary>
	public class Quaternion
	{

		public float x,y,z,w;
		public void idt()
		{
			x = y = z = 0.0f;
			w = 1.0f;
		}

		//Radians. Total 2PI.
		public void setFromRadians(float x, float y, float z, float radians)
		{	
			// A zero-length axis gives no direction, so the quaternion is set to identity.
			float d = (float)Math.Sqrt(x*x+y*y+z*z);
			if(d == 0)
			{
				idt();
				return;
			}
			d = 1.0f/d;
		
			// Wraps the angle into 0..2π: -π/2 becomes 3π/2, and 7 becomes about 0.717.
			float rad = (radians < 0.0f ? 6.2831855f - (-radians % 6.2831855f) : radians % 6.2831855f);
			
			float l_sin = (float)Math.Sin(rad/2.0f);
			float l_cos = (float)Math.Cos(rad/2.0f);

			this.x = d * x * l_sin;
			this.y = d * y * l_sin;
			this.z = d * z * l_sin;
			this.w = l_cos;
		
			nor();
		}

		public void SetEulerAnglesDegree(float x, float y, float z){
			float __y = y;
			float __x = x;
			float __z = z;
			
			float c1 =  Mathf.CosDeg( __y * 0.5f );
			float s1 =  Mathf.SinDeg( __y * 0.5f );
			float c2 =  Mathf.CosDeg( __x * 0.5f );
			float s2 =  Mathf.SinDeg( __x * 0.5f );
			float c3 =  Mathf.CosDeg( __z * 0.5f );
			float s3 =  Mathf.SinDeg( __z * 0.5f );
			float c1c2 = c1*c2;
			float s1s2 = s1*s2;
			float c1s2 = c1*s2;
			float s1c2 = s1*c2;
			
			this.x = c1s2*c3 + s1c2*s3;
			this.y = s1c2*c3 - c1s2*s3;
			this.z = c1c2*s3 - s1s2*c3;
			
			this.w = c1c2*c3 + s1s2*s3;
		}
		
		public void nor()
		{
			float len = x * x + y * y + z * z + w * w;
			// len is the squared length: 0 is left alone to avoid dividing by zero, and exactly 1
			// is already unit.
			if (len != 0.0 && len != 1.0) 
			{
				len = (float)Math.Sqrt (len);
				w /= len;
				x /= len;
				y /= len;
				z /= len;
			}
		}
    }
}
