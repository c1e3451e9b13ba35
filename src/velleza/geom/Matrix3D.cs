/*
 * Holds a 4x4 float transform in a 16-element array stored column by column, and treats points as
 * column vectors with translation in M03, M13 and M23. Builders (identity, set, set2, perspective,
 * orthographic, setup, lookAt, compose, Compose, SetRotation) overwrite the array. multiply,
 * prepend and AppendRotation combine matrices, and transform applies one to a point. Several
 * methods work through static scratch instances (Quat, TMP, TRAMAT, TMP2D, TMP3D, TRA3D) that all
 * matrices share, so any object handed back from them is overwritten by later calls.
 */
using System;

namespace velleza.geom
{
    public class Matrix3D
	{
		/// <summary>
		/// Public and mutable: code that writes to IDENTITY.raw or passes it as a result argument
		/// changes it for every user.
		/// </summary>
		public static Matrix3D IDENTITY = new Matrix3D();
		/// <summary>
		/// AppendRotation and lookAt use this as scratch, so calling either of them on TMP itself
		/// would overwrite it before it is read.
		/// </summary>
		public static Matrix3D TMP = new Matrix3D();

		private static Quaternion Quat = new Quaternion();
		/// <summary>
		/// tan(0.5 rad) * 0.5 is about 0.2732; setup divides the width by it, so a width of 100
		/// gives a focal length of about 366.
		/// </summary>
		private static float TAN05 = (float)Math.Tan(0.5f) * .5f;
		/// <summary>
		/// Starts as identity, and only its translation entries are ever written, so it stays a
		/// pure translation.
		/// </summary>
		private static Matrix3D TRAMAT = new Matrix3D();
		private static Matrix2D TMP2D = new Matrix2D();
		private static Matrix3D TMP3D = new Matrix3D();
		/// <summary>
		/// Filled and returned by transform when no result point is passed.
		/// </summary>
		private static Point3D TRA3D = new Point3D(0, 0, 0);

		public float[] raw = new float[16];
		
		/// <summary>
		/// Row r, column c sits at index c*4+r, so each column of four is contiguous and indices
		/// 12, 13 and 14 hold the translation.
		/// </summary>
		public const int M00 =  0;
		public const int M01 =  4;
		public const int M02 =  8;
		public const int M03 =  12;
		public const int M10 =  1;
		public const int M11 =  5;
		public const int M12 =  9;
		public const int M13 =  13;
		public const int M20 =  2;
		public const int M21 =  6;
		public const int M22 =  10;
		public const int M23 =  14;
		public const int M30 =  3;
		public const int M31 =  7;
		public const int M32 =  11;
		public const int M33 =  15;
		
		public Matrix3D()
		{
			identity();
		}

		/// <summary>
		/// Arguments are in row order (m01 is row 0, column 1), and set stores each one through its
		/// constant into the column-major slots.
		/// </summary>
		public Matrix3D(float m00, float m01, float m02, float m03, float m10, float m11, float m12, float m13, float m20, float m21, float m22, float m23, float m30, float m31, float m32, float m33)
		{
			set(m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33);
		}

		public void identity()
		{
			raw[M00] = 1;
			raw[M01] = 0;
			raw[M02] = 0;
			raw[M03] = 0;
			raw[M10] = 0;
			raw[M11] = 1;
			raw[M12] = 0;
			raw[M13] = 0;
			raw[M20] = 0;
			raw[M21] = 0;
			raw[M22] = 1;
			raw[M23] = 0;
			raw[M30] = 0;
			raw[M31] = 0;
			raw[M32] = 0;
			raw[M33] = 1;
		}

		/// <summary>
		/// Fills the shared Quat from the axis and angle, then replaces the whole matrix with that
		/// rotation, clearing any translation. A zero-length axis yields identity.
		/// </summary>
		public void SetRotation(float x, float y, float z, float radians)
		{
			Quat.setFromRadians(x, y, z, radians);
			SetRotation(Quat);
		}

