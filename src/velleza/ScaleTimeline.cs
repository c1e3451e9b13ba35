/*
 * Animates ScaleX from the keys' X values and ScaleY from their Y values, each interpolated
 * separately.
 */
namespace velleza {
    internal class ScaleTimeline : Timeline {
        public ScaleTimeline(Animation animation) {
            this.animation = animation;
        }

        public override void Apply(Sprite2D sprite, float x1, float y1, float x2, float y2, float ratio) {
            sprite.ScaleX = Lerp(x1, x2, ratio);
            sprite.ScaleY = Lerp(y1, y2, ratio);
        }
    }
}
