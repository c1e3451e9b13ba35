/*
 * Stores a property name along with its keys, but its Apply leaves the sprite unchanged, so the
 * timeline affects only timing, duration and auto-show.
 */
namespace velleza {
    internal class Property1Timeline : Timeline {
        private string field;

        public Property1Timeline(Animation animation, string field) {
            this.animation = animation;
            this.field = field;
        }


        public override void Apply(Sprite2D sprite, float x1, float y1, float x2, float y2, float ratio) {
        }
    }
}
