using System;

namespace velleza {
    //this one is special as it will simply call something when reaching the time
    internal class CallTimeline : Timeline {
        private Action callback;

        public CallTimeline(Animation animation, Action callback) {
            this.animation = animation;
            this.callback = callback;
        }

        // basically when reaching that time, call callback
        public override bool Update(float time, Sprite2D sprite, AnimationTimelineIterator it) {
            // Needs at least one frame. Frames[0].Time is the trigger time, and true is returned
            // once it is reached.
            if (time>=Frames[0].Time) { 
                if(callback!=null) callback();
                return true;
            }
            return false;
        }
    }
}
