namespace Lantavex.Entity
{
    /// <summary>
    /// An entity that makes a copy of itself registered in the given context.
    /// </summary>
    public interface IDuplicatable<C, T>
    {
        T Duplicate(C ctx);
    }
}
