// Replacement for a third-party Unity UI library: the easing curves (t in 0..1 maps to 0..1) passed to its animations.
using System;

namespace Easing
{
    public static class Linear
    {
        public static float easeIn(float t) { return t; }
        public static float easeOut(float t) { return t; }
        public static float easeInOut(float t) { return t; }
    }

    public static class Sinusoidal
    {
        public static float easeIn(float t) { return 1f - (float)Math.Cos(t * Math.PI / 2); }
        public static float easeInOut(float t) { return 0.5f * (1f - (float)Math.Cos(t * Math.PI)); }
    }
}
