/*
 * Registers the week schedule list as a module and backs it with a table view model that loads
 * schedules and guards their deletion. WeekSchedulesV hands its inner grid to WeekSchedulesVM.
 * FillItems reads the schedules with their shifts in a short-lived context. DeleteCheck refuses
 * deletion while a role area, role device, activity transform or role terminal button refers to a
 * selected schedule, and otherwise asks for confirmation.
 */
using CSBeHereEFModel;
using Lantavex.Base;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;

namespace Csbehere.Modules.WeekShedules
{
    /// <summary>
    /// Gives the base attribute the module key, its tree position, its label and the access levels
    /// it supports; the attribute is applied to WeekSchedulesV.
    /// </summary>
    internal class WeekSchedulesModuleInfo: Lantavex.UI.Desktop.ModuleInfoAttribute
    {
        public WeekSchedulesModuleInfo():base("WeekSchedules",TreePositions.BazovaData.Cas,Csbehere.Properties.Labels.TydenniRozvrhy,AccessLevelNames.FullAndReadOnly) { }
    }

    [WeekSchedulesModuleInfo()]
    [Utils.ItemShower(typeof(CSBeHereEFModel.weekschedule))]
    public partial class WeekSchedulesV
    {
        public WeekSchedulesV()
        {
            this.InitializeComponent();
            this.DataContext= new WeekSchedulesVM(this.maingridandstats.InnerGrid);
        }
    }
    public class WeekSchedulesVM : TableVMBase<weekschedule, WeekScheduleV, WeekScheduleVM>
    {
        protected override string GenericTitle { get; } = "Týdenní rozvrhy";
        public WeekSchedulesVM(System.Windows.Controls.DataGrid maingrid) : base(maingrid)
        {

        }
        protected override void FillItems()
        {
            using (CsbehereDbContext dbcontext = new CsbehereDbContext())
            {
                // Categories are loaded into the same context first, so they are tracked together
                // with the schedules read next.
                dbcontext.weekschedcategories.Load();
                // The ObservableCollection constructor runs the query here, inside the using
                // block, so the schedules and their included shifts are read, ordered by name,
                // before the context is disposed.
                this.Items = new System.Collections.ObjectModel.ObservableCollection<weekschedule>(dbcontext.weekschedules.Include(ws => ws.shifts).OrderBy(ws => ws.name));
            }
        }
        protected override bool DeleteCheck(IEnumerable<weekschedule> items)
        {
            // With no items the array is empty, nothing below matches, and only the confirmation
            // is shown.
            int[] selectedweekscheduleids = items.Select(i => i.weekscheduleid).ToArray();
            using (CsbehereDbContext dbcontext = new CsbehereDbContext())
            {
                // Checks run in a fixed order: role areas, role devices, activity transforms, then
                // terminal buttons. The first reference found is reported, with its names read
                // while the context is open, and stops the deletion, so only one blocking use is
                // shown at a time.
                rolearea usedrolearea = dbcontext.roleareas.FirstOrDefault(ra => selectedweekscheduleids.Any(sws => sws == ra.weekscheduleid));
                if (usedrolearea != null)
                {
                    System.Windows.MessageBox.Show("Rozvrh \"" + usedrolearea.weekschedule.name + "\" je použit v roli \"" + usedrolearea.role.name + "\" pro přístup do oblasti \"" + usedrolearea.area.name + "\" a nelze jej tedy smazat!");
                    return false;
                }
                roledevice usedroledevice = dbcontext.roledevices.FirstOrDefault(rd => selectedweekscheduleids.Any(sws => sws == rd.weekscheduleid));
                if (usedroledevice != null)
                {
                    System.Windows.MessageBox.Show("Rozvrh \"" + usedroledevice.weekschedule.name + "\" je použit v roli \"" + usedroledevice.role.name + "\" pro přístup zařízením \"" + usedroledevice.authentdevice.name + "\" a nelze jej tedy smazat!");
                    return false;
                }
                activityxform rf = dbcontext.activityxforms.FirstOrDefault(rd => selectedweekscheduleids.Any(sws => sws == rd.weekscheduleid));
                if(rf!= null)
                {
                    System.Windows.MessageBox.Show("Rozvrh \"" + rf.weekschedule.name + "\" je použit v zaokrouhlování " + rf.worktimerounding.name + " pro transformaci aktivity \"" + rf.fromactivity.name + "\" na aktivitu \"" + rf.toactivity.name + "\" a nelze jej tedy smazat!");
                    return false;
                }
                roleterminalbutton rt = dbcontext.roleterminalbuttons.FirstOrDefault(rd => selectedweekscheduleids.Any(sws => sws == rd.weekscheduleid));
                if (rt != null)
                {
                    System.Windows.MessageBox.Show("Rozvrh \"" + rt.weekschedule.name + "\" je použit v roli \"" + rt.role.name + "\" pro přístup k tlačítku \"" + rt.terminal_buttons.caption + "\" a nelze jej tedy smazat!");
                    return false;
                }
            }
            // Reached only when no reference exists; returns true only on Yes, and lists every
            // selected schedule name separated by commas.
            return System.Windows.MessageBox.Show("Opravdu si přejete odstranit týdenní rozvrh/y " + String.Join(", ",items.Select(i => i.name)) + "?", "Odstranění týdenního rozvrhu", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning)==System.Windows.MessageBoxResult.Yes;
        }
    }

    /// <summary>
    /// Interaction logic for WeekScheduleV.xaml
    /// </summary>
    public partial class WeekScheduleV : Lantavex.UI.Desktop.UserControlBase
    {
        public WeekScheduleV()
        {
            this.InitializeComponent();
        }
    }
}
