/*
 * Animates the sprite's AnimAlpha from the X values of two keys, interpolated linearly; the Y
 * values are ignored.
 */
namespace velleza {
    internal class AnimAlphaTimeline : Timeline {
        public AnimAlphaTimeline(Animation animation) {
            this.animation = animation;
        }

        public override void Apply(Sprite2D sprite, float x1, float y1, float x2, float y2, float ratio) {
            sprite.AnimAlpha = Lerp(x1, x2, ratio);
        }
    }
}
