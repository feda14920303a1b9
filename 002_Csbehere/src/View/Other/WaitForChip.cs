using Csbehere.Dialogs.EnterPersonKey;
using CSBeHereEFModel;

namespace Csbehere.View.Other
{
    /// <summary>
    /// Waits for a chip from the desk reader, which types the chip's code into the key dialog as a keyboard does.
    /// </summary>
    public class WaitForChip : EnterPersonKey
    {
        readonly EnterPersonKeyVM vm = new EnterPersonKeyVM();

        public WaitForChip()
        {
            Title = "Přiložte čip ke čtečce";
            DataContext = vm;
        }

        public KeyTechId KeyTechId => vm.GetKeyTechId();

        public byte[] BinaryData => vm.GetBinaryData();
    }
}
