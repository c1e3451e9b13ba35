/*
 * Animates AnimScaleX from the keys' X values and AnimScaleY from their Y values, each
 * interpolated with the eased ratio.
 */
namespace velleza {
    internal class AnimScaleTimeline : Timeline {
        public AnimScaleTimeline(Animation animation) {
            this.animation = animation;
        }

        public override void Apply(Sprite2D sprite, float x1, float y1, float x2, float y2, float ratio) {
            sprite.AnimScaleX = Lerp(x1, x2, ratio);
            sprite.AnimScaleY = Lerp(y1, y2, ratio);
        }
    }
}
