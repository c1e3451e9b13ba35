/*
 * Acts as a static pointer hub: dispatchPointer records the latest position, then calls each
 * registered listener in registration order with the action code (PointerDown, PointerMove,
 * PointerUp) and the coordinates. Registering the same delegate twice keeps one entry.
 */
using System;
using System.Collections.Generic;

namespace velleza {
    public static class Input
    {
        public const int PointerDown = 0;
        public const int PointerMove = 1;
        public const int PointerUp = 2;

        public static float pointerX { get; internal set; }
        public static float pointerY { get; internal set; }

        public static void addPointerListener(Action<int, float, float> listener) {
            if (!pointerListeners.Contains(listener)) {
                pointerListeners.Add(listener);
            }
        }

        public static void dispatchPointer(int action, float x, float y) {
            pointerX = x;
            pointerY = y;
            foreach (Action<int, float, float> handle in pointerListeners) {
                handle(action, x, y);
            }
        }

        private static List<Action<int, float, float>> pointerListeners = new List<Action<int, float, float>>();
   }
}