		public void SetEulerAnglesDegree(float x, float y, float z){
			Quat.SetEulerAnglesDegree(x, y, z);
			SetRotation(Quat);
		}
		
		public void AppendRotation(float x, float y, float z, float radians)
		{
			TMP.SetRotation(x, y, z, radians);
			// Computes rotation * this, so the rotation acts after the existing transform.
			// multiply reads both inputs before writing, which lets this be both operand and
			// result.
			multiply(TMP, this, this);
		}

		public void set(float m00, float m01, float m02, float m03, float m10, float m11, float m12, float m13, float m20, float m21, float m22, float m23, float m30, float m31, float m32, float m33)
		{
			raw[M00] = m00;
			raw[M01] = m01;
			raw[M02] = m02;
			raw[M03] = m03;
			raw[M10] = m10;
			raw[M11] = m11;
			raw[M12] = m12;
			raw[M13] = m13;
			raw[M20] = m20;
			raw[M21] = m21;
			raw[M22] = m22;
			raw[M23] = m23;
			raw[M30] = m30;
			raw[M31] = m31;
			raw[M32] = m32;
			raw[M33] = m33;
		}

		// set values via column major matrix
		public void set2(float m00, float m01, float m02, float m03, float m10, float m11, float m12, float m13, float m20, float m21, float m22, float m23, float m30, float m31, float m32, float m33)
		{
			// Each group of four arguments fills one column: m01 lands in raw[1], which is M10, so
			// lookAt can pass its translation as the last group (raw 12 to 14).
			raw[0] = m00;
			raw[1] = m01;
			raw[2] = m02;
			raw[3] = m03;
			raw[4] = m10;
			raw[5] = m11;
			raw[6] = m12;
			raw[7] = m13;
			raw[8] = m20;
			raw[9] = m21;
			raw[10] = m22;
			raw[11] = m23;
			raw[12] = m30;
			raw[13] = m31;
			raw[14] = m32;
			raw[15] = m33;
		}

		public void perspective(float near, float far, float fovy, float aspectRatio)
		{
			identity();

			// Example: fovy 90 gives cotan = 1/tan(45°) = 1, and with aspectRatio 2, M00 becomes
			// 0.5.
			var cotan = 1.0f / (float)Math.Tan(((fovy * (Math.PI / 180)) / 2.0f));
			// With near 1 and far 100, a = 101/-99 ≈ -1.02 and b = 200/-99 ≈ -2.02. M32 = -1 makes
			// clip w equal -z, so after the divide z = -1 maps to -1 and z = -100 maps to 1.
			var a = (far + near) /(near - far);
			var b = 2.0f * far * near /(near - far);
	
			raw[M00] = cotan / aspectRatio;	raw[M01] = 0;     raw[M02] = 0;   raw[M03] = 0;
			raw[M10] = 0;      raw[M11] = cotan; raw[M12] = 0;   raw[M13] = 0;
			raw[M20] = 0;      raw[M21] = 0;     raw[M22] = a;   raw[M23] = b;
			raw[M30] = 0;      raw[M31] = 0;     raw[M32] = -1;  raw[M33] = 0;
	
		}
		
		
		public void orthographic(float left, float right, float bottom, float top, float near, float far)
		{

			identity();
			// Maps left..right to -1..1: with left 0 and right 800, invRL is 0.0025 and tx is -1,
			// so x = 0 goes to -1 and x = 800 to 1. The negative invFN sends z = -near to -1 and z
			// = -far to 1.
			var invRL = 2/(right - left);
			var invTB = 2/(top - bottom);
			var invFN = -2/(far - near);
			var tx = -(right + left) / (right - left);
			var ty = -(top + bottom) / (top - bottom);
			var tz = -(far + near) / (far - near);
			
			raw[M00] = invRL; 	raw[M01] = 0f;   	raw[M02] = 0;      raw[M03] = tx;
			raw[M10] = 0;     	raw[M11] = invTB;	raw[M12] = 0;      raw[M13] = ty;
			raw[M20] = 0;     	raw[M21] = 0;    	raw[M22] = invFN;  raw[M23] = tz;
			raw[M30] = 0;    	raw[M31] = 0;   	raw[M32] = 0;     raw[M33] = 1;
		}

