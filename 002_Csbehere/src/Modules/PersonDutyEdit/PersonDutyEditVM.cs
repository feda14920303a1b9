/*
 * View model for editing one personduty record. It exposes schedule, template and activity lists
 * for selection and copies a chosen template's values into the record. Each funded activity is
 * wrapped in a persondutyactivityfund row, which creates or updates the matching
 * persondutyactivity on demand. The OK command keeps the dialog open while any activity has only
 * one of its two funds filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lantavex.Base;
using CSBeHereEFModel;
using WatchIt.Controls.OKAndCancel;

namespace Csbehere.Modules.PersonDutyEdit;

/// <summary>
/// Binding row for one activity's funds; it stores no values itself and reads and writes them
/// through pd's persondutyactivities on every access.
/// </summary>
internal class persondutyactivityfund : ObservableObject
{
    private readonly personduty pd;

    public activity Activity { get; }

    public persondutyactivityfund(personduty pd, activity activity)
    {
        this.pd = pd;
        Activity = activity;
    }

    /// <summary>
    /// SingleOrDefault throws if pd holds two persondutyactivities for the same activityid, so the
    /// collection must keep at most one per activity.
    /// </summary>
    private persondutyactivity? getpda() => pd.persondutyactivities.SingleOrDefault(pda => pda.activityid == Activity.activityid);

    private void setvalue<T>(Action<persondutyactivity> setter, T value)
    {
        var pda = getpda();
        // A null value only clears an existing row and never creates one. Clearing both funds
        // leaves an empty row in the collection rather than removing it.
        if (value == null)
        {
            if (pda != null)
                setter(pda);
        }
        else
        {
            if (pda == null)
            {
                pda = new() { activity = Activity, activityid = Activity.activityid };
                pd.persondutyactivities.Add(pda);
            }

            setter(pda);
        }
    }

    /// <summary>
    /// Example: setting 100 on an activity with no row adds a row with firstyearfund 100 and
    /// nextyearfund null, which the OK check then rejects.
    /// </summary>
    public decimal? FirstYearFund { get => getpda()?.firstyearfund; set => setvalue(pda => pda.firstyearfund = value, value); }

    public decimal? NextYearFund { get => getpda()?.nextyearfund; set => setvalue(pda => pda.nextyearfund = value, value); }
}

internal class PersonDutyEditVM : VMBase
{
    private IEnumerable<advancedschedule> advancedschedules;
    private IEnumerable<persondutytemplate> templates;
    private IEnumerable<activity> fundedactivities;

    public PersonDutyEditVM(IEnumerable<weekschedule> weekschedules, IEnumerable<advancedschedule> advancedschedules,
        IEnumerable<persondutytemplate> persondutytemplates, IEnumerable<activity> aactivitiesforxform, IEnumerable<activity> fundedactivities)
    {
        WeekSchedules = weekschedules;
        this.advancedschedules = advancedschedules;
        templates = persondutytemplates;
        ActivitiesForXForm = aactivitiesforxform;
        this.fundedactivities = fundedactivities;
    }

    private personduty _pd;

    public personduty pd
    {
        get => _pd;
        set
        {
            _pd = value;
            // Writes the backing field directly, so assigning the record syncs the checkbox
            // without going through the mealticketactive setter or raising a notification; value
            // must not be null.
            _mealticketactive = value.mealticketafterhours.HasValue;
            // Rebuilt on every assignment, one row per funded activity, each bound to the newly
            // assigned record.
            ActivityFunds = fundedactivities.Select(a => (new persondutyactivityfund(pd, a))).ToList();
        }
    }

    public IEnumerable<weekschedule> WeekSchedules { get; }

    /// <summary>
    /// Builds a fresh sequence on each read: week schedules, advanced schedules and one entry with
    /// neither set. Union drops entries that WeekOrAdvancedSchedule's equality treats as equal.
    /// </summary>
    public IEnumerable<WeekOrAdvancedSchedule> WeekOrAdvancedSchedules => WeekSchedules.Select(ws => new WeekOrAdvancedSchedule
        { week = ws }).Union(advancedschedules.Select(advs => new WeekOrAdvancedSchedule
        { advanced = advs })).Union(new[] { new WeekOrAdvancedSchedule() });

    public IEnumerable<persondutytemplate> DutyTemplates => templates;
    public IEnumerable<activity> ActivitiesForXForm { get; }

    public persondutytemplate SelectedTemplate
    {
        get => pd.persondutytemplate;
        set
        {
            // Choosing a template overwrites hours, wage, reporting type, todate and meal ticket
            // setting. fromdate is kept when the template has none, but a null todate is still
            // copied.
            pd.persondutytemplate = value;
            pd.weekhours = value.weekhours;
            pd.dayhours = value.dayhours;
            pd.hourlywage = value.hourlywage;
            if (value.fromdate.HasValue) pd.fromdate = value.fromdate.Value;

            pd.todate = value.todate;
            pd.reportingtype = value.reportingtype;
            pd.fixedwage = value.fixedwage;
            pd.mealticketafterhours = value.mealticketafterhours;
            // Goes through the property setter so the checkbox is notified, and a template without
            // a meal ticket value leaves mealticketafterhours null.
            mealticketactive = pd.mealticketafterhours.HasValue;
            // A schedule entry dated today is reused if present, so picking several templates on
            // one day rewrites one entry instead of adding more. SingleOrDefault throws if two
            // entries share today's date.
            if (value.advancedschedule is not null || value.weekschedule is not null)
            {
                var psc = pd.persondutyschedules.SingleOrDefault(pds => pds.fromdate == DateTime.Today);
                if (psc == null)
                {
                    psc = new()
                    {
                        fromdate = DateTime.Today
                    };
                    pd.persondutyschedules.Add(psc);
                }
                psc.advancedschedule = value.advancedschedule;
                psc.weekschedule = value.weekschedule;
            }
        }
    }

    private bool _mealticketactive;

    public bool mealticketactive
    {
        get => _mealticketactive;
        set
        {
            _mealticketactive = value;
            // Unchecking clears the record's value; checking sets nothing, leaving the value for
            // the bound input to fill.
            if (!_mealticketactive)
            {
                pd.mealticketafterhours = null;
            }

            RaisePropertyChanged(nameof(mealticketactive));
        }
    }

    public IEnumerable<persondutyactivityfund> ActivityFunds { get; set; }

    public ICommand OKCommand =>
        new RelayCommand<OKEventArgs>(a =>
        {
            // Blocks closing when any row has exactly one fund. For example, first-year 100 with
            // next-year empty fails, while both empty or both filled passes.
            if (pd.persondutyactivities.Any(pda => pda.firstyearfund.HasValue != pda.nextyearfund.HasValue))
            {
                MessageBox.Show("Je třeba zadat oba dva fondy!");
                a.CanClose = false;
            }
        });
}
