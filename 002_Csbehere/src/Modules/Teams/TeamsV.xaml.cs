using System.Windows;
using System.Windows.Controls;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.Teams
{
	class TeamsModuleInfo : ModuleInfoAttribute
	{
		public TeamsModuleInfo() :
			base("Teams", TreePositions.BazovaData.Lide, (string)Application.Current.FindResource("Label_teams"), AccessLevelNames.FullAndReadOnly, null)
		{ }
	}

	[TeamsModuleInfo]
	public partial class TeamsV : UserControl
	{
		public TeamsV()
		{
			InitializeComponent();
			DataContext = new TeamsVM(maingrid);
		}
	}
}
