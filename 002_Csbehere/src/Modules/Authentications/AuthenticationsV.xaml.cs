/*
 * Code-behind for the authentications module, registered under the overview tree position with the
 * FullAndReadOnly access level. The constructor creates the view model and gives the grid's item
 * view the view model's person, device and state predicate. Only after that does it set the view
 * model as DataContext.
 */
using Lantavex.UI.Desktop;
using Csbehere.Utils;
using System.Windows;
using System.Windows.Controls;
using CSBeHereEFModel;
using Lantavex.UI.Generic;
using System.Windows.Threading;
using MilaLio.MinistationsConnection;
using Csbehere.SpecificControls;
using System.Timers;
using CSBeHereEFModel.Custom;
using Csbehere.CommonControls;
using Csbehere.Dialogs;
using Z.EntityFramework.Plus;

namespace Csbehere.Modules.Authentications
{
	[AuthenticationsModuleInfo]
	public partial class AuthenticationsV : UserModule
	{
		public AuthenticationsV()
		{
			InitializeComponent();
			var vm = new AuthenticationsVMNew();
			Grid.Items.Filter = vm.FilterPeopleAndDevice;
			DataContext = vm;
		}
	}

	class AuthenticationsModuleInfo : ModuleInfoAttribute
	{
		public AuthenticationsModuleInfo() : base("Authentications", TreePositions.Vyhodnoceni.Prehledy, Properties.Labels.Pruchody, AccessLevelNames.FullAndReadOnly) { }
	}
}
