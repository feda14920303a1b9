/*
 * Builds the month table of people and activities. The base class's Compute produces the data and
 * requests columns, which this class supplies per activity and publishes through DynamicColumns
 * for the view. The base creates the set of checked people through InitCheckedPeople and reads it
 * back through GetCheckedPeople. The logged-in person's filter choices can be saved to the
 * database, and the context buttons offer refresh, print and save-filter actions.
 */
using Csbehere.CommonControls;
using Csbehere.Utils;
using Csbehere.Utils.Converters;
using CSBeHereEFModel;
using MilaLio.CommonControls;
using MilaLio.Modules;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using LocalizedWPLabels = Csbehere.Properties.Labels;

namespace Csbehere.Modules.MonthTable
{
    internal class MonthTableVM : MonthTableBase, INotifyPropertyChanged, IHasContextButtons
    {
        /// <summary>
        /// Runs Compute again; the command is created on first use.
        /// </summary>
        public RelayCommand RefreshCommand => _refreshCommand ??= new RelayCommand(Compute);


        public SuppressableObservableCollection<person> CheckedPeople { get; private set; }

        private RelayCommand _refreshCommand;
        private IEnumerable<ColumnDefAnc> _dynamiccolumns;
        private DataGrid maindg;

        /// <summary>
        /// Example: activity 7 gets a day-count column bound to activitydaycounts[7]. It gets a
        /// second column bound to activitydays[7] only when its presence mode reports days. Each
        /// header puts the activity name on the line above the label.
        /// </summary>
        protected override IEnumerable<ColumnDefLib> CreateActivityTemplates_Mid(activity act)
        {
            yield return new TextColumnDef($"{act.name}{System.Environment.NewLine}{LocalizedWPLabels.PocetDni}",
                        new Binding($"{nameof(personstat.activitydaycounts)}[{act.activityid}]")
                        );
            if (act.presencemode.ReportDays())
                yield return new TextColumnDef($"{act.name}{System.Environment.NewLine}{LocalizedWPLabels.Datumy}",
                            new Binding($"{nameof(personstat.activitydays)}[{act.activityid}]")
                            );
        }
        /// <summary>
        /// Sum column bound to activitysums[id] and shown through TimeSpanHMSConverter.
        /// </summary>
        protected override ColumnDefLib CreateActivityTemplate_End(activity act) => new TextColumnDef(act.name,
                            new Binding($"{nameof(personstat.activitysums)}[{act.activityid}]")
                            {
                            Converter = new TimeSpanHMSConverter()
                            }
                            );

        public IEnumerable<ColumnDefAnc> DynamicColumns
        {
            get => _dynamiccolumns;
            // Raises the change so the view rebuilds its columns whenever the set is replaced.
            set { _dynamiccolumns = value; OnPropertyChanged(nameof(DynamicColumns)); }
        }

        public MonthTableVM(DataGrid dg) : base(App.LoggedPersonId)
        {
            maindg = dg;

            // Uses its own short-lived context. The command can run only while a person is logged
            // in, which keeps LoggedPersonId.Value below from failing.
            SaveCheckboxesCommand = new RelayCommand<object>(o =>
            {
                using (var dbctx = new CsbehereDbContext())
                {
                    // Single expects exactly one person with that id.
                    var lp = dbctx.persons.Single(p => p.personid == App.LoggedPersonId.Value);
                    lp.checkboxes["MonthTableWithDutyOnly"] = OnlyWithDuty;
                    lp.checkboxes["MonthTablePresentOnly"] = OnlyPresentPersons;
                    lp.ints["MonthTableGroupingIndex"] = PersonGroupingIndex;

                    new PersonSettingsSetter(dbctx, App.LoggedPersonId.Value, "MonthTablePeople")
                        .SetPersons(CheckedPeople.Select(cp => cp?.personid).ToArray());

                    dbctx.SaveChanges();
                }
            }, o => App.LoggedPersonId.HasValue
            );

            // CheckedPeople is assigned only in InitCheckedPeople, so this line depends on the
            // base constructor having called it. The null check on _peopleView covers the time
            // before the view exists.
            CheckedPeople.CollectionChanged
                += (s, e) => _peopleView?.Refresh();
            // Computes the table once on construction, after the save command and the subscription
            // are in place.
            Compute();
        }


        private List<ButtonData> _contextButtons;
        /// <summary>
        /// Built once. The F5 button only raises a change for Persons rather than running Compute.
        /// </summary>
        public IEnumerable<ButtonData> ContextButtons
            => _contextButtons ??= new(new ButtonData[]{
                new ButtonData() { Action = () => { OnPropertyChanged(nameof(Persons)); },
                                Label = LocalizedWPLabels.Aktualizovat,
                                Drawing = Application.Current.FindResource(nameof(DrawingGroups.DG_Refresh)) as Drawing,
                                Key = Key.F5
                                },
                new ButtonData() { Action = PrintReport,
                                Label = LocalizedWPLabels.Tisk,
                                Drawing = Application.Current.FindResource(nameof(DrawingGroups._085_printerDrawingGroup)) as Drawing,
                                Key = Key.P, Modifiers = ModifierKeys.Control
                                },
                new ButtonData() { Command = SaveCheckboxesCommand,
                                Label = LocalizedWPLabels.UlozitFiltr,
                                Drawing = Application.Current.FindResource(nameof(DrawingGroups.DG_Save)) as Drawing,
                                HasFeedBack = true
                                },
            });

        private void PrintReport()
        {
            // Passes the grid's columns and its default collection view, the one WPF uses for the
            // grid, so the report follows the grid's current sorting and filtering.
            DocumentManager.FindOrCreateDocument_DDC<GenericReportV>()
                .InitReport(DocumentManager.GetTitleOfDocumentWithVM(this),
                    CollectionViewSource.GetDefaultView(maindg.ItemsSource),
                    maindg.Columns.Select(c => new ColumnInfo(c)));
        }

        protected override void InitCheckedPeople(IEnumerable<person> persons) => CheckedPeople = new SuppressableObservableCollection<person>(persons);
        protected override ICollection<person> GetCheckedPeople() => CheckedPeople;

        protected override void SetDynamicColumns(IEnumerable<ColumnDefLib> columns)
        {
            // Cast is deferred: elements are converted when the view enumerates DynamicColumns,
            // and one that is not a ColumnDefAnc throws at that point.
            DynamicColumns = columns.Cast<ColumnDefAnc>();
        }
        public ICommand SaveCheckboxesCommand { get; }

        /// <summary>
        /// Handlers added through the INotifyPropertyChanged interface are forwarded to the base
        /// class's PropertyChanged event.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
    }
}
