namespace velleza {
    //this one is special as it will simply play a sound when reaching the time
    internal class SoundTimeline : Timeline {
        public string sound = null;
        public bool multi = false;

        public SoundTimeline(Animation animation) {
            this.animation = animation;
        }

        public SoundTimeline(Animation animation,string sound,bool multi) {
            this.animation = animation;
            this.sound = sound;
            this.multi = multi;
        }

        // basically when reaching that time, play the sound
        public override bool Update(float time, Sprite2D sprite, AnimationTimelineIterator it) {
            if (time >= Frames[0].Time) {
                // The sound is skipped until 1000 has passed since ResumedAt, yet true is still
                // returned, so the sound is not played later.
                if (this.sound != null && Platform.RealTime - Platform.ResumedAt >= 1000) {
                    velleza.AudioManager.PlayEffect(this.sound, 1);
                }
                return true;
            }
            return false;
        }
    }
}
