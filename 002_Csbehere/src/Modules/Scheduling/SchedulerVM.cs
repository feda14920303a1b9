/*
 * Grid view model for scheduled jobs. FillItems makes sure the process-wide Quartz scheduler
 * exists, then loads the scheduledjob rows into JobVM items through a context held in a field.
 * Deleting selected jobs first removes their rows in one batch statement and checks the affected
 * count. Only then are the matching Quartz jobs deleted. Toolbar buttons expose add, edit, refresh
 * and delete, each with a keyboard shortcut.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using CSBeHereEFModel;
using Csbehere.Modules.Scheduling.Quartz;
using Csbehere.Utils;
using Quartz;
using MilaLio.Scheduling;
using Z.EntityFramework.Plus;

namespace Csbehere.Modules.Scheduling
{
    public class SchedulerVM : TableVMBase<JobVM, JobV, JobEditorVM>
    {

        public SchedulerVM(DataGrid maingrid) : base(maingrid) { }

        private TriggerVM _currentTrigger;
        public TriggerVM CurrentTrigger  
        {
            get => _currentTrigger;
            set => SetProperty(ref _currentTrigger, value);
        }

        /// <summary>
        /// Owned by this view model. Each reload disposes it and creates a new one, so the items
        /// always track entities of the current context.
        /// </summary>
        private CsbehereDbContext ctx;
        
        private void InitializeScheduler()
        {
            // The scheduler is shared. Only the first fill builds it, from the "quartz"
            // configuration section and the database connection string.
            if (QuartzScheduler.Current != null)
                return;

            QuartzScheduler.BuildScheduler(
                (System.Collections.Specialized.NameValueCollection) ConfigurationManager.GetSection("quartz"),
                CsbehereDbContext.SqlConnectionString);
        }


        protected override void FillItems()
        {
            InitializeScheduler();
            ctx?.Dispose();
            ctx = new CsbehereDbContext();
            // Load fills the Local cache, which is then projected into one JobVM per tracked
            // entity.
            ctx.scheduledjobs.Load();

            Items = new ObservableCollection<JobVM>(ctx.scheduledjobs.Local.Select(sj => new JobVM(sj)));
        }

        protected override void RemoveItemsFromDB(CsbehereDbContext ctx, List<JobVM> vms)
        {
            var scheduledJobs = vms.Select(vm => vm.ScheduledJob).ToList();
            // ORs together the key predicate of each selected job. First throws if no view models
            // are passed.
            var sjKeyComparer = scheduledJobs.First().GetKeyComparer();
            foreach (scheduledjob sj in scheduledJobs.Skip(1)) 
                sjKeyComparer = sjKeyComparer.OrElse(sj.GetKeyComparer());

            // Caps the batch delete at one row more than expected. For example, with 3 selected
            // jobs at most 4 rows can go, and any count other than 3 triggers the exception below.
            int i = ctx.Set<scheduledjob>().Where(sjKeyComparer).Take(scheduledJobs.Count+1).Delete();

            // The rows are already deleted when this throws, and the Quartz jobs are then left
            // untouched.
            if (i != scheduledJobs.Count)
            {
                throw new System.Exception("Smazani selhalo, neočkávaný počet zasažených řádek");
            }
            // Starts all Quartz job deletions together and blocks until every one finishes.
            var scheduleTasks = vms.Select(vm => vm.Key).Select(k => QuartzScheduler.Current.DeleteJob(k)).ToArray();
            Task.WaitAll(scheduleTasks);

        }

        private RelayCommand<JobVM> _runJobCommand;
        public RelayCommand<JobVM> RunJobCommand =>
            _runJobCommand ?? (_runJobCommand =
                new RelayCommand<JobVM>(async (qj) => await qj.Run(), (qj) => qj?.IsRunning == false));

        private RelayCommand<object> _addJobCommand;
        public RelayCommand<object> AddJobCommand =>
            _addJobCommand ?? (_addJobCommand =
                new RelayCommand<object>((o) => OpenDetailForAppend(), (o) => CanInsert));

        private bool _isRefreshing;
        public bool IsRefreshing 
        
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        protected override string GenericTitle => "Plánované akce";
 
        protected override void CreateContextButtons(List<ButtonData> list)
        {
            // Buttons appear in this order: new (Ctrl+N), edit (F2), refresh (F5), delete
            // (Ctrl+Delete).
            list.AddRange(new ButtonData[]
            {
                new ButtonData()
                {
                    Command = AddJobCommand,
                    Label = $"Nová akce",
                    Drawing = (System.Windows.Media.Drawing) Application.Current.FindResource("DG_New"),
                    Key = System.Windows.Input.Key.N,
                    Modifiers = System.Windows.Input.ModifierKeys.Control
                },
                new ButtonData()
                {
                    Command = EditItem,
                    Label = $"Upravit",
                    Drawing = (System.Windows.Media.Drawing) Application.Current.FindResource("DG_Edit"),
                    Key = System.Windows.Input.Key.F2
                },
                new ButtonData()
                {
                    Command = new RelayCommand<object>(o => RefreshData(), o => !IsRefreshing),
                    Label = $"Aktualizovat",
                    Drawing = (System.Windows.Media.Drawing) Application.Current.FindResource("DG_Refresh"),
                    Key = System.Windows.Input.Key.F5
                },  
                new ButtonData()
                {
                    Command = new RelayCommand<object>(o => RemoveSelectedItems(), o => CanDelete),
                    Label = "Smazat",
                    Drawing = (System.Windows.Media.Drawing) Application.Current.FindResource("DG_Delete"),
                    Key = System.Windows.Input.Key.Delete,
                    Modifiers = System.Windows.Input.ModifierKeys.Control
                },
                
            });
            
        }
        
      
        protected override bool DeleteWarning()
        {
            // Confirms only when the user answers OK. The prompt lists the count and friendlyname
            // of each selected job.
            return MessageBox.Show($"Opravdu smazat tyto ({SelectedItems.Count}) akce: {string.Join(", ", SelectedItemsTyped.Select(jvm => jvm.ScheduledJob.friendlyname))}? Smazáním akcí dojde i k odstranění historie jejich vykonávání.",
                       "Smazání akce", MessageBoxButton.OKCancel) 
                   == MessageBoxResult.OK;
        }
    }
}
