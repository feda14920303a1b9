/*
 * Code-behind for the team detail view; it only initializes its XAML components.
 */
using System.Windows.Controls;
using Csbehere.Properties;
using CSBeHereEFModel;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.Teams
{
	public partial class TeamV : UserControlBase
	{
		public TeamV()
		{
			InitializeComponent();
		}
	}
}
