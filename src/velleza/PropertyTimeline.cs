/*
 * Animates any float property through the Setter delegate, which receives the sprite and the
 * interpolated X value; Animation.Property and Animation.CreateTimeline supply the setter.
 */
using System;

namespace velleza {
    internal class PropertyTimeline : Timeline {
        private Action<Sprite2D, float> Setter;

        public PropertyTimeline(Animation animation, Action<Sprite2D, float> Setter) {
            this.animation = animation;
            this.Setter = Setter;
        }


        public override void Apply(Sprite2D sprite, float x1, float y1, float x2, float y2, float ratio) {
            Setter(sprite, Lerp(x1, x2, ratio));
        }
    }
}
