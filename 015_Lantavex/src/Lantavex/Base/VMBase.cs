using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lantavex.Base
{
    public abstract class VMBase : ObservableObject
    {
        /// <summary>
        /// CallerMemberName fills in the name when a property setter calls this with no argument.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string name = null)
        {
            OnPropertyChanged(name);
        }
    }
}