		public void setup(float x, float y, float width, float height, float camX, float camY, bool flipped = false)
		{
			identity();

			float w = width;
			float h = height;
			// ftl is |width / TAN05|, about 3.66 times the width. The far plane f is 20 * ftl and
			// the near plane n is 1.
			float val = w / TAN05;
			float ftl = Math.Abs(val);
			float px = camX - w / 2;
			float py = camY - h / 2;
			float f = ftl * 20;
			float n = 1;
			float aspect = w / width;
			float zoom = h / height;

		
			// M32 = 1 makes clip w equal z, and with M22 = f/(f-n) and M23 = -fn/(f-n), depth z =
			// n maps to 0 and z = f maps to 1 after the divide. M11 is negated unless flipped,
			// which inverts the y axis.
			raw[M00] = 2 * ftl / w;
			raw[M11] = 2 * ftl / h * (flipped ? 1 : -1);
			raw[M22] = f / (f - n);
			raw[M23] = -f * n / (f - n);
			raw[M32] = 1;
			raw[M33] = 0;
		
		
			raw[M00] *= aspect;
			raw[M11] *= zoom;
			// M02 and M12 are multiplied by z and then divided by w = z, so they act as fixed
			// shifts of the projected x and y. With aspect 1 and x equal to px, there is no x
			// shift.
			raw[M02] = aspect - 1 - 2 * aspect * (x - px) / w;
			raw[M12] = -zoom + 1 + 2 * zoom * (y - py) / h;
		
		
			// -w/2 - px reduces to -camX, and likewise for y, so points move by (-camX, -camY,
			// ftl) before projection: the camera point lands ftl units ahead on the axis.
			prependTranslation(-w * 0.5f - px, -h * 0.5f - py, ftl);
		}
	
		public void prepend(Matrix3D rhs)
		{
			// Sets this = this * rhs, so rhs transforms points before the existing matrix does.
			multiply(this, rhs, this);
		}
	
		public void prependTranslation(float x, float y, float z)
		{
			TRAMAT.raw[M03] = x;
			TRAMAT.raw[M13] = y;
			TRAMAT.raw[M23] = z;
			// All three translation entries are rewritten on each call, so values from an earlier
			// call cannot carry over.
			prepend(TRAMAT);
		}

		/// <summary>
		///  Copies the properties of a 2D matrix into this one, converting it to 3D. 
		/// </summary>
		/// <param name="src">matrix import source</param>
        public void copyFrom2D(Matrix2D src)
        {
            identity();
            // Indices 0, 1, 4 and 5 are M00, M10, M01 and M11: the 2D linear part fills the
            // upper-left 2x2, its translation goes in M03 and M13, and the z row and column stay
            // identity.
            raw[0] = src.m00;
            raw[1] = src.m10;
            raw[4] = src.m01;
            raw[5] = src.m11;
            raw[M03] = src.m02;
            raw[M13] = src.m12;
        }
        /// <summary>
        /// Copies the relevant properties of  this matrix over to a 2D matrix.
        /// </summary>
		public void copyTo2D(Matrix2D target)
        {
            // Reverses copyFrom2D; any z terms, the bottom row and the z translation of this
            // matrix are dropped.
            target.m00 = raw[0];
            target.m10 = raw[1];
            target.m01 = raw[4];
            target.m11 = raw[5];
            target.m02 = raw[M03];
            target.m12 = raw[M13];
        }
        /// <summary>
        /// Converts this 3D matrix into a 2D matrix. 
        /// Keep in mind that the 2D matrix this method returns is a shared instance
        /// that is overwritten by the next call.
        /// </summary>
        /// <returns>2D representation of this matrix</returns>
        public Matrix2D to2D()
        {
            copyTo2D(TMP2D);
            return TMP2D;
        }
        /// <summary>
        /// Converts a 2D matrix into a 3D one.
        /// </summary>
        /// <param name="matrix">source</param>
        /// <returns>A 3D matrix with the same content.</returns>
        public static Matrix3D convertTo3D(Matrix2D matrix)
        {
            // TMP3D is shared, so the returned matrix is overwritten by the next convertTo3D call.
            TMP3D.copyFrom2D(matrix);
            return TMP3D;
        }

