/*
 * Base for deleting list items from storage: subclasses do the removal and may veto it through
 * DeleteCheck.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lantavex.UI.Desktop;

public abstract class OverviewDeletor<ItemClass>
{
    public abstract void RemoveItemsFromStorage(List<ItemClass> items);

    public virtual bool DeleteCheck(IEnumerable<ItemClass> items) { return true; }

    public virtual bool CanDelete(IEnumerable<ItemClass> items,IEnumerable<short> accesslevels)
    {
        // For example, two items with levels {0, 1} allow deletion, while no items, or levels {2},
        // do not.
        return items.Any() && accesslevels.Contains((short)1);
    }

}
