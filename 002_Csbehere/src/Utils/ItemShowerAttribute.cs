using System;

namespace Csbehere.Utils
{
    /// <summary>
    /// Marks a list view as the one that shows items of the given entity type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ItemShowerAttribute : Attribute
    {
        public ItemShowerAttribute(Type itemType) => ItemType = itemType;

        public Type ItemType { get; }
    }
}
