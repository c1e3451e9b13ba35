/*
 * Moves the sprite with SetPosition to the interpolation of the two keys' X and Y values.
 */
namespace velleza {
    internal class PositionTimeline : Timeline {
        public PositionTimeline(Animation animation) {
            this.animation = animation;
        }

        public override void Apply(Sprite2D sprite, float x1, float y1, float x2, float y2, float ratio) {
            sprite.SetPosition(Lerp(x1, x2, ratio), Lerp(y1, y2, ratio));
        }
    }
}
