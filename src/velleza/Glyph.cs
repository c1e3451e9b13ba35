/*
 * Describes one font glyph, namely its texture, width, advance and character code; getScaled makes
 * a resized copy.
 */
using System;

namespace velleza
{
    public class Glyph
    {
        public Texture2D texture;
        public int width;
        public int advance;
        public int code;
        public int leftSideBearing;
        public int nativeCode;

        public Glyph(Texture2D texture, int width, int advance, int code) {
            this.texture = texture;
            this.width = width;
            this.code = code;
            this.advance = advance;
            this.leftSideBearing = 0;
        }

        /// <summary>
        /// Clones the texture and rounds each scaled size and offset with MathF.Round, which rounds
        /// halves to even, e.g. advance 7 at scale 1.5 gives 10.5, which becomes 10. The copy's
        /// leftSideBearing is reset to 0 and nativeCode is not carried over.
        /// </summary>
        public Glyph getScaled(float scale) {
            Texture2D tex = texture.clone();
            tex.drawWidth = (int)MathF.Round(texture.drawWidth * scale);
            tex.drawHeight = (int)MathF.Round(texture.drawHeight * scale);
            tex.drawX = (int)MathF.Round(texture.drawX * scale);
            tex.drawY = (int)MathF.Round(texture.drawY * scale);
            tex.width = (int)MathF.Round(texture.width * scale);
            tex.height = (int)MathF.Round(texture.height * scale);

            return new Glyph(
                tex,
                (int)MathF.Round(this.width * scale),
                (int)MathF.Round(this.advance * scale),
                this.code
            );
        }
    }
}
