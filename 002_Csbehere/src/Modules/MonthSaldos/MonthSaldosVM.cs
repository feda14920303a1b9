/*
 * View model for a month-balance grid: it reads the grid's current rows as personstat objects and
 * hands them to inherited helpers that check, save or remove saved month sums. It also supplies
 * toolbar buttons, the columns built for each activity, and a save-or-discard decision for closing
 * or switching views. Saving runs SaveCommand, then TrySaveMonthSums, then one of two nested
 * DataState classes picked by whether any errors were found. The savable state ends in
 * SaveMonthSums, which writes the rows and then recomputes. CheckedPeople and DynamicColumns are
 * the state shared with the view.
 */
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using CSBeHereEFModel;
using Csbehere.CommonControls;
using Csbehere.Utils.Converters;
using MilaLio.CommonControls;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MilaLio.Modules;
using Csbehere.Utils;

namespace Csbehere.Modules.MonthSaldos
{
    class MonthSaldosVM : MonthSaldosBase,IHasContextButtons,ICanClose
    {
        /// <summary>
        /// Built on first access and cached, so every binding gets the same command instance.
        /// </summary>
        private RelayCommand _refreshCommand;
        public RelayCommand RefreshCommand
        {
            get
            {
                return _refreshCommand ?? (_refreshCommand = new RelayCommand(() => Compute()));
            }
        }

        /// <summary>
        /// Changes to this collection refresh _peopleView (see the constructor); the setter is
        /// private and, in this class, only InitCheckedPeople assigns it.
        /// </summary>
        public SuppressableObservableCollection<person> CheckedPeople { get; private set; }

        /// <summary>
        /// The grid whose item view is the source of rows for saving, unsaving, the close check and
        /// printing.
        /// </summary>
        readonly DataGrid maindg;
        public MonthSaldosVM(DataGrid dg)
        :base(App.LoggedPersonId)
        {
            this.maindg = dg;


            // CheckedPeople must already exist here, because the handler is attached to the
            // instance present at this moment. The null-conditional call skips the refresh while
            // _peopleView is still null.
            CheckedPeople.CollectionChanged += (s,e) => _peopleView?.Refresh();
            SaveCommand = new RelayCommand(TrySaveMonthSums);
        }

        /// <summary>
        /// Drops the loaded people and raises the change notification so bindings let go of the old
        /// list.
        /// </summary>
        protected override void Clean()
        {
            Persons = null;
            RaisePropertyChanged(nameof(Persons));
        }

        public ICommand SaveCommand { get; }

        /// <summary>
        /// A new array and a new filter-save command are built each time this getter is read.
        /// </summary>
        public IEnumerable<ButtonData> ContextButtons
        {
            get
            {
                // Stores the view state for the logged-in person: the grouping index goes into
                // that person's ints entry, and the checked people's ids are stored under a fixed
                // settings key. Single throws unless exactly one person matches the id. A null
                // entry in CheckedPeople gives a null id rather than an exception.
                RelayCommand savecommand = new RelayCommand(() => 
                {
                    using (CsbehereDbContext context = new CsbehereDbContext())
                    {
                        // save view state: grouping index
                        context.persons.Single(p=>p.personid== App.LoggedPersonId.Value).ints["MonthSaldosGroupingIndex"] = PersonGroupingIndex;

                        // save view state: people
                        (new PersonSettingsSetter(context,App.LoggedPersonId.Value, "MonthSaldosPeople")).SetPersons(
                            CheckedPeople.Select(cp=>cp?.personid).ToArray());


                        // One SaveChanges commits both the grouping index and the people list
                        // together.
                        context.SaveChanges();
                    }
                },() => App.LoggedPersonId.HasValue);

                return new[]
                {
                    new ButtonData
                    {
                        // Keys: F5 recomputes, Ctrl+P prints and Ctrl+S runs SaveCommand; the
                        // filter-save and unsave buttons have no shortcut.
                        Action=()=> Compute(),
                        Label=Properties.Labels.Aktualizovat,
                        Drawing=(Drawing)Application.Current.FindResource("DG_Refresh"),
                        Key=Key.F5
                    },
                    new ButtonData
                    {
                        Action = ()=> PrintReport(),
                        Label = Properties.Labels.Tisk,
                        Drawing =(Drawing)Application.Current.FindResource("_085_printerDrawingGroup"),
                        Key = Key.P,Modifiers=ModifierKeys.Control
                    },
                    new ButtonData
                    {
                        Command = savecommand,
                        Label =  Properties.Labels.UlozitFiltr,
                        Drawing=(Drawing)Application.Current.FindResource("DG_Save"),
                        HasFeedBack=true
                    },
                    new ButtonData
                    {
                        Command = SaveCommand,
                        Label = Properties.Labels.UlozitSalda,
                        Drawing =(Drawing)Application.Current.FindResource("DG_Save"),
                        HasFeedBack=true,
                        Key=Key.S,Modifiers=ModifierKeys.Control
                    },
                    new ButtonData
                    {
                        Action = ()=> UnsaveMonthSums(),
                        Label = Properties.Labels.ZrusitUlozeni,
                        Image=(ImageSource)Application.Current.FindResource("_272_crossDrawingImage"),
                        HasFeedBack=true
                    }
                };
            }
        }

