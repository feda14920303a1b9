/*
 * Backs the web month-end balances table. It loads a person filter from the session, computes
 * per-person month statistics through the base class, and keeps only the people ticked in the
 * filter tree. Callers must run Generate after the filter holds its final input. TrySaveMonthSums
 * copies posted form arrays into the computed Persons, then checks for blocking work,
 * non-finalized activities and an unfinished month before saving. TryUnsaveMonthSums relies on the
 * ConfirmUnsaveMonthSums and Message overrides, which the base calls back, to store a MessageBox
 * in MessageResult instead of showing a dialog.
 */
using Lantavex.Base;
using CSBeHereEFModel;
using MilaLio;
using MilaLio.CommonControls;
using MilaLio.fundwork;
using MilaLio.Modules;
using MilaLio.Utils.Converters;
using Csbehere.Properties;
using Csbehere.Utils;
using CSBeHereSrvAccess;
using CSBeHereWEB.Extensions;
using CSBeHereWEB.Models.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace CSBeHereWEB.Models.MonthEnd {
    public class MonthSaldosTableModel: MonthSaldosBase {
        /// <summary>
        /// Written by ConfirmUnsaveMonthSums and Message while UnsaveMonthSums runs;
        /// TryUnsaveMonthSums returns it when it is not null.
        /// </summary>
        MessageBox MessageResult { get; set; }

        /// <summary>
        /// Set by TryUnsaveMonthSums before UnsaveMonthSums so the ConfirmUnsaveMonthSums callback
        /// can read the caller's choice.
        /// </summary>
        bool Force { get; set; }

        public PersonGroupByTreeModel FilterModel { get; }

        /// <summary>
        /// Filled through the SetDynamicColumns override with the activity columns the base class
        /// builds.
        /// </summary>
        public IEnumerable<ColumnDefLib> DynamicColumns {
            get;
            private set;
        }

        /// <summary>
        /// Nelze nastavit filtrem, nutno volat <see cref="Generate"/> po další inicializaci vstupních dat
        /// </summary>
        public MonthSaldosTableModel(HttpSessionStateBase session, bool get = true)
            : base(session.UserID()) {
            FilterModel = new PersonGroupByTreeModel(session, FilterDateType.Month);
            // Passing false leaves the filter unloaded, so the second constructor can Set explicit
            // values without first reading stored ones.
            if(get) {
                FilterModel.Get(true);
            }
        }

        public MonthSaldosTableModel(HttpSessionStateBase session,  string _selectDate, int _treeVariant, params int[] _persons)
            : this(session, false) {
            FilterModel.Set(_selectDate, _treeVariant, persons: _persons);
        }

        public void Generate() {
            SelectedMonth = FilterModel.Date;
            Compute();
            // Compute runs first and the result is narrowed afterwards: if Compute yields people
            // 5, 7 and 9 and the tree has 5 and 9 checked, Persons ends up with 5 and 9.
            Persons = Persons.Where(x => FilterModel.CheckBoxTree.Checked.Contains(x.person.personid));
        }

        /// <summary>
        /// The flat arrays are parallel and indexed by person position i; the jagged ones are
        /// indexed [i][j], with j the activity position, so activityid[0][1] pairs with
        /// startValueValue[0][1] for personid[0].
        /// </summary>
        public object TrySaveMonthSums(string[] saldocorrection_minutes, string[] endminutes, string[] note, decimal?[][] correctionValue, decimal?[][] startValueValue, string[][] activityid, decimal?[][] finalValueValue, int[] personid,bool forceSave) {
            for(int i = 0; i < personid.Length; i++) {
                var pid = personid[i];
                // A posted id with no matching computed person is skipped without an error.
                var ps = Persons.FirstOrDefault(x => x.person.personid == pid);
                if(ps != null) {
                    // The "as int?" cast turns any result that is not an int into null.
                    ps.endminutes = MinutesHMConverterLib.ToNumber(endminutes[i]) as int?;
                    ps.saldocorrection_minutes = MinutesHMConverterLib.ToNumber(saldocorrection_minutes[i]) as int?;
                    // A blank or whitespace-only note is stored as null.
                    ps.note = string.IsNullOrWhiteSpace(note[i]) ? null : note[i];

                    if(activityid?[i] != null) {
                        for(int j = 0; j < activityid[i].Length; j++) {
                            // Activity ids that do not parse as integers are skipped, and so are
                            // their values.
                            if(int.TryParse(activityid[i][j], out int actid)) {
                                if(ps.ActivityFundInfos[actid] != null) {
                                    ps.ActivityFundInfos[actid].StartValue = startValueValue[i][j];
                                    ps.ActivityFundInfos[actid].FinalValue = finalValueValue[i][j];
                                    ps.ActivityFundInfos[actid].Correction = correctionValue[i][j];
                                }
                            }
                        }
                    }
                }
            }

            // This check runs after the edits are applied, so an empty table yields an
            // informational message instead of a save.
            if(!Persons.Any()) {
                return MessageBox.Info(Labels.ZadneSaldo, string.Empty);
            }

            var craftyWork = GetUnsavableWork(Persons.ToList());
            var nonfinalizedActs = GetUnsavableActivities(Persons.ToList());

            // Either kind of blocker stops the save; both lists are merged into one message joined
            // with "</br>".
            if(craftyWork.Any() || nonfinalizedActs.Any()) {
                return MessageBox.Info(MonthSaldosBase.GetUnsavableText(craftyWork, nonfinalizedActs, "</br>"), string.Empty);
            }
            // A non-null text means the month is still running and the save was not forced, so the
            // user gets a question tagged "forceSaveSaldos".
            var errMsg = EnsureMonthRunningStateAcceptable(forceSave);
            if(errMsg != null) {
                return MessageBox.Question(errMsg, "forceSaveSaldos");
            }
            SaveMonthSums(Persons);
            return "ok";
        }

        public object TryUnsaveMonthSums(bool force) {
            Force = force;
            // A copy of Persons is passed; any confirmation or message the base raises arrives
            // through the overrides below.
            UnsaveMonthSums(Persons.ToList());
            if(MessageResult != null) {
                return MessageResult;
            }
            return "ok";
        }

        protected override bool CanSwitchView() {
            return true;
        }

        protected override void Clean() {
            Persons = null;
        }

        /// <summary>
        /// Left empty, because the selection comes from the filter tree applied in Generate.
        /// </summary>
        protected override void InitCheckedPeople(IEnumerable<person> persons) {
        }

        protected override ICollection<person> GetCheckedPeople() {
            return new List<person>();
        }

        /// <summary>
        /// Day counts of zero or missing show as an empty cell, so 0 gives "" and 2.5 gives "2.5".
        /// </summary>
        protected override IEnumerable<ColumnDefLib> CreateActivityTemplates_Mid(activity act) {
            yield return new ColumnDefWeb(act.name + " " + Labels.PocetDni,
                    x => {
                        double d = x.activitydaycounts?[act.activityid] ?? 0;
                        return d == 0 ? "" : d.ToString();
                    });

            // The column listing dates is added only when the activity's presence mode reports
            // days.
            if(act.presencemode.ReportDays()) {
                yield return new ColumnDefWeb(act.name + " " + Labels.Datumy,
                        x => (x.activitydays?[act.activityid]));
            }
        }

        protected override ColumnDefLib CreateActivityTemplate_End(activity act) {
            return new ColumnDefWeb(act.name,
                    personstat => {
                        // A missing dictionary or missing activity entry gives null, which shows
                        // as an empty cell.
                        TimeSpan? ts = personstat.activitysums?[act.activityid];
                        return ts == null ? "" : TimeSpanHMSConverterLib.ToString(ts.Value);
                    });
        }

        protected override IEnumerable<ColumnDefLib> CreateActivityTemplates_Fund(activity act) {
            // One combined column with captions for the previous-month carry-over, hours drawn in
            // the month, correction, carry-over to the next month and state, fed from the person's
            // fund info for this activity.
            return new ColumnDefWeb[] {
                new ColumnActivitysumDef(act.name + " z minulého měsíce (hodiny)", act.name + " čerpáno v měsíci (hodiny)", act.name + " korekce (hodiny)", act.name + " do následujícího měsíce (hodiny)", act.name + " stav", act.activityid,
                    x => x.ActivityFundInfos?[act.activityid])
            };
        }

        protected override void SetDynamicColumns(IEnumerable<ColumnDefLib> columns) {
            DynamicColumns = columns;
        }

        protected override System.ComponentModel.ICollectionView CreatePeopleView(IEnumerable<personstat> persons) {
            return null;
        }

        /// <summary>
        /// Returns null unless the month is still running and the save is not forced; only that
        /// case returns the warning text.
        /// </summary>
        public string EnsureMonthRunningStateAcceptable(bool forceSave) {
            if(MonthIsStillRunning(Persons)) {
                if(forceSave) {
                    return null;
                } else {
                    return Labels.MesicNeskoncilUlozitSalda;
                }
            } else {
                return null;
            }
        }

        /// <summary>
        /// Without Force, the counts go into the question text and the method returns false, which
        /// cancels this unsave. The client can then repeat the request with force set.
        /// </summary>
        protected override bool ConfirmUnsaveMonthSums(int cnttodelete, int cntduties) {
            if(Force) {
                return true;
            } else {
                MessageResult = MessageBox.Question(string.Format(Labels.OpravduZrusitUlozeniSald, cnttodelete, cntduties), "forceUnsaveSaldos");
                return false;
            }
        }

        /// <summary>
        /// The message is kept in MessageResult so TryUnsaveMonthSums returns it.
        /// </summary>
        protected override void Message(string message) {
            MessageResult = MessageBox.Info(message, string.Empty);
        }

    }
}
