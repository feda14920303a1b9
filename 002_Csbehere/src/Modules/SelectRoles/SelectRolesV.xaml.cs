/*
 * Code-behind for a user control that only initializes its XAML components.
 */
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.Modules.SelectRoles
{
	public partial class SelectRolesV : UserControl
	{
		public SelectRolesV()
		{
			InitializeComponent();
		}
	}
}
