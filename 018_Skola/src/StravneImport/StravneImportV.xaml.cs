/*
 * Code-behind that builds the XAML view, then binds it to a new StravneImportVM.
 */
using Csbehere.Modules;
using Lantavex.UI.Desktop;
using System.Windows.Controls;

namespace Skola.StravneImport {
	public partial class StravneImportV : UserControl {
		public StravneImportV() {
			InitializeComponent();
			DataContext = new StravneImportVM();
		}
	}
}
