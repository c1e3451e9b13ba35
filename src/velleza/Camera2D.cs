/*
 * Builds a 2D view matrix that shifts the scene opposite to the camera position plus offset,
 * scaled and rounded to whole pixels. The matrix is rebuilt only when the position or the computed
 * translation changes.
 */
using OpenTK.Graphics.ES20;

namespace velleza
{
	class Camera2D
	{
		private geom.Matrix2D matrix;
		private float _x, _y;
		private bool _dirty;
		public float OffsetX, OffsetY;
		public float x {
			get {return _x;}
			set {
				if (value != _x) {
					_x = value;
					_dirty = true;
				}
			}
		}
		public float y {
			get {return _y;}
			set {
				if (value != _y) {
					_y = value;
					_dirty = true;
				}
			}
		}
		public Camera2D()
		{
			matrix = new geom.Matrix2D();
			x = y = 0;
			_dirty = true;
		}
		public geom.Matrix2D getMatrix(float scaleX, float scaleY)
		{
			// E.g. x 10, OffsetX 0, scaleFactor 2 and scaleX 1 give -(int)20.5 = -20.
			int tx = -(int)((x + OffsetX) * Stage2D.I.scaleFactor * scaleX + 0.5), ty = -(int)((y + OffsetY) * Stage2D.I.scaleFactor * scaleY + 0.5);
			if (_dirty || tx != matrix.m02 || ty != matrix.m12) {
				matrix.identity();
				matrix.compose(tx, ty, 1, 1, 0, 0);
				_dirty = false;
			}
			return matrix;
		}
	}
}