        /// <summary>
        /// Builds R·T, where T moves the eye to the origin and the rows of R are the camera axes x,
        /// y and z, with z pointing from the target back to the eye.
        /// </summary>
        public void lookAt(float eyeX, float eyeY, float eyeZ, float atX, float atY, float atZ, float upX, float upY, float upZ)
		{

			// set it to a lookat matrix
			float zX = eyeX - atX;
			float zY = eyeY - atY;
			float zZ = eyeZ - atZ;
			float len = 1.0f / (float)Math.Sqrt(zX * zX + zY * zY + zZ * zZ);
			zX *= len;
			zY *= len;
			zZ *= len;

			// The x axis is up × z. When up is parallel to the view direction, the cross product
			// is zero and z is used in its place.
			float xX = upY * zZ - upZ * zY;
			float xY = upZ * zX - upX * zZ;
			float xZ = upX * zY - upY * zX;
			len = (float)Math.Sqrt(xX * xX + xY * xY + xZ * xZ);
			if (len == 0)
			{
				xX = zX;
				xY = zY;
				xZ = zZ;
			}
			else
			{
				len = 1.0f / len;
				xX *= len;
				xY *= len;
				xZ *= len;
			}

			// y = z × x already has unit length when x and z are unit and perpendicular, so it is
			// not normalized.
			float yX = zY * xZ - zZ * xY;
			float yY = zZ * xX - zX * xZ;
			float yZ = zX * xY - zY * xX;


			// Arguments go in column by column, so the stored row 0 is (xX, xY, xZ), row 1 is the
			// y axis and row 2 is the z axis.
			set2(xX, yX, zX, 0f, 
				  xY, yY, zY, 0f,
				  xZ, yZ, zZ, 0f, 
				  0f, 0f, 0f, 1.0f);

			// The shared TMP holds the translation by -eye, and multiply(this, m, this) applies it
			// before the rotation.
			var m = TMP;
			m.set2(1.0f, 0f, 0f, 0f, 
				   0f, 1.0f, 0f, 0f, 
				   0f, 0f, 1.0f, 0f, 
				   -eyeX, -eyeY, -eyeZ, 1.0f);

			multiply(this, m, this);
		}

		/// <summary>
		/// Produces T·R·S with R = Rz·Ry·Rx, built from the cosines a, b, c and sines d, e, f of
		/// _rx, _ry, _rz. Each column is scaled by its axis scale, so scaling acts before rotation.
		/// Example: all angles 0 and all scales 1 give identity plus the translation.
		/// </summary>
		public unsafe void compose(float _x, float _y, float _z, float _rx, float _ry, float _rz, float _sx, float _sy, float _sz)
		{
			var a = Mathf.CosDeg(_rx);
			var b = Mathf.CosDeg(_ry);
			var c = Mathf.CosDeg(_rz);
			var d = Mathf.SinDeg(_rx);
			var e = Mathf.SinDeg(_ry);
			var f = Mathf.SinDeg(_rz);

			fixed (float* ptr = raw)
			{
				ptr[M00] = b * c * _sx;
				ptr[M10] = b * f * _sx;
				ptr[M20] = -e * _sx;
				ptr[M30] = 0f;

				ptr[M01] = (d * e * c - a * f) * _sy;
				ptr[M11] = (d * e * f + a * c) * _sy;
				ptr[M21] = d * b * _sy;
				ptr[M31] = 0;

				ptr[M02] = (a * e * c + d * f) * _sz;
				ptr[M12] = (a * e * f - d * c) * _sz;
				ptr[M22] = a * b * _sz;
				ptr[M32] = 0f;

				ptr[M03] = _x;
				ptr[M13] = _y;
				ptr[M23] = _z;
				ptr[M33] = 1f;
			}
		}

