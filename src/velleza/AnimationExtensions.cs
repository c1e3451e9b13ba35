/*
 * Shortcut fades that build and play a two-key animation on the sprite. The start value is set at
 * once so the sprite holds it through the delay; example: duration 500 and delay 200 give keys at
 * 200 and 700.
 */
using static velleza.Asset;

namespace velleza {
    public static class AnimationExtensions {

        public static void FadeIn(this Sprite2D sprite, float duration=500, float delay=0) {
            sprite.Alpha = 0;
            new Animation().Alpha().Key1(delay,0).Key1(duration+delay, 1).End().Play(sprite);
        }

        public static void FadeOut(this Sprite2D sprite, float duration = 500, float delay = 0) {
            sprite.Alpha = 1;
            new Animation().Alpha().Key1(delay, 1).Key1(duration+delay, 0).End().Play(sprite);
        }

        public static void AnimFadeIn(this Sprite2D sprite, float duration = 500, float delay = 0) {
            sprite.AnimAlpha = -1;
            new Animation().AnimAlpha().Key1(delay,-1).Key1(delay+duration,0).End().Play(sprite);
        }

    }
}
