/*
 * Holds a module's busy state as a three-value enum and derives a boolean busy flag from it.
 * Changing the state also announces a change to the derived flag, so bindings on either stay
 * current.
 */
using System;
using System.Runtime;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using System.Windows;
using Lantavex.Base;

namespace Lantavex.UI.Desktop
{
    /// <summary>
    /// viewmodel for usermodule control to handle BUSY status of the module.
    /// </summary>
    public class UserModuleVM : VMBase
    {
        #region Enum
        public enum ModuleBusy
        {
            No,
            Yes,
            BackgroundOnly
        }
        #endregion
        #region PublicProperties
        /// <summary>
        /// Defaults to No, the first enum value, so a new instance reports not busy.
        /// </summary>
        UserModuleVM.ModuleBusy moduleBusyState;
        public UserModuleVM.ModuleBusy ModuleBusyState
        {
            get { return moduleBusyState; }
            set
            {
                // ModuleIsBusy has no backing field, so its notification is raised by hand when
                // SetProperty reports a change.
                if (SetProperty(ref moduleBusyState, value))
                {
                    RaisePropertyChanged(nameof(ModuleIsBusy));
                }
            }
        }
        public bool ModuleIsBusy
        {
            get
            {
                // Only No gives false; BackgroundOnly counts as busy, e.g. BackgroundOnly gives
                // true.
                return ModuleBusyState != ModuleBusy.No;
            }
        }
        #endregion
    }
}
