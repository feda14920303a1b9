using System;

namespace Lantavex.Base
{
    public static class MathUtils
    {
        /// <summary>
        /// The time at the given fraction between from and to: 0.5 gives the middle.
        /// </summary>
        public static DateTime Lerp(DateTime from, DateTime to, float fraction) => from.AddTicks((long)((to - from).Ticks * (double)fraction));
    }

    public static class GenericMinMax
    {
        public static T Min<T>(T a, T b) where T : IComparable<T> => a.CompareTo(b) <= 0 ? a : b;
    }
}
