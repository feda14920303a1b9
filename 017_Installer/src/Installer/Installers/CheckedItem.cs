/*
 * Pairs an IItem with a check flag for list display; Text and Id are copied from the item once, at
 * construction.
 */
namespace Installer.Installers
{
    class CheckedItem
    {
        public IItem Item;
        public string Text { get; set; }
        public int Id { get; set; }

        public bool IsChecked { get; set; }

        public CheckedItem(IItem item, bool isChecked)
        {
            Text = item.Text();
            Id = item.Id();
            Item = item;
            IsChecked = isChecked;
        }
    }
}
