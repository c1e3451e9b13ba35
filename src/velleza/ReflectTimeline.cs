/*
 * Animates a member found by name through reflection: the public property if the type has one,
 * otherwise a public field. Apply writes the interpolated X value to whichever was found, and does
 * nothing if neither exists.
 */
using System;
using System.Reflection;

namespace velleza {
    internal class ReflectTimeline : Timeline {
        private PropertyInfo Property;
        private FieldInfo Field;

        public ReflectTimeline(Animation animation, Type type, string field) {
            this.animation = animation;
            this.Property = type.GetProperty(field);
            if (this.Property == null)
                Field = type.GetField(field);
        }

        public override void Apply(Sprite2D sprite, float x1, float y1, float x2, float y2, float ratio) {
            if (this.Property != null) {
                Property.SetValue(sprite, Lerp(x1, x2, ratio));
            } else if (this.Field != null) {
                Field.SetValue(sprite, Lerp(x1, x2, ratio));
            }
        }
    }
}
