/*
 * Animates a UISprite's Width from the keys' X values; sprites that are not a UISprite are left
 * unchanged.
 */
namespace velleza {
    internal class WidthTimeline : Timeline {
        public WidthTimeline(Animation animation) {
            this.animation = animation;
        }

        public override void Apply(Sprite2D sprite, float x1, float y1, float x2, float y2, float ratio) {
            UISprite uisprite = sprite as UISprite;
            if (uisprite != null) {
                uisprite.Width = Lerp(x1, x2, ratio);
            }
        }
    }
}