        /// <summary>
        /// Passes the default view of the grid's ItemsSource, with its current sort, filter and
        /// grouping, plus one ColumnInfo per grid column, to a report document that is found or
        /// created.
        /// </summary>
        void PrintReport()
        {
            DocumentManager.FindOrCreateDocument_DDC<GenericReportV>().InitReport(
                DocumentManager.GetTitleOfDocumentWithVM(this),
                CollectionViewSource.GetDefaultView(maindg.ItemsSource),
                maindg.Columns.Select(c => new ColumnInfo(c))
                );
        }

        /// <summary>
        /// Writes the rows currently in the grid's view, then calls Compute so the grid reloads and
        /// shows the saved state.
        /// </summary>
        void SaveMonthSums()
        {
            SaveMonthSums(CollectionViewSource.GetDefaultView(maindg.Items).Cast<personstat>());

            Compute();
        }

        /// <summary>
        /// Uses the same check as closing, so switching views can ask to save and can be cancelled.
        /// </summary>
        protected override bool CanSwitchView()
        {
            return CanClose().EvaluateCanClose();
        }


        /// <summary>
        /// ToList takes a fixed copy of the visible rows before the inherited unsave runs, so
        /// changes to the view during that call do not affect the list. Each item must be a
        /// personstat, or Cast throws.
        /// </summary>
        void UnsaveMonthSums()
        {
            UnsaveMonthSums(CollectionViewSource.GetDefaultView(maindg.Items).Cast<personstat>().ToList());
        }


        bool MonthIsStillRunning()
        {
            return MonthIsStillRunning(CollectionViewSource.GetDefaultView(maindg.Items).Cast<personstat>());
        }



        /// <summary>
        /// Decision tree. With no rows, the result is NoChanges. With rows but no changed activity,
        /// no unsavable work and no row whose SaveWork returns true, the result is also NoChanges.
        /// Otherwise, any unsavable row or activity error gives Unsavable; none gives Savable.
        /// </summary>
        public DataState CanClose()
        {
            List<personstat> pstats = CollectionViewSource.GetDefaultView(maindg.Items).Cast<personstat>().ToList();

            // Opens its own context and stops at the first row whose SaveWork returns true.
            // SaveChanges is not called on this context.
            bool IsWorkToSave()
            {
                using (CsbehereDbContext context = new CsbehereDbContext())
                {
                    foreach (personstat pstat in pstats)
                    {
                        if (pstat.SaveWork(context))
                        {
                            return true;
                        }
                    }

                    return false;
                }
            }

            if (pstats.Any())
            {
                List<personstat> unsavables = GetUnsavableWork(pstats);
                // Because || short-circuits, the database check in IsWorkToSave runs only when
                // neither cheaper check has found something.
                if (pstats.Any(ps => ps.SomeActivityChanged()) || unsavables.Any() || IsWorkToSave())
                {
                    // Activity errors are gathered only when something needs saving, so a form
                    // with no changes never reports them.
                    List<string> acerrors = GetUnsavableActivities(pstats);
                    if (unsavables.Any() || acerrors.Any())
                    {
                        return new MonthSaldosState_Unsavable(this, unsavables, acerrors);
                    }
                    else
                    {
                        return new MonthSaldosState_Savable(this);
                    }
                }
            }

            return new DataState.NoChanges();
        }






