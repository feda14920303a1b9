/*
 * Picks the item template by node kind: the hierarchical StructureTemplate for StructureNode and
 * ModuleTemplate for ModuleNode. Any other item, null included, throws ApplicationException.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Lantavex.UI.Desktop.MainWindow
{
	public class TreeItemTemplateSelector : DataTemplateSelector
	{
		public HierarchicalDataTemplate StructureTemplate { get; set; }
		public DataTemplate ModuleTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			switch (item)
			{
				case StructureNode _: return StructureTemplate;
				case ModuleNode _: return ModuleTemplate;
			}
			throw new ApplicationException("Invalid node!");
		}
	}
}
