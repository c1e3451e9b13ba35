/*
 * Integer codes for blend modes: OPAQUE is -1, and NORMAL through OVERLAY run from 0 to 4.
 */
namespace velleza {
    class BlendMode {
        // predefined blendmodes
        public const int OPAQUE = -1;
        public const int NORMAL = 0;
        public const int ADD = 1;
        public const int MULTIPLY = 2;
        public const int SCREEN = 3;
        public const int OVERLAY = 4;

    }

}
