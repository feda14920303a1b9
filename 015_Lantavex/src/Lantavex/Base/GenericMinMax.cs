using System;

namespace Lantavex.Base
{
    public static class GenericMinMax
    {
        public static T Min<T>(T a, T b) where T : IComparable<T> => a.CompareTo(b) <= 0 ? a : b;
    }
}
