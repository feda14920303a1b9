using System.ComponentModel;

namespace Csbehere.Modules.CommonUI
{
    public static class CollectionViewExtensions
    {
        /// <summary>
        /// Drops a pending edit or addition of a grid row, so that the collection can change.
        /// </summary>
        public static void CancelEdit(this ICollectionView view)
        {
            if (view is IEditableCollectionView ev)
            {
                if (ev.IsAddingNew)
                    ev.CancelNew();
                if (ev.IsEditingItem && ev.CanCancelEdit)
                    ev.CancelEdit();
            }
        }
    }
}
