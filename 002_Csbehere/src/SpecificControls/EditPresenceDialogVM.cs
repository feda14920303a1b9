using Csbehere.Utils;
using MilaLio.Modules;
using System;

namespace Csbehere.SpecificControls
{
    public class EditPresenceDialogVM : EditPresenceDialogAbs
    {
        /// <summary>
        /// A new presence of the person around the given time.
        /// </summary>
        public EditPresenceDialogVM(int personid, DateTime start) : base(App.LoggedPersonId, personid, start) { }

        public EditPresenceDialogVM(concatenatedpresence presence) : base(App.LoggedPersonId, presence, false) { }

        public Array ValueTypes => Enum.GetValues(typeof(MilaLio.Modules.ValueType));
    }
}
