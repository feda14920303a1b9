/*
 * View model for a report over a chosen set of people. It restores the logged-in user's saved
 * person filter and grouping index. When Zobrazit runs, it builds sums through the
 * ReportForWagesBase helpers and renders them into the ReportViewer. If any person has
 * unauthorized presence, the user is asked whether to open those records, skip them, or cancel. A
 * context button saves the current selection and grouping back to the user's settings.
 */
#region

using CommunityToolkit.Mvvm.ComponentModel;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using Csbehere.CommonControls;
using Csbehere.Modules;
using Csbehere.Modules.UnauthorizedPresence;
using Csbehere.Modules.Worksheet;
using Csbehere.Properties;
using CSBeHereEFModel;
using CSBeHereEFPlus;
using MilaLio;
using MilaLio.Modules;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

#endregion

namespace Csbehere.Modules.PodkladyKeMzdam;

public sealed class PodkladyKeMzdamVM : ReportForWagesBase, INotifyPropertyChanged, IHasContextButtons
{
    #region Members

    private ICommand _zobrazit;

    #endregion

    #region Properties

    /// <summary>
    /// Created on first read and cached, so bindings always receive the same command instance.
    /// </summary>
    public ICommand Zobrazit =>
        _zobrazit ?? (_zobrazit = new RelayCommand<ReportViewer>(rv => { ZobrazReport(rv); }));

    public ICommand SaveCheckboxesCommand { get; }

    #endregion

    public PodkladyKeMzdamVM()
    {
        // The report period starts on the first day of the current month.
        DisplayDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        using (var db = new CsbehereDbContext())
        {
            var fp = CSBeHereFutures.PersonSettingsPersonList(db, App.LoggedPersonId, "PodkladyKeMzdamPeople").Future_Null();
            var fg = CSBeHereFutures.PreparePersonInt(db, App.LoggedPersonId, "PodkladyKeMzdamGroupingIndex");
            // Without saved settings, the grouping index falls back to 0 and the selection to
            // every person in the database.
            PersonGroupingIndex = fg.Value() ?? 0;
            CheckedPeople = new SuppressableObservableCollection<person>(fp.Value() ?? db.persons);
        }

        // Runs only while someone is logged in, which the null-forgiving reads of LoggedPersonId
        // below rely on.
        SaveCheckboxesCommand = new RelayCommand(() =>
        {
            using var db = new CsbehereDbContext();
            // Single throws if the logged-in person's row no longer exists.
            db.persons.Single(p => p.personid == App.LoggedPersonId!.Value).ints["PodkladyKeMzdamGroupingIndex"] = PersonGroupingIndex;
            var persSettingsSetter = new PersonSettingsSetter(db, App.LoggedPersonId!.Value, "PodkladyKeMzdamPeople");
            persSettingsSetter.SetPersons(CheckedPeople.Select(cp => cp.personid).Cast<int?>().ToArray());
            db.SaveChanges();
        }, () => App.LoggedPersonId is not null);
    }

    public SuppressableObservableCollection<person> CheckedPeople { get; }

    private void ZobrazReport(ReportViewer rv)
    {
        // Besides the sums, PrepareSums returns the end date that is passed on to the
        // unauthorized-presence view.
        var (sums, presenceComputer, enddate) = PrepareSums(CheckedPeople.Select(p => p.personid).ToArray());
        var reportdata = Reportdata(presenceComputer, sums);
        var unauthorized = sums.Where(p => p.Unauthorized.Any()).ToList();
        if (unauthorized.Any())
        {
            var dialogResult = MessageBox.Show(
                string.Format(Labels.DataUzivatelu_0_ObsahuNeautorizovane_Zobrazit,
                    string.Join(", ", unauthorized.Select(p => p.Person.firstnamelastname))), Labels.Pozor,
                MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);
            // Yes opens the unauthorized-presence document for the affected people and still
            // renders the report. No renders it directly, and Cancel returns without rendering.
            switch (dialogResult)
            {
                case MessageBoxResult.Yes:
                    DocumentManager.FindOrCreateDocument_EDC<UnauthorizedPresenceV, UnauthorizedPresenceVM>(() => new UnauthorizedPresenceVM(DisplayDate, enddate, unauthorized.Select(p=>p.Person.personid)));
                    break;
                case MessageBoxResult.No: break;
                case MessageBoxResult.Cancel: return;
            }
        }

        GenerateReport(rv, reportdata);
    }

    /// <summary>
    /// Hides the base event with a new one. RaisePropertyChanged and the re-implemented
    /// INotifyPropertyChanged use this event, so handlers attached through the base type's event
    /// are not called.
    /// </summary>
    public new event PropertyChangedEventHandler PropertyChanged;

    protected override void RaisePropertyChanged([CallerMemberName] string name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Builds a new array on each read. FindResource throws if the DG_Save resource is missing from
    /// the application.
    /// </summary>
    public IEnumerable<ButtonData> ContextButtons =>
        new[]
        {
            new ButtonData
            {
                Command = SaveCheckboxesCommand,
                Label = Labels.UlozitFiltr,
                Drawing = (Drawing)Application.Current.FindResource("DG_Save"),
                HasFeedBack = true
            }
        };
}
