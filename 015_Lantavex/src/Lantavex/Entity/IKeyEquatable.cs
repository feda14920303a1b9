using Lantavex.Base;

namespace Lantavex.Entity
{
    /// <summary>
    /// Adds no members; it only restates IComparableByKey under the Entity namespace.
    /// </summary>
    public interface IKeyEquatable<T> : IComparableByKey<T>
    {
    }
}
