// Stands in for ExtensionLibrary of the maker's utility library "Cother": the members the game calls.
using System;
using Microsoft.Xna.Framework;

namespace Cother
{
    public static class ExtensionLibrary
    {
        public static int Clamp(int value, int min, int max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        public static bool ApproximatelyEqual(this float value, float other)
        {
            return Math.Abs(value - other) < 0.001f;
        }

        public static Color Alpha(this Color color, int alpha)
        {
            return Color.FromNonPremultiplied(color.R, color.G, color.B, alpha);
        }
    }
}