		/// <summary>
		/// Same layout as compose, but the rotation comes from a quaternion (p, q, r, s as x, y, z,
		/// w) built as qy·qx·qz from half-angle sines and cosines. Z therefore acts first, then X,
		/// then Y, whereas compose applies X, then Y, then Z.
		/// </summary>
		public unsafe void Compose(float _x, float _y, float _z, float _rx, float _ry, float _rz, float _sx, float _sy, float _sz)
		{
			var a = _rz * 0.5f;
			var b = Mathf.SinDeg(a);
			var c = Mathf.CosDeg(a);
			var d = _rx * 0.5f;
			var e = Mathf.SinDeg(d);
			var f = Mathf.CosDeg(d);
			var g = _ry * 0.5f;
			var h = Mathf.SinDeg(g);
			var i = Mathf.CosDeg(g);
			var l = i * e;
			var m = h * f;
			var n = i * f;
			var o = h * e;

			var p = l * c + m * b;
			var q = m * c - l * b;
			var r = n * b - o * c;
			var s = n * c + o * b;
			var t = p * 2;
			var u = q * 2;
			var v = r * 2;
			// These locals x, y, z are doubled quaternion products such as 2·s·q, not coordinates;
			// the translation comes from _x, _y and _z.
			var w = s * t;
			var x = s * u;
			var y = s * v;
			var z = p * t;
			var ac = p * u;
			var @as = p * v;
			var ax = q * u;
			var ay = q * v;
			var bx = r * v;
			
			fixed (float* ptr = raw)
			{
                ptr[M00] = _sx * (1 - (ax + bx));
                ptr[M01] = _sy * (ac - y);
                ptr[M02] = _sz * (@as + x);
				ptr[M03] = _x;

                ptr[M10] = _sx * (ac + y);
                ptr[M11] = _sy * (1 - (z + bx));
                ptr[M12] = _sz * (ay - w);
				ptr[M13] = _y;

                ptr[M20] = _sx * (@as - x);
                ptr[M21] = _sy * (ay + w);
                ptr[M22] = _sz * (1 - (z + ax));
				ptr[M23] = _z;

				ptr[M30] = 0;
                ptr[M31] = 0;
                ptr[M32] = 0;
				ptr[M33] = 1;
            }
                
		}

		/// <summary>
		/// Assumes a unit quaternion, since a non-unit one does not give a pure rotation. Replaces
		/// all 16 entries and clears the translation; (0, 0, 0, 1) gives identity.
		/// </summary>
		public unsafe void SetRotation(Quaternion quat)
		{
		   var x = quat.x;
		   var y = quat.y;
		   var z = quat.z;
		   var w = quat.w;
		 
		   var x2 = x * 2f;
		   var y2 = y * 2f;
		   var z2 = z * 2f;
		
		   var wx = w * x2;
		   var wy = w * y2;
		   var wz = w * z2;
		 
		   var xx = x * x2;
		   var xy = x * y2;
		   var xz = x * z2;
		 
		   var yy = y * y2;
		   var yz = y * z2;
		   var zz = z * z2;
		
		   fixed (float* _M = raw){
			   _M[M00]  = 1 - (yy + zz);
			   _M[M01]  = xy - wz;
			   _M[M02]  = xz + wy;
			   _M[M03]  = 0;
			 
			   _M[M10]  = xy + wz;
			   _M[M11]  = 1 - (xx + zz);
			   _M[M12]  = yz - wx;
			   _M[M13]  = 0;
			 
			   _M[M20]  = xz - wy;
			   _M[M21]  = yz + wx;
			   _M[M22]  = 1 - (xx + yy);
			   _M[M23]  = 0;
			 
			   _M[M30]  = 0;
			   _M[M31]  = 0;
			   _M[M32]  = 0;
			   _M[M33]  = 1;
		   }
		  }
		
