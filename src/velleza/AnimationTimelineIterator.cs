/*
 * Holds one timeline's playback state for a running animation: the current key index, the two
 * resolved frames and completion. Next links a behaviour's chain and also the static free list
 * CACHE that Get pops from.
 */
using System;

namespace velleza {
    public class AnimationTimelineIterator {
        public Timeline Timeline;
        public int Index;
        public AnimationFrame Frame1;
        public AnimationFrame Frame2;
        public bool Completed = false;
        public AnimationTimelineIterator Next;

        internal static AnimationTimelineIterator CACHE;
        public static AnimationTimelineIterator Get() {
            AnimationTimelineIterator it = CACHE;
            if(it!=null) {
                CACHE = CACHE.Next;
                it.Next = null;
            } else {
                it = new AnimationTimelineIterator();
            }
            return it;
        }

    }
}
