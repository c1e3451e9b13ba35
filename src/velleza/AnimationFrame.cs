using System;

namespace velleza {
    /// <summary>
    /// One keyframe: a time plus up to two values, X and Y.
    /// </summary>
    public class AnimationFrame {
        public float Time;
        public float X;
        public float Y;
        public float CX;
        public float CY;
        public Func<float, float> Easing;
        public string TargetName; // if not null, X and Y will be adjusted to match target name coordinates
        public bool IsBezier;
    }
}