		// does this * rhs (result = this x arg)
		public static unsafe void multiply(Matrix3D lhs, Matrix3D rhs, Matrix3D result)
		{
			// Both operands are copied into locals before result is written, so result may be lhs
			// or rhs, as AppendRotation, prepend and lookAt rely on.
			float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
			fixed (float* rr = rhs.raw)
            {
				m00  = rr[M00];
                m01  = rr[M01];
                m02  = rr[M02];
                m03  = rr[M03];
                m10  = rr[M10];
                m11  = rr[M11];
                m12  = rr[M12];
                m13  = rr[M13];
                m20  = rr[M20];
                m21  = rr[M21];
                m22  = rr[M22];
                m23  = rr[M23];
                m30  = rr[M30];
                m31  = rr[M31];
                m32  = rr[M32];
                m33  = rr[M33];
            }

            float l00, l01, l02, l03, l10, l11, l12, l13, l20, l21, l22, l23, l30, l31, l32, l33;
            fixed (float* ll = lhs.raw)
            {
                l00 = ll[M00];
                l01 = ll[M01];
                l02 = ll[M02];
                l03 = ll[M03];
                l10 = ll[M10];
                l11 = ll[M11];
                l12 = ll[M12];
                l13 = ll[M13];
                l20 = ll[M20];
                l21 = ll[M21];
                l22 = ll[M22];
                l23 = ll[M23];
                l30 = ll[M30];
                l31 = ll[M31];
                l32 = ll[M32];
                l33 = ll[M33];
            }

            fixed (float* re = result.raw)
            {
                // Entry (i, j) is the sum over k of lhs(i, k) * rhs(k, j), giving lhs * rhs; with
                // column vectors, rhs acts on a point first.
                re[M00] = m00*l00+m10*l01+m20*l02+m30*l03;
                re[M01] = m01*l00+m11*l01+m21*l02+m31*l03;
                re[M02] = m02*l00+m12*l01+m22*l02+m32*l03;
                re[M03] = m03*l00+m13*l01+m23*l02+m33*l03;
                re[M10] = m00*l10+m10*l11+m20*l12+m30*l13;
                re[M11] = m01*l10+m11*l11+m21*l12+m31*l13;
                re[M12] = m02*l10+m12*l11+m22*l12+m32*l13;
                re[M13] = m03*l10+m13*l11+m23*l12+m33*l13;
                re[M20] = m00*l20+m10*l21+m20*l22+m30*l23;
                re[M21] = m01*l20+m11*l21+m21*l22+m31*l23;
                re[M22] = m02*l20+m12*l21+m22*l22+m32*l23;
                re[M23] = m03*l20+m13*l21+m23*l22+m33*l23;
                re[M30] = m00*l30+m10*l31+m20*l32+m30*l33;
                re[M31] = m01*l30+m11*l31+m21*l32+m31*l33;
                re[M32] = m02*l30+m12*l31+m22*l32+m32*l33;
                re[M33] = m03*l30+m13*l31+m23*l32+m33*l33;
            }
        }
		
		/// <summary>
		/// Uses only the upper three rows: the bottom row is ignored and no divide by w is done.
		/// Example: identity rotation with translation (5, 0, 0) maps (1, 2, 3) to (6, 2, 3).
		/// </summary>
		public unsafe Point3D transform(float x, float y, float z, Point3D result = null)
		{
			// Without a result argument, the shared TRA3D is filled and returned, so that point is
			// overwritten by the next such call.
			if(result == null)
				result = TRA3D;

            fixed (float* tr = raw)
            {
				result.x = x*tr[M00] + y*tr[M01] + z*tr[M02] + tr[M03];
				result.y = x*tr[M10] + y*tr[M11] + z*tr[M12] + tr[M13];
				result.z = x*tr[M20] + y*tr[M21] + z*tr[M22] + tr[M23];
            }
			return result;
		}
	}
}
