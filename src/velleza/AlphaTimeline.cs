/*
 * Animates the sprite's Alpha by linear interpolation between the X values of two keys.
 */
namespace velleza {
    internal class AlphaTimeline : Timeline {
        public AlphaTimeline(Animation animation) {
            this.animation = animation;
        }

        public override void Apply(Sprite2D sprite, float x1, float y1, float x2, float y2, float ratio) {
            sprite.Alpha = Lerp(x1, x2, ratio);
        }
    }
}
