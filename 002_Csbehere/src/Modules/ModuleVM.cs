/*
 * Binds the generic database view-model bases to CsbehereDbContext, with and without
 * notifications.
 */
using Lantavex.UI.Desktop;
using CSBeHereEFModel;
using Lantavex.UI.Generic;
using System.Runtime.CompilerServices;

namespace Csbehere.Modules {
	public abstract class DBBasedVM : DBBasedVMAnc<CsbehereDbContext> { }
	public abstract class DBBasedVM_WithNotifications : DBBasedVMAnc_WithNotifications<CsbehereDbContext> { }

}
