/*
 * Builds the module navigation tree from pairs of a type and its ModuleInfoAttribute. Each
 * module's TreePos lists the structure nodes above it, and the module sits at the depth equal to
 * that list's length. TreeViewModel walks the tree children first, so every structure node gets
 * its children's results; this drives visibility filtering and highlighting of the active module's
 * type. Making a node visible, or expanding a structure, also applies to its ancestors. Module
 * nodes open documents through DocumentManager.
 */
using Lantavex.Base;
using Lantavex.UI.Generic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Lantavex.UI.Desktop.MainWindow
{
	public class TreeNode : VMBase
	{
		public string Title { get; }

		public ImageSource DrawingImage { get; }

		bool _isHighlighted = false;
		public bool IsHighlighted
		{
			get => _isHighlighted;
			set => SetProperty(ref _isHighlighted, value);
		}

		bool _isSelected = false;
		public bool IsSelected
		{
			get => _isSelected;
			set => SetProperty(ref _isSelected, value);
		}

		Visibility _AccessLevel;
		public Visibility Visibility
		{
			get
			{
				return _AccessLevel;
			}
			set
			{
				// Becoming Visible makes the parent visible too, recursively up to the root;
				// collapsing a node leaves its parent unchanged.
				if (SetProperty(ref _AccessLevel, value) && _AccessLevel == Visibility.Visible && ParentNode != null)
				{
					ParentNode.Visibility = Visibility.Visible;
				}
			}
		}

		public StructureNode ParentNode { get; }

		public TreeNode(string title, ImageSource imgs, StructureNode parentNode)
		{
			Title = title;
			DrawingImage = imgs;
			ParentNode = parentNode;
		}
	}

	public class ModuleNode : TreeNode
	{
		public Type classtype { get; }
		public string Identifier { get; }

		public ModuleNode(Type aclasstype, string name, string title, StructureNode parentNode) : base(title, null, parentNode)
		{
			classtype = aclasstype;
			Identifier = name;
		}

		/// <summary>
		/// Each read creates a new command. This one reuses an existing document for the type,
		/// while OpenNewModuleCommand always creates one.
		/// </summary>
		public ICommand OpenModuleCommand => new RelayCommand(() => DocumentManager.FindOrCreateDocument_DDC(classtype));

		public ICommand OpenNewModuleCommand => new RelayCommand(() => DocumentManager.CreateDocument_DDC(classtype));
	}

	public class StructureNode : TreeNode
	{
		public List<TreeNode> ChildList { get; }
		bool _isExpanded = false;
		public bool IsExpanded
		{
			get => _isExpanded;
			set
			{
				// Expanding a node expands all its ancestors; collapsing does not propagate.
				if (SetProperty(ref _isExpanded, value) && _isExpanded && ParentNode != null)
				{
					ParentNode.IsExpanded = true;
				}
			}
		}

		public StructureNode(string title, ImageSource imgs, StructureNode parentNode) : base(title, imgs, parentNode)
		{
			ChildList = new List<TreeNode>();
		}
	}

	public class TreeViewModel
	{
		public IReadOnlyCollection<TreeNode> RootModules { get; }

		public TreeViewModel(IEnumerable<(Type type, ModuleInfoAttribute info)> modules)
		{
			// ToList runs the deferred build query once, so RootModules holds one fixed set of
			// nodes; only top-level structures start expanded.
			var l = BuildNodes(null, modules, 0).ToList();

			foreach (StructureNode sn in l.OfType<StructureNode>())
				sn.IsExpanded = true;

			RootModules = new ReadOnlyCollection<TreeNode>(l);
		}

		private void ForEach<T>(Func<StructureNode, List<T>, T> structureact, Func<ModuleNode, T> moduleact)
		{
			VisitNodes(RootModules, structureact, moduleact);
		}

		/// <summary>
		/// Adapts plain actions to the result-returning walk by returning a placeholder true for
		/// each node.
		/// </summary>
		private void ForEach(Action<StructureNode> structureact, Action<ModuleNode> moduleact)
		{
			ForEach(
				(sn, _) => { structureact(sn); return true; },
				mn => { moduleact(mn); return true; });
		}

		public void ExpandAll()
		{
			ForEach(
				sn => sn.IsExpanded = true,
				_ => { });
		}

		public void CollapseAll()
		{
			ForEach(
				sn => sn.IsExpanded = false,
				_ => { });
		}

		/// <summary>
		/// A module is visible when the set is null or contains its Identifier; a structure is
		/// visible when any child is. Example: a structure holding A and B with set {B} gives A
		/// collapsed, B visible and the structure visible. A structure with no children is
		/// collapsed.
		/// </summary>
		public void MakeModulesVisible(HashSet<string> visiblemodules)
		{
			ForEach(
				(sn, childrenstates) => ApplyVisibility(sn, childrenstates.Any(cs => cs)),
				mn => ApplyVisibility(mn, visiblemodules == null || visiblemodules.Contains(mn.Identifier)));
		}

		/// <summary>
		/// A module is highlighted when its type equals the argument, and a structure when any
		/// descendant is highlighted.
		/// </summary>
		public void HighlightModule(Type moduleName)
		{
			ForEach(
				(m, childrenstates) => m.IsHighlighted = childrenstates.Any(cs => cs),
				m => m.IsHighlighted = m.classtype == moduleName);
		}

		/// <summary>
		/// Entries with a TreePos longer than level are grouped by TreePos[level], and each group
		/// becomes a StructureNode whose children are built at level + 1. Entries whose TreePos
		/// length equals level become modules here, listed after the structures. Example: TreePos
		/// [X, Y] gives structure X, then Y under it, then the module under Y. A structure's image
		/// comes from application resources when ImageKey is set.
		/// </summary>
		internal static IEnumerable<TreeNode> BuildNodes(StructureNode parent, IEnumerable<(Type type, ModuleInfoAttribute info)> types, int level)
		{
			var structures =

				from t in types where t.info.TreePos.Length != level
				group t by t.info.TreePos[level] into g

				let name = g.Key.Title

				let image = g.Key.ImageKey == null ?
					null :
					((ImageSource)System.Windows.Application.Current.FindResource(g.Key.ImageKey) ?? throw new ApplicationException($"resource {g.Key.ImageKey} not found!"))

				let stn = new StructureNode(name, image, parent)
				let newlevel = level + 1

				select AddChildren(stn, g, newlevel);

			var modules = from t in types
						  where t.info.TreePos.Length == level
						  select new ModuleNode(t.type, t.info.ModuleName, ModuleCaptionHelper.GetModuleCaption(t.type), parent);

			return structures.Cast<TreeNode>().Concat(modules);
		}

		#region helpers

		private static StructureNode AddChildren(StructureNode stn, IEnumerable<(Type type, ModuleInfoAttribute info)> types, int level)
		{
			stn.ChildList.AddRange(BuildNodes(stn, types, level));
			return stn;
		}

		/// <summary>
		/// Post-order walk that returns one result per node, in sibling order. A module without an
		/// Identifier throws, as does any node type other than StructureNode or ModuleNode.
		/// </summary>
		private static List<T> VisitNodes<T>(IEnumerable<TreeNode> modules, Func<StructureNode, List<T>, T> structureact, Func<ModuleNode, T> moduleact)
		{
			var result = new List<T>();

			foreach (TreeNode v in modules)
			{
				switch (v)
				{
					case StructureNode sn:
						{
							var subits = VisitNodes(sn.ChildList, structureact, moduleact);

							result.Add(structureact(sn, subits));
							break;
						}

					case ModuleNode mn:
						{
							if (string.IsNullOrEmpty(mn.Identifier)) throw new InvalidOperationException("Module node without ID?!");

							result.Add(moduleact(mn));

							break;
						}

					default: throw new Exception("Unexpected node type!");
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the state it applied, so a parent can compute Any over its children's results.
		/// </summary>
		internal static bool ApplyVisibility(TreeNode tn, bool newstate)
		{
			tn.Visibility = newstate ? Visibility.Visible : Visibility.Collapsed;
			return newstate;
		}

		#endregion
	}
}
