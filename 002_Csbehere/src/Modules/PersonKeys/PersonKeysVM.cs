/*
 * Async overview of access keys with per-category totals. The item reader loads each personkey
 * with its person, histories and category. FilterPeople limits the view to keys of people checked
 * in PersonTree, and Sums counts and prices the keys that pass. Event handlers keep the filter and
 * Sums current.
 */
using Lantavex.UI.Desktop;
using CSBeHereEFModel;
using Z.EntityFramework.Plus;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using Csbehere.Properties;
using Csbehere.SpecificControls;

namespace Csbehere.Modules.PersonKeys
{
    /// <summary>
    /// Přehled přístupových klíčů.
    /// </summary>
    public class PersonKeysVM : CSBeHereAsyncOverviewVMBase<personkey>, ICanSelect<personkey>
    {
        /// <summary>
        /// Součet za každou kategorii a za všechny.
        /// </summary>
        public IEnumerable Sums
        {
            get
            {
                if (Items == null)
                    return null;
                // Enumerating the default view yields only the items that pass its filter, so the
                // sums cover the keys currently shown.
                var cat2persids = CollectionViewSource.GetDefaultView(Items)
                    .Cast<personkey>()
                    .GroupBy(i => i.personkeycat);
                var total = cat2persids
                    .Select(g =>
                    {
                        string title    = g.Key.name;
                        int count       = g.Count();
                        // Holds the key count as a decimal, so the sum is the count times the
                        // category price: 3 keys at 50 give 150.
                        decimal price   = g.Count();
                        decimal? sum    = price * g.Key.price;
                        return
                            (
                                title,
                                count,
                                sum
                            );
                    }).ToList<(string title, int count, decimal? sum)>();
                // A total row with an empty title is added only for two or more categories. For
                // example, groups of 2 and 5 keys add a row with count 7.
                if (total.Count > 1)
                {
                    total.Add((
                            "",
                            cat2persids.Sum(g => g.Count()),                                                    
                            cat2persids.Sum(g => g.Count() * g.Key.price)
                        )
                    );
                }
                // Tuples expose fields, which WPF binding cannot read, so each row becomes an
                // anonymous object with title, count and sum properties.
                return total.Select(t => new { t.title, t.count, t.sum }).ToList();
            }
        }

        /// <summary>
        /// Umožňuje ovládat filter osob přes skupinový panel pro filtrování osob nahoře.
        /// </summary>
        public PersonGroupByTreeVM PersonTree { get; } = new PersonGroupByTreeVM(
            "PersonKeysWithDutyOnly",
            "PersonKeysPresentOnly", 
            "PersonKeysGroupingIndex",
            "PersonKeysPeople");
        /// <summary>
        /// Filter osob v tabulce dole.
        /// </summary>
        public Predicate<object> FilterPeople => obj => PersonTree.CheckedPeople.Any(cp => cp?.personid == ((personkey)obj).personid);

        /// <summary>
        /// Sloupce pro zobrazení součtu dole pod tabulkou.
        /// </summary>
        public IEnumerable<DataGridColumn> SumColumns { get; set; }

        void Refilter()
        {
            if(Items != null)
                CollectionViewSource.GetDefaultView(Items).Refresh();
        }

        protected override ItemReader<personkey> CreateItemReader()
        {
            // Eagerly loads each key's person, assignment histories and category with
            // Z.EntityFramework.Plus, so grouping by category in Sums works on loaded data.
            return new DelegateDbItemReader<personkey, CsbehereDbContext>(ctx => ctx.personkeys
                .IncludeOptimized(a => a.person)
                .IncludeOptimized(a => a.personkeyassignmenthistories)
                .IncludeOptimized(a => a.personkeycat), false);
        }

        public PersonKeysVM() : base()
        {
            // Subscribed before StartFillingItems so that the Items assignment from the load is
            // seen. Each new Items raises Sums and hooks the new default view, so later view
            // changes raise Sums too.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Items))
                {
                    RaisePropertyChanged(nameof(Sums));
                    CollectionViewSource.GetDefaultView(Items).CollectionChanged += (s, a) => RaisePropertyChanged(nameof(Sums));
                }
            };
            StartFillingItems();

            // A change in the checked people refreshes the view, so FilterPeople is applied again
            // and, through the view handler, Sums is recomputed.
            PersonTree.CheckedPeople.CollectionChanged += (s, e) =>
            {
                Refilter();
            };
            

            // Inserting at index 1 places the print-sums button second and needs at least one
            // button already in the list. The button is enabled only once Sums is non-null.
            ContextButtonList.Insert(1, new ButtonData
            {
                Command = new RelayCommand(() => GenericReportV.PrintInteractive(Csbehere.Properties.Labels.Soucty, SumColumns, Sums), () => Sums != null),
                Label = Csbehere.Properties.Labels.TiskSouctu,
                Drawing = (Drawing)App.Current.FindResource("_085_printerDrawingGroup"),
                KeyGesture = new KeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Shift),
            });
            ContextButtonList.Add(new ButtonData
            {
                Command = PersonTree.SaveCheckboxesCommand,
                Label = Labels.UlozitFiltr,
                Drawing = (Drawing)App.Current.FindResource("DG_Save"),
                HasFeedBack = true
            });
        }

        /// <summary>
        /// Implements ICanSelect by passing the base SelectItem a predicate built on
        /// value.KeyEquals. Being async void, it cannot be awaited by callers.
        /// </summary>
        public async void SelectItem(personkey value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));

            await SelectItem(i => value.KeyEquals(i));
        }
    }
}
