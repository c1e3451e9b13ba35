/*
 * Draws an image as a nine-slice grid: the corners keep their size while the middle row and column
 * stretch to fill Width and Height. InvalidateContent re-reads the slice textures from
 * texture.GetScale9 when the grid string or the texture changes. When the size differs from the
 * last laid-out one, resize places up to nine quads. Draw re-projects those quads only when the
 * model matrix version changes and submits them in one call. The quad array comes from QuadCache
 * and is returned in Dispose.
 */
using System;
using velleza.geom;

namespace velleza {
    class Image9 : Image
    {
        public string Scale9Grid {
            set {
                if (value != _scale9Grid) {
                    _scale9Grid = value;
                    _partDirty = true;
                    // Zeroing the remembered size forces resize on the next InvalidateContent even
                    // if Width and Height have not changed.
                    _myWidth = _myHeight = 0f;
                    MarkContentInvalid();
                }
            }
        }

        public override void Dispose() {
            base.Dispose();
            _info = null;
            QuadCache.Release(_quads);
            _quads = null;
        }

        private bool _partDirty;
        /// <summary>
        /// The size the current quads were laid out for; InvalidateContent compares it with _Width
        /// and _Height to skip the relayout.
        /// </summary>
        private float _myWidth;
        private float _myHeight;
        private Scale9Info _info;
        private Texture2D _oldTexture;
        private Quad[] _quads;
        private int _quadCount;
        private int _matrixVersion;

        private string _scale9Grid;

        private void updateParts() {
            if (_scale9Grid != null && texture != null) {
                _info = texture.GetScale9(_scale9Grid);
                _partDirty = false;
            } else {
                _info = null;
            }
            _myWidth = _myHeight = 0f;
            // Remembering the texture lets InvalidateContent notice a swapped texture and rebuild
            // the parts.
            _oldTexture = texture;
        }

        private void resize() {
            // Without grid info this returns before recording the size, so resize is tried again
            // on every invalidation.
            if (_info == null)
                return;
            var grid = _info.Grid;
            var parts = _info.Parts;
            // The middle column width is Width minus the left column (grid.x) minus the right
            // column (texture width past the grid, clamped at 0). E.g. a 30-wide texture with grid
            // x 10 and width 10 at Width 100 gives 100 - (10 + 10) = 80.
            var gridWidth = (int)(Width - (grid.x + System.Math.Max(0f, texture.width - (grid.x + grid.width))));
            var gridHeight = (int)(Height - (grid.y + System.Math.Max(0f, texture.height - (grid.y + grid.height))));
            if (_quads == null) {
                _quads = QuadCache.Get(9);
            }
            int ix = 0;
            _quadCount = 0;
            // Walks the grid column by column while parts are stored row-major (index y*3+x). A
            // missing part is skipped without advancing the position. The next column starts at
            // the widest right edge of this one.
            for (int x = 0; x < 3; x++) {
                int iy = 0;
                int xm = ix;
                for (int y = 0; y < 3; y++) {
                    int i = y * 3 + x;
                    var tex = parts[i];
                    if (tex != null) {
                        int w = x == 1 ? gridWidth : tex.drawWidth;
                        int h = y == 1 ? gridHeight : tex.drawHeight;
                        _quads[_quadCount].SetTexture(tex);
                        _quads[_quadCount].SetSize(ix, iy, w, h);
                        _quadCount++;
                        xm = Mathf.Max(xm, ix + w);
                        iy += h;
                    }
                }
                ix = xm;
            }
            _myWidth = _Width;
            _myHeight = _Height;
            _matrixVersion = -1;
        }

        public override void InvalidateContent() {
            base.InvalidateContent();
            if (_oldTexture != texture) {
                _partDirty = true;
            }
            if (_partDirty) {
                updateParts();
            }
            if (_myWidth != _Width || _myHeight != _Height) {
                resize();
            }
        }

        public override void Draw() {
            if (texture != null && _quadCount > 0) {
                Matrix2D m = Render2D.getModelMatrix();
                if (m.CacheVersion != _matrixVersion) {
                    for (int i = 0; i < _quadCount; i++) {
                        _quads[i].UpdateCache(m);
                    }
                    _matrixVersion = m.CacheVersion;
                }
                Render2D.setBlendMode(BlendMode);
                Render2D.beginQuad(texture.handle, Color, 1f, 0);
                Render2D.DrawQuads(_quads, _quadCount);
            }
        }
    }
}
