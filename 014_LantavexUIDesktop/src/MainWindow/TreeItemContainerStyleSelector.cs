/*
 * Picks the container style by node kind: StructureStyle for StructureNode, ModuleStyle for
 * ModuleNode. Any other item, including null, throws ApplicationException.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lantavex.UI.Desktop.MainWindow
{
	public class TreeItemContainerStyleSelector : StyleSelector
	{
		public Style StructureStyle { get; set; }
		public Style ModuleStyle { get; set; }

		public override Style SelectStyle(object item, DependencyObject container)
		{
			switch (item)
			{
				case StructureNode _: return StructureStyle;
				case ModuleNode _: return ModuleStyle;
			}
			throw new ApplicationException("Invalid item");
		}
	}
}
