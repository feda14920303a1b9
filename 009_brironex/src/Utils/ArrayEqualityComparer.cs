using ImportExportLib;

namespace Commoncs.Utils
{
    /// <summary>
    /// Arrays equal by their elements (serial numbers as dictionary keys).
    /// </summary>
    public class ArrayEqualityComparer<T> : Import.EnumerableComparer<T>
    {
    }
}
