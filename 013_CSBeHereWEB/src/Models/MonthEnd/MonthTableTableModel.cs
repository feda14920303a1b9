/*
 * Adapts the shared month table computation to the web month-end page, driven by a session-bound
 * month filter. The constructors mirror the chart model: one loads the filter from the session,
 * and the other sets it from request values. Generate copies the filter month into SelectedMonth,
 * runs the base Compute and narrows Persons to the checked ids. The column hooks return web column
 * definitions for each activity, and SetDynamicColumns keeps them for the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Security;
using System.Web;
using CSBeHereEFModel;
using CSBeHereWEB.Extensions.CsAuthentication;
using CSBeHereWEB.Models.Shared;
using MilaLio;
using MilaLio.CommonControls;
using MilaLio.Modules;
using MilaLio.Utils.Converters;
using CsbehereLogic;
using Csbehere.Properties;
using Csbehere.Utils;
using CSBeHereEFPlus;
using MilaLio.Data;
using MilaLio.Utils;
using Microsoft.Reporting.WinForms;
using static CSBeHereWEB.WebConst;

namespace CSBeHereWEB.Models.MonthEnd
{
    public class MonthTableTableModel : MonthTableBase
    {
        public PersonGroupByTreeModel FilterModel { get; }

        public IEnumerable<ColumnDefLib> DynamicColumns { get; private set; }

        public MonthTableTableModel(System.Web.HttpSessionStateBase session, bool get = true) : base(session.UserID())
        {
            FilterModel = new PersonGroupByTreeModel(session, FilterDateType.Month);
            FilterModel.EmployedAndPresentOptions = true;
            if (get)
            {
                FilterModel.Get(true);
            }
        }

        public MonthTableTableModel(HttpSessionStateBase session, string selectDate, bool? onlyEmployed, bool? onlyPresent, int treeVariant, params int[] persons) : this(session, false)
        {
            FilterModel.Set(selectDate, treeVariant, onlyEmployed, onlyPresent, null, null, persons);
        }

        public void Generate()
        {
            // The date is copied here rather than in the constructors, so values applied by Set in
            // the second constructor are picked up.
            SelectedMonth = FilterModel.Date;
            Compute();
            // The checked filter is applied after Compute. The lazy Where is evaluated again each
            // time Persons is enumerated.
            Persons = Persons.Where(x => FilterModel.CheckBoxTree.Checked.Contains(x.person.personid));
        }

        protected override void InitCheckedPeople(IEnumerable<person> persons)
        {
        }

        protected override ICollection<person> GetCheckedPeople()
        {
            return new List<person>();
        }

        protected override IEnumerable<ColumnDefLib> CreateActivityTemplates_Mid(activity act)
        {
            // The header joins the activity name with a label. The cell is null when the person
            // has no activitydaycounts.
            yield return new ColumnDefWeb(act.name + " " + Labels.PocetDni, (personstat x) => x.activitydaycounts?[act.activityid].ToString());
            // A dates column is added only when the activity's presence mode reports days.
            if (act.presencemode.ReportDays())
            {
                yield return new ColumnDefWeb(act.name + " " + Labels.Datumy, (personstat x) => x.activitydays?[act.activityid]);
            }
        }


        protected override ColumnDefLib CreateActivityTemplate_End(activity act)
        {
            return new ColumnDefWeb(act.name, personstat =>
            {
                // An empty cell is shown when activitysums is missing or has no value for this
                // activity; otherwise the time is formatted by TimeSpanHMSConverterLib.
                var time = personstat.activitysums?[act.activityid];
                if (time == null)
                {
                    return "";
                }
                return TimeSpanHMSConverterLib.ToString(time.Value);
            });
        }

        protected override void SetDynamicColumns(IEnumerable<ColumnDefLib> columns)
        {
            DynamicColumns = columns;
        }

        protected override System.ComponentModel.ICollectionView CreatePeopleView(IEnumerable<personstat> persons)
        {
            // No collection view is built for the web page.
            return null;
        }
    }
}
