using Lantavex.UI.Desktop;
using Csbehere.Utils;
using Csbehere.Utils.Custom;
using System.Windows;
using System.Windows.Controls;
using CSBeHereEFModel;
using Csbehere.Modules.DayChoice;
using Csbehere.Modules.PersonPresence;
using Lantavex.UI.Generic;
using System.Windows.Threading;
using MilaLio.MinistationsConnection;
using static BCR.RCB_API;
using Csbehere.Modules.PersonRecord;
using CSEntity;
using Csbehere.SpecificControls;
using CPF.Base;
using CSGenericUI;
using System.Timers;
using CSBeHereEFModel.Custom;
using Csbehere.CommonControls;
using Csbehere.Modules.Reports;
using DataGridExtensions;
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
			// Each view instance gets its own view model, which starts loading items in its
			// constructor.
			DataContext = new AuthenticationsVMNew();
		}
	}

	class AuthenticationsModuleInfo : ModuleInfoAttribute
	{
		/// <summary>
		/// This registers the passages overview under its module key in the overviews tree. It
		/// allows full and read-only access levels.
		/// </summary>
		public AuthenticationsModuleInfo() : base("Authentications", TreePositions.Vyhodnoceni.Prehledy, Properties.Labels.Pruchody, AccessLevelNames.FullAndReadOnly) { }
	}
}
