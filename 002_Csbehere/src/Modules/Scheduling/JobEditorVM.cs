/*
 * Shows, edits and creates scheduled jobs, each stored both as a database row and as a durable
 * Quartz job with triggers. The editor wraps one JobVM. InitEdit or InitInsert must run first, and
 * both refuse a second call. The editor's validation, save and error handling delegate to JobVM.
 * JobVM.Save writes the row, rebuilds the Quartz job and schedules each trigger, then commits the
 * database transaction. Refresh rebuilds state, triggers and action from a fresh context and from
 * Quartz. The context buttons refresh the job or fire it immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Csbehere.Modules.Scheduling {
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    using CommunityToolkit.Mvvm.Messaging;

    using Lantavex.Base;
    using Lantavex.Entity;
    using Lantavex.UI.Desktop;
    using Lantavex.UI.Generic;

    using CSBeHereEFModel;

    using MilaLio.Scheduling;


    using Csbehere.Modules.Scheduling.Quartz;
    using Csbehere.Properties;

    using global::Quartz;
    using global::Quartz.Impl.Matchers;


    public class JobEditorVM : EditorAnc, IItemVM<JobVM>, INotifyContextSaved {
        public JobVM CurrentItem { get; set; }

        public override string TabTitle => CurrentItem.TabTitle;

        public bool Editable { get; private set; }

        /// <summary>
        /// The row is looked up again by id in a short-lived context instead of using
        /// a.ScheduledJob. The JobVM constructor's Refresh then re-finds it through its own
        /// context, so only the id of the disposed context's entity matters. Throws
        /// ItemNotFoundException if the row is gone. The editing flag decides Editable, which
        /// CanExecuteSave requires.
        /// </summary>
        public void InitEdit(JobVM a, bool editing) {
            if(a == null) {
                throw new ArgumentNullException(nameof(a));
            }
            if(CurrentItem != null) {
                throw new InvalidOperationException("CurrentItem already set");
            }
            using(var ctx = new CsbehereDbContext()) {
                var entity = ctx.scheduledjobs.SingleOrDefault(sj => sj.scheduledjobid == a.ScheduledJob.scheduledjobid);
                if(entity == null) {
                    throw new ItemNotFoundException();
                }
                this.Editable = editing;
                this.CurrentItem = new JobVM(entity);
            }
        }

        /// <summary>
        /// A new job is always editable. JobVM's parameterless constructor supplies a blank entity
        /// and one empty trigger.
        /// </summary>
        public void InitInsert() {
            if(this.CurrentItem != null) {
                throw new InvalidOperationException("CurrentItem already set");
            }
            this.Editable = true;
            this.CurrentItem = new JobVM();
        }

        public void InitClone(JobVM a) {
            throw new NotImplementedException("job cloning not implemented!");
        }

        /// <summary>
        /// Two JobVM instances count as the same item when their scheduledjobid matches, whether or
        /// not they are the same object.
        /// </summary>
        bool IItemVM<JobVM>.Contains(JobVM item) {
            return item.KeyEquals(this.CurrentItem);
        }

        /// <summary>
        /// Base checks run first. JobVM.Validate then shows a message box for the first rule that
        /// fails and returns false.
        /// </summary>
        protected override bool Validate() {
            if(!base.Validate()) {
                return false;
            }
            return this.CurrentItem.Validate();
        }

        /// <summary>
        /// Always returns true. Failures come out as exceptions from Save, which TryHandleSaveError
        /// may turn into a message.
        /// </summary>
        protected override bool InternalSave() {
            this.CurrentItem.Save();
            return true;
        }

        /// <summary>
        /// The entity context decides whether the exception has a user-facing message. Returning
        /// true means it was shown and handled; false leaves it to the base class.
        /// </summary>
        protected override bool TryHandleSaveError(Exception e) {
            string message;
            if(this.CurrentItem.IsUserShowableException(e, out message)) {
                MessageBox.Show(message);
                return true;
            }
            return false;
        }

        protected override void CreateContextButtons(List<ButtonData> list) {
            base.CreateContextButtons(list);
            // Refresh (F5) is disabled for a new job, since there is no row or Quartz key to
            // reload. Run (F6) is also disabled while a run is in progress or when the Quartz job
            // or its action could not be resolved.
            list.AddRange(new[] {
                new ButtonData {
                    Command = new RelayCommand(() => this.CurrentItem.Refresh(), () => !this.CurrentItem.IsNew),
                    Label = Labels.Aktualizovat,
                    Drawing = (Drawing)Application.Current.FindResource("DG_Refresh"),
                    Key = Key.F5
                },
                new ButtonData {
                    Command = new RelayCommand<object>(async o => await this.CurrentItem.Run(), o => !this.CurrentItem.IsNew && !this.CurrentItem.IsRunning && this.CurrentItem.State != JobState.LoadingFailed && this.CurrentItem.State != JobState.NotFoundInQuartz),
                    Label = "Spustit",
                    Drawing = (Drawing)Application.Current.FindResource("_285_play3DrawingGroup"),
                    Key = Key.F6
                }
            });
        }

        /// <summary>
        /// Always reports no changes, so closing never asks about unsaved edits.
        /// </summary>
        public override DataState InternalCanClose() {
            return new DataState.NoChanges();
        }

        /// <summary>
        /// A view-only editor, opened by InitEdit with editing false, cannot save whatever the base
        /// class allows.
        /// </summary>
        protected override bool CanExecuteSave() {
            return base.CanExecuteSave() && this.Editable;
        }
    }

    /// <summary>
    /// Reprezentece verze typu plánované akce.
    /// </summary>
    public class JobVM : VMBase, IKeyEquatable<JobVM>, Lantavex.Base.IComparableByKey<JobVM> {
        private scheduledjob _scheduledjob;
        private JobState _state;
        private bool _isNew;
        private ObservableCollection<TriggerVM> _triggers;
        private string _description;
        private JobAction _action;
        private IPersistableModel _actionDCtx;
        private RelayCommand<object> _addTriggerCommand;
        /// <summary>
        /// Cached execution history. InvalidateExecutions clears it and ExecutionInfos refills it
        /// lazily.
        /// </summary>
        private List<executioninfo> _executionInfos;
        /// <summary>
        /// The default history window is the last 24 hours up to creation time.
        /// </summary>
        private DateTime _executionsFrom = DateTime.Now.AddDays(-1);
        private DateTime _executionsTo = DateTime.Now;
        /// <summary>
        /// Each view model has its own context. Refresh replaces it for existing jobs, so
        /// LastExecution, ExecutionInfos and Save use the current one.
        /// </summary>
        private CsbehereDbContext ctx = new CsbehereDbContext();

        public JobVM() {
            this.IsNew = true;
            Refresh();
        }

        /// <summary>
        /// Loads the row by primary key. Refresh then finds it again through a fresh context and
        /// reads the Quartz side.
        /// </summary>
        public JobVM(int scheduledjobid) {
            this.IsNew = false;
            this.ScheduledJob = this.ctx.scheduledjobs.Find(scheduledjobid);
            Refresh();
        }

        public JobVM(scheduledjob scheduledjobid) {
            this.IsNew = false;
            this.ScheduledJob = scheduledjobid;
            Refresh();
        }

        /// <summary>
        /// Also raises TabTitle, because the title is built from friendlyname.
        /// </summary>
        public scheduledjob ScheduledJob {
            get {
                return _scheduledjob;
            }
            private set {
                if(SetProperty(ref _scheduledjob, value)) {
                    RaisePropertyChanged(nameof(TabTitle));
                }
            }
        }

        public JobState State {
            get {
                return this._state;
            }
            set {
                if(this.SetProperty(ref this._state, value)) {
                    this.RaisePropertyChanged(nameof(this.StateString));
                }
            }
        }

        /// <summary>
        /// StateString indexes this directly, so a JobState value missing here would throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<JobState, string> _stateLabels = new Dictionary<JobState, string> {
            { JobState.Unknown, "neočekávaný stav" },
            { JobState.LoadingFailed, "načítání selhalo" },
            { JobState.New, "založeno" },
            { JobState.Expired, "nenaplánováno" },            
            { JobState.OK, "naplánováno" },
            { JobState.NotFoundInQuartz, "chybí v quartz subsystému" }
        };

        public string StateString
        {
            get { return _stateLabels[this.State]; }
        }

        private IJobDetail RawJob => QuartzScheduler.Current.GetJobDetail(this.Key).Result;

        /// <summary>
        /// Returns null if either end is missing. Coarse units are measured from now back to from;
        /// fine units use to minus from. Example: from two calendar months before now gives "2
        /// měsíce".
        /// </summary>
        private string DateDiff(DateTime? from, DateTime? to) {
            if(!from.HasValue || !to.HasValue) {
                return null;
            }

            // Holds a month count despite the name: year*12+month for now minus the same for from.
            // It ignores the day, so the 31st to the 1st of the next month counts as 1.
            int years = DateTime.Now.Year * 12 + DateTime.Now.Month - (from.Value.Year * 12 + from.Value.Month);

            // At 12 or more months it reports the difference of calendar years, not months divided
            // by 12.
            if(years >= 12) {
                return string.Format("{0} roky", DateTime.Now.Year - from.Value.Year);
            } else if(years >= 1) {
                return string.Format("{0} měsíce", years);
            }

            // Reached only when from is in the current calendar month or later.
            TimeSpan? span = to - from;

            // Each unit is rounded. Example: 90 minutes has TotalHours 1.5 and gives "2 hodiny".
            // Below one second the raw TimeSpan text is returned.
            if(span.Value.TotalDays >= 1) {
                return string.Format("{0} dny", (int)Math.Round(span.Value.TotalDays));
            } else if(span.Value.TotalHours >= 1) {
                return string.Format("{0} hodiny", (int)Math.Round(span.Value.TotalHours));
            } else if(span.Value.TotalMinutes >= 1) {
                return string.Format("{0} minuty", (int)Math.Round(span.Value.TotalMinutes));
            } else if(span.Value.TotalSeconds >= 1) {
                return string.Format("{0} sekundy", (int)Math.Round(span.Value.TotalSeconds));
            } else {
                return span.Value.ToString();
            }
            
        }

        public string ExecutedAgo => DateDiff(LastExecution, DateTime.Now);

        /// <summary>
        /// With from equal to now the month count is never positive, so the span decides. A
        /// NextExecution in the past gives a negative span, which falls through to the raw TimeSpan
        /// text.
        /// </summary>
        public string ExecutingIn => DateDiff(DateTime.Now, NextExecution);

        public DateTime? LastExecution {
            get {
                if(this.ScheduledJob == null) {
                    return null;
                }
                // Queried again on every read: the latest start among this job's execution
                // records.
                return this.ctx.executioninfoes.Where(ei => ei.scheduledjobid == this.ScheduledJob.scheduledjobid).Select(ei => ei.start).Max();
            }
        }
        public DateTime? NextExecution {
            get {
                // Max over the nullable values skips triggers without a next time. The result is
                // null when Triggers is null.
                return this.Triggers?.Max(t => t.NextExecution);
            }
        }

        public DateTime ExecutionsFrom {
            get {
                return _executionsFrom;
            }
            set {
                // Any change to the window drops the cached history so the next read requeries it.
                if(SetProperty(ref _executionsFrom, value))
                    InvalidateExecutions();
            }
        }

        public DateTime ExecutionsTo {
            get {
                return _executionsTo;
            }
            set {
                if(SetProperty(ref _executionsTo, value))
                    InvalidateExecutions();
            }
        }

        private void InvalidateExecutions() {
            _executionInfos = null;
            RaisePropertyChanged(nameof(this.ExecutionInfos));
        }

        /// <summary>
        /// The Quartz identity is the database id as text in the default group, the same identity
        /// Save builds. New jobs have no key.
        /// </summary>
        public JobKey Key {
            get {
                if(this.IsNew) {
                    return null;
                }
                return new JobKey(this._scheduledjob.scheduledjobid.ToString(), QuartzScheduler.DefaultGroupName);
            }
        }

        public bool IsNew {
            get {
                return _isNew;
            }
            set {
                SetProperty(ref _isNew, value);
            }
        }

        public ObservableCollection<TriggerVM> Triggers {
            get {
                return this._triggers;
            }
            set {
                SetProperty(ref _triggers, value);
            }
        }

        public string Description {
            get {
                return this._description;
            }
            set {
                SetProperty(ref _description, value);
            }
        }

        public JobAction Action {
            get {
                return _action;
            }
            set {
                SetProperty(ref _action, value);
            }
        }

        public IPersistableModel ActionDCtx {
            get {
                return _actionDCtx;
            }
            set {
                // Only when a non-null parameter context is assigned to an existing job whose
                // Quartz detail was found does it load the stored parameters. This relies on
                // Refresh having set job first.
                if(SetProperty(ref _actionDCtx, value) && value != null && !this.IsNew && this.job.Detail != null && value != null) {
                    value.LoadFrom(this.job.Detail.JobDataMap);
                }
            }
        }

        public RelayCommand<object> AddTriggerCommand {
            get {
                // Created on first use. Appends a blank trigger for the user to fill in.
                return this._addTriggerCommand ?? (this._addTriggerCommand = new RelayCommand<object>(
                    action: o => {
                        this.Triggers.Add(new TriggerVM());
                    }
                ));
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. Refresh guarantees that ScheduledJob
        /// and Triggers exist.
        /// </summary>
        public bool Validate() {
            if(string.IsNullOrEmpty(this.ScheduledJob.friendlyname)) {
                MessageBox.Show("Pole název je povinné");
                return false;
            }
            if(this.Action == null) {
                MessageBox.Show("Nebyla zvolena žádná akce");
                return false;
            }
            if(this.Triggers.Any(t => !t.Validate())) {
                MessageBox.Show("Chybná aktivační událost");
                return false;
            }
            if(this.ActionDCtx?.ValidationErrors?.Any() == true) {
                MessageBox.Show("Chybné parametry akce:\n" + String.Join("\n", this.ActionDCtx.ValidationErrors));
                return false;
            }
            return true;
        }
        
        public string TabTitle {
            get {
                // Falls back to a generic title while the name is empty.
                if(!String.IsNullOrEmpty(this.ScheduledJob?.friendlyname)) {
                    return "Akce " + this.ScheduledJob?.friendlyname;
                }
                return "Plánovaná akce";
            }
        }

        public object ItemCtx { get; set; }

        public void Save() {
            var job = this.ScheduledJob;
            // Quartz calls run inside the database transaction. The commit comes last, after every
            // scheduling call has finished.
            using(var ts = ctx.BeginTransaction()) {
                JobDataMap dataMap;
                IJobDetail qjob;
                // For an existing job, parameters come from the edit context if there is one;
                // otherwise the data map is carried over from the current Quartz detail.
                if(!IsNew) {
                    if(this.ActionDCtx != null) {
                        dataMap = new JobDataMap();
                        this.ActionDCtx.SaveTo(dataMap);
                    } else {
                        dataMap = QuartzScheduler.Current.GetJobDetail(this.Key).Result.JobDataMap;
                    }
                    // Deleting the old Quartz job also drops its triggers, so trigger names can
                    // start again from "0".
                    QuartzScheduler.Current.DeleteJob(Key).Wait();
                    var scheduledjob = ctx.scheduledjobs.Find(job.scheduledjobid);
                    // Find returns the instance this context tracks for the id. SetValues copies
                    // the edited values onto it so SaveChanges writes them.
                    ctx.Entry(scheduledjob).CurrentValues.SetValues(job);
                } else {
                    dataMap = new JobDataMap();
                    this.ActionDCtx?.SaveTo(dataMap);
                    ctx.scheduledjobs.Add(job);
                }
                // For a new job this assigns scheduledjobid, which the Quartz identity below
                // depends on.
                ctx.SaveChanges();

                qjob = JobBuilder.Create(this.Action.JobType)
                    .WithDescription(this.Description)
                    .WithIdentity(job.scheduledjobid.ToString(), QuartzScheduler.DefaultGroupName)
                    .StoreDurably(true)
                    .SetJobData(dataMap)
                    .Build();
                // Replace set to true overwrites any job with the same key. Durable storage keeps
                // the job even with no triggers.
                QuartzScheduler.Current.AddJob(qjob, true).Wait();
                var tasks = new List<Task>();
                int i = 0;
                foreach(var t in this.Triggers) {
                    // Triggers are named by position, with the job id as group. Example: job 42
                    // with two triggers gives names "0" and "1" in group "42".
                    var qtrigger = t.Builder.WithIdentity(
                            string.Format("{0}", i++),
                            qjob.Key.Name
                        )
                        .ForJob(qjob)
                        .Build();
                    tasks.Add(
                        QuartzScheduler.Current.ScheduleJob(qtrigger)
                    );
                }
                // Waits for all scheduling calls together; any failure is thrown before the
                // commit.
                Task.WaitAll(tasks.ToArray());

                ctx.SaveChanges();
                ts.Commit();
            }
            // Only after a successful save does the job count as existing, which enables Key,
            // Refresh and Run.
            this.IsNew = false;
        }

        public List<executioninfo> ExecutionInfos {
            get {
                if(_executionInfos == null) {
                    // The upper bound is ExecutionsTo plus one day, exclusive. With To at midnight
                    // this covers the whole To day; results are sorted newest first.
                    var toplus1 = this.ExecutionsTo.AddDays(1);
                    _executionInfos = ctx.executioninfoes.Where(
                        ei => ei.scheduledjobid == this.ScheduledJob.scheduledjobid
                    ).Where(
                        ei => (ei.start >= this.ExecutionsFrom && ei.start < toplus1)
                    ).OrderByDescending(ei => ei.start).ToList();
                }

                return _executionInfos;
            }
        }

        /// <summary>
        /// IsRunning stops overlapping runs and disables the Run button. The finally block resets
        /// it even when TriggerJob throws.
        /// </summary>
        public async Task Run() {
            if(IsRunning) {
                return;
            }
            IsRunning = true;
            try {
                await QuartzScheduler.Current.TriggerJob(
                    new JobKey(ScheduledJob.scheduledjobid.ToString(), QuartzScheduler.DefaultGroupName)
                );
            } finally {
                IsRunning = false;
            }
        }

        public void Refresh() {
            // The flag stops nested calls from starting a second rebuild.
            if(IsRefreshing) {
                return;
            }
            IsRefreshing = true;
            if(this.IsNew) {
                this.State = JobState.New;
                this.ScheduledJob = new scheduledjob();
                this.Triggers = new ObservableCollection<TriggerVM> { new TriggerVM() };
                this.Description = string.Empty;
            } else {
                // A new context keeps earlier tracked entities from hiding database changes.
                this.ctx = new CsbehereDbContext();
                this.ScheduledJob = ctx.scheduledjobs.Find(this.ScheduledJob.scheduledjobid);

                // job must be set before Action and before any ActionDCtx assignment, since both
                // read its Detail.
                this.job = new QuartzJob(this.Key);
                // Each Quartz trigger is wrapped by its key. With none, one blank trigger is shown
                // so the editor always has one.
                if(this.job.Triggers.Any()) {
                    this.Triggers = new ObservableCollection<TriggerVM>(
                        this.job.Triggers.Select(qt => new TriggerVM(qt.Key))
                    );
                } else {
                    this.Triggers = new ObservableCollection<TriggerVM> { new TriggerVM() };
                }

                if(job.Detail == null) { // nelze načíst quartz job
                    this.Action = null;
                    this.State = JobState.NotFoundInQuartz;
                } else { //načtení jobu z Quartz subsystému proběhlo OK
                    // SingleOrDefault throws if two registered actions share the same JobType.
                    this.Action = JobActions.Actions.SingleOrDefault( // hledá implementaci daného typu plánované akce
                        ja => ja.JobType == job.Detail.JobType
                    );
                    if(this.Action == null) {
                        //nepodařilo se nalézt implementaci plánované akce
                        this.State = JobState.LoadingFailed;
                    } else if(!this.job.Triggers.Any()) { // nemá aktivační událost
                        this.State = JobState.Expired; // + nový
                        // The job has no triggers here, so a one-off interval trigger dated
                        // yesterday replaces the blank one for editing.
                        Triggers.Clear();
                        Triggers.Add(new TriggerVM {
                            IsRepeated = false,
                            ScheduleType = ScheduleType.Interval,
                            StartDateTime = DateTime.Now.AddDays(-1)
                        });
                    } else { // OK, akce existuje a má naplánovanou aktivační událost
                        this.State = JobState.OK;
                    }
                }

                try {
                    // If reading the Quartz description fails, the exception message is shown as
                    // the description.
                    this.Description = this.job.Description;
                } catch(Exception e) {
                    this.Description = e.Message;
                }
                // History is queried again from the new context on its next read.
                this.InvalidateExecutions();
            }
            IsRefreshing = false;
        }

        /// <summary>
        /// Identity is the database id only, matching IItemVM.Contains.
        /// </summary>
        public bool KeyEquals(JobVM other) {
            return this.ScheduledJob.scheduledjobid == other.ScheduledJob.scheduledjobid;
        }
        public System.Linq.Expressions.Expression<Func<JobVM, bool>> GetKeyComparer() {
            return other => this.ScheduledJob.scheduledjobid == other.ScheduledJob.scheduledjobid;
        }
        internal bool IsUserShowableException(Exception e, out string usermessage) {
            return ctx.IsUserShowableException(e, out usermessage);
        }

        bool _runJobCommandLock;

        public bool IsRunning {
            get { return _runJobCommandLock; }
            set { SetProperty(ref _runJobCommandLock, value); }
        }

        public bool IsRefreshing {get; private set;}

        /// <summary>
        /// Quartz-side view built by Refresh. It stays null for new jobs, which is why the
        /// ActionDCtx setter checks IsNew first.
        /// </summary>
        private QuartzJob job;
    }
}
