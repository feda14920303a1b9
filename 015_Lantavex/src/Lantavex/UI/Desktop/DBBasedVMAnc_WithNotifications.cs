using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Runtime.CompilerServices;

namespace Lantavex.UI.Desktop
{
    /// <summary>
    /// A database editor whose own properties notify their changes to the view.
    /// </summary>
    public abstract class DBBasedVMAnc_WithNotifications<CtxClass> : DBBasedVMAnc<CtxClass>, INotifyPropertyChanged where CtxClass : DbContext, Entity.ISaveExceptionClassifier, new()
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Returns false and raises nothing when the value equals the current one under the type's
        /// default comparer. Otherwise it stores the value and then notifies.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            // The field is stored before the event fires, so handlers read the new value.
            field = value;
            RaisePropertyChanged(name);
            return true;
        }
    }
}