        /// <summary>
        /// Unlike CanClose, this does not check whether anything changed. With rows present, the
        /// state is chosen only by whether errors exist.
        /// </summary>
        void TrySaveMonthSums()
        {
            List<personstat> pstats = CollectionViewSource.GetDefaultView(maindg.Items).Cast<personstat>().ToList();
            if (!pstats.Any())
            {
                // An empty grid stops the save with a message, and no state object is created.
                MessageBox.Show(Properties.Labels.ZadneSaldo);
                return;
            }

            List<personstat> unsavables = GetUnsavableWork(pstats);
            List<string> acerrors = GetUnsavableActivities(pstats);
            if (unsavables.Any() || acerrors.Any())
            {
                new MonthSaldosState_Unsavable(this, unsavables, acerrors).ProcessSaveRequest(); ;
            }
            else
            {
                new MonthSaldosState_Savable(this).ProcessSaveRequest();
            }
        }




        /// <summary>
        /// Shows messages passed up from the base class as a plain message box.
        /// </summary>
        protected override void Message(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// The label is formatted with the number of sums to delete and a second count. Only OK
        /// confirms; Cancel or closing the dialog returns false.
        /// </summary>
        protected override bool ConfirmUnsaveMonthSums(int cnttodelete,int cntduties)
        {
            return MessageBox.Show(
                string.Format(Properties.Labels.OpravduZrusitUlozeniSald, cnttodelete, cntduties),
                Properties.Labels.Potvrzeni,
                MessageBoxButton.OKCancel) == MessageBoxResult.OK;
        }




        /// <summary>
        /// Replaces the collection instance. A handler attached earlier stays on the old instance.
        /// </summary>
        protected override void InitCheckedPeople(IEnumerable<person> persons)
        {
           CheckedPeople = new SuppressableObservableCollection<person>(persons);
        }
        /// <summary>
        /// Each activity gets a day-count column, for example bound to "activitydaycounts[7]" for
        /// activityid 7. A dates column bound to "activitydays[7]" is added only when ReportDays()
        /// compares equal to true.
        /// </summary>
        protected override IEnumerable<ColumnDefLib> CreateActivityTemplates_Mid(activity act)
        {
            yield return new TextColumnDef(
                string.Concat(act.name,Environment.NewLine, Properties.Labels.PocetDni),
                new Binding(string.Format("{0}[{1}]", "activitydaycounts", act.activityid))
                {
                    Mode=BindingMode.OneWay
                });


            // Because of the comparison with true, only a true result adds the dates column; any
            // other value skips it.
            if (act.presencemode.ReportDays() == true)
            {
                yield return new TextColumnDef(
                    string.Concat(act.name, Environment.NewLine, Properties.Labels.Datumy),
                    new Binding(string.Format("{0}[{1}]", "activitydays", act.activityid))
                    {
                        Mode = BindingMode.OneWay
                    });
            }
        }

        /// <summary>
        /// Exposes the same instance the view binds to, so edits made through the base class reach
        /// the UI directly.
        /// </summary>
        protected override ICollection<person> GetCheckedPeople()
        {
            return CheckedPeople;
        }
        /// <summary>
        /// Sum column bound to "activitysums[id]". TimeSpanHMSConverter formats the bound value for
        /// display.
        /// </summary>
        protected override ColumnDefLib CreateActivityTemplate_End(activity act)
        {
            return new TextColumnDef(act.name,
                new Binding(string.Format("{0}[{1}]", "activitysums", act.activityid))
                {
                    Mode = BindingMode.OneWay,
                    Converter = new TimeSpanHMSConverter()
                });
        }

        /// <summary>
        /// Five fund columns per activity: start value, amount used, correction, final value and
        /// state, each bound to "ActivityFundInfos[id].Member". The editable ones commit on lost
        /// focus. The format "0.#########" shows up to nine decimals without trailing zeros, so 1.5
        /// shows as "1.5" and 2 shows as "2". The read-only bindings fall back to true, so a cell
        /// whose path does not resolve cannot be edited. The state column falls back to a fixed
        /// text.
        /// </summary>
        protected override IEnumerable<ColumnDefLib> CreateActivityTemplates_Fund(activity act)
        {
            return new ColumnDefAnc[]
            {
                new AdvancedTextColumnDef(
                    string.Concat(act.name,Environment.NewLine,"z minulého měsíce (hodiny)"),
                    new Binding(string.Format("{0}[{1}].{2}", "ActivityFundInfos", act.activityid, "StartValue"))
                    {
                        Mode=BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                        StringFormat = "0.#########"
                    },
                    new Binding(string.Format("{0}[{1}].{2}", "ActivityFundInfos", act.activityid, "StartValueToolTip"))
                    {
                        Mode = BindingMode.OneWay
                    },
                    (TextBoxBase.IsReadOnlyProperty, new Binding(string.Format("{0}[{1}].{2}", "ActivityFundInfos", act.activityid, "StartValueReadOnly"))
                    {
                        Mode=BindingMode.OneWay,
                        FallbackValue=true
                    })
                ),
                new TextColumnDef(
                    string.Concat(act.name, Environment.NewLine, "čerpáno v měsíci (hodiny)"),
                    new Binding(string.Format("{0}[{1}].{2}", "ActivityFundInfos", act.activityid, "UsedValue"))
                    {
                        Mode = BindingMode.OneWay
                    }
                ),
                new AdvancedTextColumnDef(
                    string.Concat(act.name,Environment.NewLine,"korekce (hodiny)"),
                    new Binding(string.Format("{0}[{1}].{2}", "ActivityFundInfos", act.activityid, "Correction"))
                    {
                        Mode=BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                        StringFormat = "0.#########"
                    },
                    null,
                    (TextBoxBase.IsReadOnlyProperty, new Binding(string.Format("{0}[{1}].{2}", "ActivityFundInfos", act.activityid, "CorrectionReadOnly"))
                    {
                        Mode=BindingMode.OneWay,
                        FallbackValue=true
                    })
                ),
                new AdvancedTextColumnDef(
                    string.Concat(act.name,Environment.NewLine,"do následujícího měsíce (hodiny)"),
                    new Binding(string.Format("{0}[{1}].{2}", "ActivityFundInfos", act.activityid, "FinalValue"))
                    {
                        Mode=BindingMode.TwoWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
                        StringFormat = "0.#########"
                    },
                    new Binding(string.Format("{0}[{1}].{2}", "ActivityFundInfos", act.activityid, "FinalValueToolTip"))
                    {
                        Mode=BindingMode.OneWay
                    },
                    (TextBoxBase.IsReadOnlyProperty, new Binding(string.Format("{0}[{1}].{2}", "ActivityFundInfos", act.activityid, "FinalValueReadOnly"))
                    {
                        Mode=BindingMode.OneWay,
                        FallbackValue=true
                    })
                ),
                new AdvancedTextColumnDef(
                    string.Concat(act.name, Environment.NewLine,"stav"),
                    new Binding(string.Format("{0}[{1}].{2}", "ActivityFundInfos", act.activityid, "StateText"))
                    {
                        Mode=BindingMode.OneWay,
                        FallbackValue = "Není u úvazku"
                    },
                    new Binding(string.Format("{0}[{1}].{2}", "ActivityFundInfos", act.activityid, "StateTextToolTip"))
                    {
                        Mode=BindingMode.OneWay
                    }
                )
            };
        }

        /// <summary>
        /// Cast is deferred, so a column that is not a ColumnDefAnc throws only when DynamicColumns
        /// is enumerated, not here.
        /// </summary>
        protected override void SetDynamicColumns(IEnumerable<MilaLio.CommonControls.ColumnDefLib> columns)
        {
            DynamicColumns = columns.Cast<ColumnDefAnc>();
        }

        IEnumerable<ColumnDefAnc> _dynamiccolumns;
        /// <summary>
        /// The setter raises a change notification, so listeners bound to it read the new column
        /// set.
        /// </summary>
        public IEnumerable<ColumnDefAnc> DynamicColumns
        {
            get
            {
                return _dynamiccolumns;
            }
            set
            {
                _dynamiccolumns = value;
                RaisePropertyChanged(nameof(DynamicColumns));
            }
        }

        /// <summary>
        /// Carries the rows that cannot be saved and the activity error texts, so the message can
        /// list them.
        /// </summary>
        class MonthSaldosState_Unsavable : DataState.Changed_NotSavable
        {
            readonly IEnumerable<personstat> unsavables;
            readonly IEnumerable<string> acerrors;
            public MonthSaldosState_Unsavable(MonthSaldosVM m, IEnumerable<personstat> unsavables, IEnumerable<string> acerrors)
                : base(m)
            {
                this.unsavables = unsavables;
                this.acerrors = acerrors;
            }

            protected override string GetUnsavableText()
            {
                // The base helper builds the text from both lists; the third argument is passed as
                // null.
                return MonthSaldosBase.GetUnsavableText(unsavables,acerrors,null);
            }
        }


        /// <summary>
        /// State used when changes exist and none block saving; saving goes back to the owning view
        /// model.
        /// </summary>
        class MonthSaldosState_Savable : DataState.Changed_Savable
        {
            readonly MonthSaldosVM m;
            public MonthSaldosState_Savable(MonthSaldosVM m)
                : base(m)
            {
                this.m = m;
            }

            /// <summary>
            /// If the month is still running, the user must answer Yes to save anyway; any other
            /// answer blocks the save. A finished month proceeds without asking.
            /// </summary>
            bool EnsureMonthRunningStateAcceptable()
            {
                if (m.MonthIsStillRunning())
                {
                    if (MessageBox.Show(
                        Properties.Labels.MesicNeskoncilUlozitSalda,
                        Properties.Labels.Potvrzeni,
                        MessageBoxButton.YesNo) ==MessageBoxResult.Yes)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            /// <summary>
            /// Yes saves and allows closing, unless the running-month question is declined; in that
            /// case the view stays open. No discards the changes and allows closing. Cancel, or
            /// closing the dialog, keeps the view open.
            /// </summary>
            public override bool EvaluateCanClose()
            {
                switch (MessageBox.Show(
                    Properties.Labels.UlozitSpoctenaZadanaSalda,
                    Properties.Labels.APP_Save,
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Question))
                {
                    case MessageBoxResult.Yes:
                        if (EnsureMonthRunningStateAcceptable())
                        {
                            SaveChanges();
                            return true;
                        }
                        return false;
                    case MessageBoxResult.No:
                        return true;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Used when saving is already approved: only the running-month question is asked, and
            /// declining it cancels.
            /// </summary>
            public override AskSaveChangesResult PreapprovedAskIfSave()
            {
                if (EnsureMonthRunningStateAcceptable())
                {
                    return AskSaveChangesResult.SaveInPlace;
                }
                else
                {
                    return AskSaveChangesResult.Cancel;
                }
            }

            /// <summary>
            /// SaveMonthSums also recomputes the grid after writing.
            /// </summary>
            protected override void SaveChanges()
            {
                m.SaveMonthSums();
            }
        }
    }
}
