namespace velleza {
    internal class ColorTimeline : Timeline {
        public ColorTimeline(Animation animation) {
            this.animation = animation;
        }

        public override void Apply(Sprite2D sprite, float x1, float y1, float x2, float y2, float ratio) {
            // interpolate RGBA colors; a key holds a colour's high 16 bits in X and its low 16 bits in Y (a float keeps 24 bits)
            uint c1 = ((uint)x1 << 16) | (uint)y1;
            uint c2 = ((uint)x2 << 16) | (uint)y2;
            uint R = (uint)(Lerp((c1 >> 24) & 0xFF, (c2 >> 24) & 0xFF, ratio));
            uint G = (uint)(Lerp((c1 >> 16) & 0xFF, (c2 >> 16) & 0xFF, ratio));
            uint B = (uint)(Lerp((c1 >> 8) & 0xFF, (c2 >> 8) & 0xFF, ratio));
            uint A = (uint)(Lerp((c1) & 0xFF, (c2) & 0xFF, ratio));
            sprite.Color = (R << 24) | (G << 16) | (B << 8) | A;
        }
    }
}
