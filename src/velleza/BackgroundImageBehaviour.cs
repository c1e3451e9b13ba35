/*
 * Lets an Image turn off the stage's background clearing: each update, once the parent image has a
 * texture and full world opacity, ClearBackground becomes false.
 */
using velleza;
using velleza.behaviour;

namespace velleza {
    public class BackgroundImageBehaviour : Behaviour
    {
        private Image img;

        public override void init()
        {
            base.init();
            this.img = this.parent as Image;
        }

        public override bool update(float time)
        {
            if (img.calculatedTexture != null && img._worldAlpha >= 1f) {
                Stage2D.I.ClearBackground = false;
            }
            return true;
        }
    }
}
