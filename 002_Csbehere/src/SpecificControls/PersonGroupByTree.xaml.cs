/*
 * Shows persons as a checkable tree, grouped by a chosen grouping or flat, and optionally under
 * one expanded root node. PersonGroupByTreeVM holds the settings: it restores saved flags, the
 * grouping index and the checked-person list for the logged person, and its command writes them
 * back. When a ViewModel is assigned, the control loads the selectable persons, lets the ViewModel
 * check them all if nothing was restored, and then binds grouping and filters. Every change to
 * those bindings rebuilds the tree. Each rebuild filters, groups, creates nodes and then drops
 * checked persons that no longer have a leaf.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Linq.Expressions;
using CSBeHereEFModel;
using System.Collections;
using Csbehere.CommonControls;
using MilaLio.Utils;
using Image = System.Windows.Controls.Image;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Specialized;
using MilaLio.SpecificControls;
using Lantavex.Base;
using CSBeHereEFPlus;
using Lantavex.UI.Generic;

namespace Csbehere.SpecificControls
{
	/// <summary>
	/// Group node; name is the group's display label.
	/// </summary>
	class StructureNode : TreeNode
	{
		public string name { get; set; }
	}

	class PersonNode : LeafNode<person>
	{
		public string name
		{
			// A null data leaf stands for "no person" and exists only when AllowsNull is set.
			get => data != null
				? data.lastnamefirstname + (data.nick.IsNullOrEmpty() ? "" : " (" + data.nick + ")")
				: Properties.Labels.Anonymni;
		}
	}

	class GroupedLevelTemplateSelector : DataTemplateSelector
	{
		public DataTemplate StructureTemplate { get; set; }
		public DataTemplate PersonTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if(item is StructureNode)
				return StructureTemplate;
			if(item is PersonNode)
				return PersonTemplate;
			// Only the two node kinds built by CreateTree are expected, so anything else is an
			// error.
			throw new ApplicationException("Invalid node!");
		}
	}

    /// <summary>
    /// Interaction logic for PersonGroupByTree.xaml
    /// </summary>
    public partial class PersonGroupByTree : CheckBoxTree<person>
    {
		public PersonGroupByTree()
		{
			InitializeComponent();
			// A tree bound without a ViewModel is built when first shown, with its bound grouping
			// and filters, unless a change callback has built it already.
			Loaded += (s, e) =>
			{
				if(ViewModel == null && tree.ItemsSource == null)
					CreateTree();
			};
		}

		public PersonGroupByTreeVM ViewModel
		{
			get => (PersonGroupByTreeVM)GetValue(ViewModelProperty);
			set => SetValue(ViewModelProperty, value);
		}
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register("ViewModel",
				typeof(PersonGroupByTreeVM), typeof(PersonGroupByTree),
				new FrameworkPropertyMetadata(ViewModelChanged));
		/// <summary>
		/// Assumes a non-null new value. Selectable persons must be loaded before
		/// PeopleListCreated, which may check all of them. The bindings are set last, and each one
		/// can rebuild the tree through its change callback, so by then the list exists; the tree is
		/// built once more at the end for bindings that changed nothing.
		/// </summary>
		private static void ViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var c = (PersonGroupByTree)d;
			var vm = (PersonGroupByTreeVM)e.NewValue;
			c.ShowCheckBoxes = vm.IsCheckable;
			c.FillSelectablePersons(vm);
			vm.PeopleListCreated(c.SelectablePersons);
			c.SetBinding(GroupingIndexProperty, new Binding
			{
				Source = vm,
				Path = new PropertyPath(nameof(PersonGroupByTreeVM.GroupingIndex)),
			});
			c.SetBinding(WithDutyOnlyProperty, new Binding
			{
				Source = vm,
				Path = new PropertyPath(nameof(PersonGroupByTreeVM.WithDutyOnly)),
			});
			c.SetBinding(PresentOnlyProperty, new Binding
			{
				Source = vm,
				Path = new PropertyPath(nameof(PersonGroupByTreeVM.PresentOnly)),
			});
			c.SetBinding(CheckedItemsProperty, new Binding
			{
				Source = vm,
				Path = new PropertyPath(nameof(PersonGroupByTreeVM.CheckedPeople)),
			});
			c.CreateTree();
		}
		public int GroupingIndex
		{
			get => (int)GetValue(GroupingIndexProperty);
			set => SetValue(GroupingIndexProperty, value);
		}
		/// <summary>
		/// The ViewModel raises no change notifications, so the control reads these values once at
		/// binding time, and the two-way default writes user changes back into the ViewModel, where
		/// SaveCheckboxesCommand picks them up.
		/// </summary>
		public static readonly DependencyProperty GroupingIndexProperty =
			DependencyProperty.Register("GroupingIndex",
				typeof(int), typeof(PersonGroupByTree),
				new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, GroupingIndexChanged));
		private static void GroupingIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
			((PersonGroupByTree)d).CreateTree();

		public bool WithDutyOnly
		{
			get => (bool)GetValue(WithDutyOnlyProperty);
			set => SetValue(WithDutyOnlyProperty, value);
		}
		public static readonly DependencyProperty WithDutyOnlyProperty =
			DependencyProperty.Register("WithDutyOnly",
				typeof(bool), typeof(PersonGroupByTree),
				new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, WithDutyOnlyChanged));
		private static void WithDutyOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
			((PersonGroupByTree)d).CreateTree();

		public bool PresentOnly
		{
			get => (bool)GetValue(PresentOnlyProperty);
			set => SetValue(PresentOnlyProperty, value);
		}
		public static readonly DependencyProperty PresentOnlyProperty =
			DependencyProperty.Register("PresentOnly",
				typeof(bool), typeof(PersonGroupByTree),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PresentOnlyChanged));
		private static void PresentOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
			((PersonGroupByTree)d).CreateTree();

		public bool AllowsNull
		{
			get => (bool)GetValue(AllowsNullProperty);
			set => SetValue(AllowsNullProperty, value);
		}
		/// <summary>
		/// Has no change callback; it is read only when the tree is built, so it must be set before
		/// building.
		/// </summary>
		public static readonly DependencyProperty AllowsNullProperty =
			DependencyProperty.Register("AllowsNull",
				typeof(bool), typeof(PersonGroupByTree), new PropertyMetadata(false));

		public bool ShowCheckBoxes
		{
			get => (bool)GetValue(ShowCheckBoxesProperty);
			set => SetValue(ShowCheckBoxesProperty, value);
		}
		public static readonly DependencyProperty ShowCheckBoxesProperty =
			DependencyProperty.Register("ShowCheckBoxes",
				typeof(bool), typeof(PersonGroupByTree), new PropertyMetadata(true));

		/// <summary>
		/// Null until a ViewModel is assigned; while null, CreateTree offers everyone the logged
		/// person sees.
		/// </summary>
		List<person> SelectablePersons;
		private void FillSelectablePersons(PersonGroupByTreeVM vm)
		{
			// A null FilterLabelGroup or FilterOrgStruct means no narrowing on that side.
			SelectablePersons = PersonGroupByTreeBase.GetSelectablePersons(App.LoggedPersonId, vm.SelectablePeopleFilter)
				.Where(p => (vm.FilterLabelGroup == null || vm.FilterLabelGroup(p.persongroup)) && (vm.FilterOrgStruct == null || vm.FilterOrgStruct(p.team)))
				.ToList();
		}
		protected override void CreateTree()
		{
			var filteredpersons = PersonGroupByTreeBase.FilterPersons(App.LoggedPersonId, SelectablePersons, WithDutyOnly, PresentOnly);
			// Without a ViewModel only the two default groupings exist, so GroupingIndex must be 0
			// or 1; an index past the array throws.
			var selectiondef = (ViewModel?.GroupingDefs ?? PersonGroupByTreeVM.DefaultGroupingDefs)[GroupingIndex];
			bool amalgamate = ViewModel?.AmalgamatePersGroups == true;
			var groups = filteredpersons
				.GroupBy(p => amalgamate ? default : selectiondef.GroupingFunc(p),
				p => new PersonNode { data = p, tree = this }).OrderBy(g => g.Key.Item2).ToList();
			// All leaves in group order, the list Init receives.
			var personnodes = groups.SelectMany(grp => grp).ToList();
			// When amalgamating, persons become root nodes directly; otherwise each group gets one
			// StructureNode.
			var rootnodes = amalgamate ? personnodes.ToList<TreeNodeAnc>() : groups
				.ConvertAll(g => (TreeNodeAnc)new StructureNode
				{
					name = g.Key.Item2,
					children = g.ToList(),
				});
			// The null leaf is appended to both the roots and the leaves, so "no person" can be
			// checked like anyone else.
			if(AllowsNull)
			{
				var nullperson = new PersonNode{data = null, tree = this};
				rootnodes.Add(nullperson);
				personnodes.Add(nullperson);
			}
			// Without a ViewModel, or with DividedTree false, the roots are wrapped in one
			// expanded "all" node.
			Init(ViewModel?.DividedTree == true ? rootnodes : new[]{ new StructureNode
				{
					name = Properties.Labels.Vsichni,
					children = rootnodes,
					IsExpanded = true}
				},personnodes, tree);
			// Runs unless a ViewModel sets UnCheckItemsAfterDrop to false. Each checked item
			// without a matching leaf is removed, where null matches the null leaf and other items
			// match by KeyEquals, so anyone filtered out is also unchecked.
			if(CheckedItems != null && ViewModel?.UnCheckItemsAfterDrop != false)
				CheckedItems.Remove(ci => !leaves.Any(l => ci == null ? l.data == null : (l.data != null && ci.KeyEquals(l.data))));
		}
	}

	public class GroupingDef
	{
		public int index { get; set; }
		public string name { get; set; }
		/// <summary>
		/// Returns the group key object and its display label; the label is also the sort key.
		/// </summary>
		public Func<person, (object, string)> GroupingFunc { get; set; }

	}

	public class PersonGroupByTreeVM
	{
		public GroupingDef[] GroupingDefs { get; private set; }
		/// <summary>
		/// Grouping is looked up by array position, not by the index property; extra groupings are
		/// appended after these two.
		/// </summary>
		public static GroupingDef[] DefaultGroupingDefs { get; } = new GroupingDef[]
		{
			new GroupingDef
			{
				index = 0,
				name = (string)Application.Current.FindResource("Label_team"),
				GroupingFunc = p => (p.team, p.team?.name ?? Properties.Labels.Nezarazeni),
			},
			new GroupingDef
			{
				index = 1,
				name = (string)Application.Current.Resources["Label_persongroup"],
				GroupingFunc = p => (p.persongroup, p.persongroup?.name ?? Properties.Labels.Nezarazeni),
			},
		};

		/// <summary>
		/// Keys under which each setting is stored on the logged person; a null name means that
		/// setting is neither restored nor saved.
		/// </summary>
		private readonly string withdutyonlysavename;
		private readonly string presentonlysavename;
		private readonly string groupingindexsavename;
		private readonly string peoplelistsavename;

		public bool WithDutyOnly { get; set; }
		public bool PresentOnly { get; set; }
		public int GroupingIndex { get; set; }
		public Expression<Func<person, bool>> SelectablePeopleFilter { get; set; }
		public SuppressableObservableCollection<person> CheckedPeople { get; }
		public bool IsCheckable { get; }
		public bool UnCheckItemsAfterDrop { get; }
		public bool DividedTree { get; }
		public bool AmalgamatePersGroups { get; }
		public bool ShowFilter { get; }
		public Func<persongroup, bool> FilterLabelGroup { get; }
		public Func<team, bool> FilterOrgStruct { get; }
		public System.Windows.Input.ICommand SaveCheckboxesCommand { get; }

		public PersonGroupByTreeVM(
			string awithdutyonlysavename = null,
			string apresentonlysavename = null,
			string agroupingindexsavename = null,
			string apeoplelistsavename = null,
			Expression<Func<person, bool>> aSelectablePeopleFilter = null,
			bool acheckwithdutyonlyifnotsaved = true,
			bool acheckpresentonlyifnotsaved = false,
			bool acheckallitemsifnotloaded = true,
			IEnumerable<GroupingDef> additionalgroupings = null,
			bool isCheckable = true,
			bool unCheckItemsAfterDrop = true,
			bool dividedTree = false,
			bool amalgamatePersGroups = false,
			bool showFilter = true,
			CsbehereDbContext ctx = null,
			Func<persongroup, bool> filterLabelGroup = null,
			Func<team, bool> filterOrgStruct = null,
			Expression<Func<person, bool>> filterPerson = null)
		{
			withdutyonlysavename = awithdutyonlysavename;
			presentonlysavename = apresentonlysavename;
			groupingindexsavename = agroupingindexsavename;
			peoplelistsavename = apeoplelistsavename;
			// When both filters are given, aSelectablePeopleFilter wins.
			SelectablePeopleFilter = aSelectablePeopleFilter ?? filterPerson;
			IsCheckable = isCheckable;
			UnCheckItemsAfterDrop = unCheckItemsAfterDrop;
			DividedTree = dividedTree;
			AmalgamatePersGroups = amalgamatePersGroups;
			ShowFilter = showFilter;
			FilterLabelGroup = filterLabelGroup;
			FilterOrgStruct = filterOrgStruct;
			GroupingDefs = DefaultGroupingDefs.Concat(additionalgroupings ?? Enumerable.Empty<GroupingDef>()).ToArray();
			// Copies the current values into the logged person's stored settings and saves
			// everything in one SaveChanges. Checked null entries are stored as null ids. It can
			// run only while someone is logged in.
			SaveCheckboxesCommand = new RelayCommand(() =>
			{
				int loggedpersonid = App.LoggedPersonId.Value;
				using(CsbehereDbContext ctx = new CsbehereDbContext())
				{
					var loggedperson = ctx.persons.Single(p => p.personid == loggedpersonid);
					if(withdutyonlysavename != null)
						loggedperson.checkboxes[withdutyonlysavename] = WithDutyOnly;
					if(presentonlysavename != null)
						loggedperson.checkboxes[presentonlysavename] = PresentOnly;
					if(groupingindexsavename != null)
						loggedperson.ints[groupingindexsavename] = GroupingIndex;
					if(peoplelistsavename != null)
					{
						PersonSettingsSetter pss = new PersonSettingsSetter(ctx, App.LoggedPersonId.Value, peoplelistsavename);
						pss.SetPersons(CheckedPeople.Select(cp => cp?.personid).ToArray());
					}
					ctx.SaveChanges();
				}
			}, () => App.LoggedPersonId != null);
			// Only a context created here is disposed; a null resource in a using is allowed, so a
			// passed-in context stays open.
			using(CsbehereDbContext ownctx = ctx == null ? new CsbehereDbContext() : null)
			{
				ctx ??= ownctx;
				// Only names that were given are requested.
				var futures = CSBeHereFutures.PreparePersonCheckboxes(ctx, App.LoggedPersonId, new[] { withdutyonlysavename, presentonlysavename }.WhereNotNull().ToArray());
				FuturePersonStructValue<int> futuregroupingidx = groupingindexsavename == null ? null :  CSBeHereFutures.PreparePersonInt(ctx, App.LoggedPersonId, groupingindexsavename);
				FuturePersonSettingsList_Nulling<person> futurepeoplelist = peoplelistsavename == null ? null : CSBeHereFutures.PersonSettingsPersonList(ctx, App.LoggedPersonId, peoplelistsavename).Future_Null();
				// A saved value wins; an absent name or a missing saved value falls back to the
				// constructor default.
				WithDutyOnly = (withdutyonlysavename == null ? null : futures[withdutyonlysavename]) ?? acheckwithdutyonlyifnotsaved;
				PresentOnly = (presentonlysavename == null ? null : futures[presentonlysavename]) ?? acheckpresentonlyifnotsaved;

				GroupingIndex = futuregroupingidx?.Value() ?? 0;
				// With no saved list, the list starts empty, and the first PeopleListCreated may
				// check every selectable person; a restored list turns that off.
				if(futurepeoplelist == null || futurepeoplelist.Value() == null)
				{
					CheckedPeople = new SuppressableObservableCollection<person>();
					CheckAllSelectables = acheckallitemsifnotloaded;
				}
				else
				{
					CheckedPeople = new SuppressableObservableCollection<person>(futurepeoplelist.Value());
					CheckAllSelectables = false;
				}
			}
		}
		/// <summary>
		/// One-shot flag consumed by PeopleListCreated.
		/// </summary>
		private bool CheckAllSelectables { get; set; }
		internal void PeopleListCreated(IEnumerable<person> peoplelist)
		{
			if(CheckAllSelectables)
			{
				// Check-all is only valid on an empty list; if anything is already checked, this
				// throws.
				if(CheckedPeople.Any()) throw new InvalidOperationException("attempt to check all, when already anything checked (because loaded?!)");
				// Add notifications are held back during the loop and released by
				// FireChangedEvents.
				CheckedPeople.SuppressChangedEvents(NotifyCollectionChangedAction.Add);
				foreach(var p in peoplelist)
					CheckedPeople.Add(p);
				CheckedPeople.FireChangedEvents();
				// Cleared, so that assigning the ViewModel again does not check everyone a second
				// time.
				CheckAllSelectables = false;
			}
		}
	}
}
