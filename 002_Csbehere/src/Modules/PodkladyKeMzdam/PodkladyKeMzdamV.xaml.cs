/*
 * Registers a module under the key "ReportForWages" at a tree position with simple access. Its
 * view sets the report viewer's title to the module's label and loads the report definition from
 * embedded resource bytes.
 */
using System.IO;
using System.Windows.Controls;
using Lantavex.UI.Generic;
using Csbehere.Properties;
using MilaLio.Resources;
using Microsoft.Reporting.WinForms;

namespace Csbehere.Modules.PodkladyKeMzdam
{

	class PodkladyKeMzdamModuleInfo : Lantavex.UI.Desktop.ModuleInfoAttribute
	{
		public PodkladyKeMzdamModuleInfo() : base(
			"ReportForWages", TreePositions.Vyhodnoceni.Vykazy, Labels.PodkladyKeMzdam, AccessLevelNames.Simple) { }
	}

	[PodkladyKeMzdamModuleInfo]
	public partial class PodkladyKeMzdamV : UserControl
	{
		public PodkladyKeMzdamV()
		{
			InitializeComponent();
			_reportViewer.LocalReport.DisplayName = Labels.PodkladyKeMzdam;
			_reportViewer.LocalReport.LoadReportDefinition(new MemoryStream(Reports.PodkladyKeMzdam));
		}
	}
}
