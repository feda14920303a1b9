/*
 * Shows a modal dialog for editing one shift's day, times and, optionally, hours, and hands the
 * edited values back through ref parameters only when the user confirms. Each Execute overload
 * builds a view model, sets it as the DataContext, waits on ShowDialog and, on a true result,
 * copies the model's properties back to the caller. ShiftEditorVMSimple holds a fixed from/to
 * pair. ShiftEditorVMFloating holds a window for the start, a window for the end and a standard
 * start, which isok checks against the start window. Both derive from ShiftEditorVMAnc, which owns
 * the day, the hours and the ▲/▼ step commands built by reflection.
 */
using CSBeHereEFModel;
using Lantavex.UI.Desktop;
using Lantavex.Base;
using Lantavex.UI.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Csbehere.Modules.WeekShedules
{
    /// <summary>
    /// Interaction logic for ShiftEditorV.xaml
    /// </summary>
    public partial class ShiftEditorV : Window
    {
        public ShiftEditorV()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult to true closes the window and makes ShowDialog return true, which
        /// is the only path on which Execute copies values back.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e) => this.DialogResult = true;

        /// <summary>
        /// Floating-shift variant. If the dialog is cancelled or closed, ShowDialog yields false or
        /// null, the ?? turns null into false, and every ref argument keeps the caller's value. A
        /// closed WPF window cannot be shown again, so one instance serves one Execute call.
        /// </summary>
        public bool Execute(ref EnumDay day, ref TimeSpan mindatetimefrom, ref TimeSpan maxdatetimefrom, ref TimeSpan mindatetimeto, ref TimeSpan maxdatetimeto, ref decimal hours, ref TimeSpan standarddatetimefrom)
        {
            ShiftEditorVMFloating vm = new ShiftEditorVMFloating(day, mindatetimefrom, maxdatetimefrom, mindatetimeto, maxdatetimeto, hours, standarddatetimefrom);
            this.DataContext = vm;
            if (this.ShowDialog() ?? false)
            {
                day = vm.day;
                mindatetimefrom = vm.mindatetimefrom;
                maxdatetimefrom = vm.maxdatetimefrom;
                mindatetimeto = vm.mindatetimeto;
                maxdatetimeto = vm.maxdatetimeto;
                hours = vm.hours;
                standarddatetimefrom = vm.standarddatetimefrom;
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Fixed shift with hours; the base constructor that takes hours makes the hours field
        /// visible.
        /// </summary>
        public bool Execute(ref EnumDay day, ref TimeSpan datetimefrom, ref TimeSpan datetimeto, ref decimal hours)
        {
            ShiftEditorVMSimple vm = new ShiftEditorVMSimple(day, datetimefrom, datetimeto, hours);
            this.DataContext = vm;
            if (this.ShowDialog() ?? false)
            {
                day = vm.day;
                datetimefrom = vm.datetimefrom;
                datetimeto = vm.datetimeto;
                hours = vm.hours;
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Fixed shift without hours: hoursvisible is Collapsed, and hours is neither passed in nor
        /// copied back.
        /// </summary>
        public bool Execute(ref EnumDay day, ref TimeSpan datetimefrom, ref TimeSpan datetimeto)
        {
            ShiftEditorVMSimple vm = new ShiftEditorVMSimple(day, datetimefrom, datetimeto);
            this.DataContext = vm;
            if (this.ShowDialog() ?? false)
            {
                day = vm.day;
                datetimefrom = vm.datetimefrom;
                datetimeto = vm.datetimeto;
                return true;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// Shared state for both dialog models: the day, the hours with change notification, whether
    /// hours are shown, and the step command table that derived constructors fill.
    /// </summary>
    internal abstract class ShiftEditorVMAnc : VMBase
    {
        public EnumDay day { get; set; }
        private decimal _hours;
        public decimal hours
        {
            get { return this._hours; }
            set { this.SetProperty(ref this._hours, value, nameof(hours)); }
        }
        public Visibility hoursvisible { get; }
        /// <summary>
        /// The ▲/▼ buttons repeat every cfg.shiftchangespeedInterval.Value milliseconds, the user's setting ShiftChangeSpeedInterval.
        /// </summary>
        public object cfg { get; } = new { shiftchangespeedInterval = new { Value = Properties.Settings.Default.ShiftChangeSpeedInterval } };
        /// <summary>
        /// The ▲/▼ buttons' commands, one per time; each moves its time by the step its button passes, "00:01" or
        /// "0-00:01" (0 - 00:01), and stays within the day.
        /// </summary>
        public Dictionary<string, ICommand> commands { get; } = new Dictionary<string, ICommand>();
        /// <summary>
        /// The property is looked up by name on the runtime type, so property must name a public
        /// TimeSpan property of the derived class; otherwise time is null and the command throws
        /// when run.
        /// </summary>
        protected void AddStepCommand(string key, string property)
        {
            PropertyInfo time = this.GetType().GetProperty(property);
            this.commands[key] = new RelayCommand<string>(step =>
            {
                // Splitting on '-' and folding the parsed pieces by subtraction turns the button's
                // text into one TimeSpan; a step without '-' is just its single parsed value.
                TimeSpan moved = (TimeSpan)time.GetValue(this) + step.Split('-').Select(TimeSpan.Parse).Aggregate((a, b) => a - b);
                // Wraps into one day: 00:00 minus a minute is -00:01, plus a day is 23:59, and mod
                // a day stays 23:59; 23:59 plus a minute is 24:00, plus a day is 48:00, and mod a
                // day is 00:00. Adding the day first keeps the remainder non-negative.
                time.SetValue(this, TimeSpan.FromTicks((moved.Ticks + TimeSpan.TicksPerDay) % TimeSpan.TicksPerDay));
                // Needed for ShiftEditorVMSimple, whose time properties are plain auto-properties
                // that raise nothing themselves.
                this.RaisePropertyChanged(property);
            });
        }
        public ShiftEditorVMAnc(EnumDay day, decimal hours)
        {
            this.hoursvisible = Visibility.Visible;
            this.day = day;
            this.hours = hours;
        }
        public ShiftEditorVMAnc(EnumDay day)
        {
            this.hoursvisible = Visibility.Collapsed;
            this.day = day;
        }
    }
    internal class ShiftEditorVMSimple : ShiftEditorVMAnc
    {
        public TimeSpan datetimefrom { get; set; }
        public TimeSpan datetimeto { get; set; }
        /// <summary>
        /// The same visibility names as in ShiftEditorVMFloating, with opposite values.
        /// </summary>
        public Visibility minmaxvisible { get { return Visibility.Collapsed; } }
        public Visibility simplevisible { get { return Visibility.Visible; } }
        /// <summary>
        /// A fixed shift has no constraint to check, so it is always valid.
        /// </summary>
        public bool isok { get { return true; } }
        public ShiftEditorVMSimple(EnumDay day, TimeSpan datetimefrom, TimeSpan datetimeto, decimal hours) : base(day, hours)
        {
            this.datetimefrom = datetimefrom;
            this.datetimeto = datetimeto;
            this.AddStepCommand("SetDatetimeFrom", nameof(datetimefrom));
            this.AddStepCommand("SetDatetimeTo", nameof(datetimeto));
        }
        public ShiftEditorVMSimple(EnumDay day, TimeSpan datetimefrom, TimeSpan datetimeto) : base(day)
        {
            this.datetimefrom = datetimefrom;
            this.datetimeto = datetimeto;
            this.AddStepCommand("SetDatetimeFrom", nameof(datetimefrom));
            this.AddStepCommand("SetDatetimeTo", nameof(datetimeto));
        }
    }
    /// <summary>
    /// Each setter raises isok after a real change, so anything bound to the validity flag follows
    /// every edit.
    /// </summary>
    internal class ShiftEditorVMFloating : ShiftEditorVMAnc
    {
        private TimeSpan _mindatetimefrom;
        public TimeSpan mindatetimefrom
        {
            get { return this._mindatetimefrom; }
            set { if (this.SetProperty(ref this._mindatetimefrom, value, nameof(mindatetimefrom))) this.RaisePropertyChanged(nameof(isok)); }
        }
        private TimeSpan _maxdatetimefrom;
        public TimeSpan maxdatetimefrom
        {
            get { return this._maxdatetimefrom; }
            set { if (this.SetProperty(ref this._maxdatetimefrom, value, nameof(maxdatetimefrom))) this.RaisePropertyChanged(nameof(isok)); }
        }
        private TimeSpan _mindatetimeto;
        public TimeSpan mindatetimeto
        {
            get { return this._mindatetimeto; }
            set { if (this.SetProperty(ref this._mindatetimeto, value, nameof(mindatetimeto))) this.RaisePropertyChanged(nameof(isok)); }
        }
        private TimeSpan _maxdatetimeto;
        public TimeSpan maxdatetimeto
        {
            get { return this._maxdatetimeto; }
            set { if (this.SetProperty(ref this._maxdatetimeto, value, nameof(maxdatetimeto))) this.RaisePropertyChanged(nameof(isok)); }
        }
        private TimeSpan _standarddatetimefrom;
        public TimeSpan standarddatetimefrom
        {
            get { return this._standarddatetimefrom; }
            set { if (this.SetProperty(ref this._standarddatetimefrom, value, nameof(standarddatetimefrom))) this.RaisePropertyChanged(nameof(isok)); }
        }
        public Visibility minmaxvisible { get { return Visibility.Visible; } }
        public Visibility simplevisible { get { return Visibility.Collapsed; } }
        /// <summary>
        /// The start window may wrap past midnight. With min 22:00 and max 02:00, max is below min,
        /// so the standard start passes at or after 22:00 or at or before 02:00: 23:00 and 01:00
        /// pass, 12:00 fails. Otherwise it must lie within min..max inclusive. The end window takes
        /// no part.
        /// </summary>
        public bool isok { get { return this.maxdatetimefrom < this.mindatetimefrom ? (this.standarddatetimefrom >= this.mindatetimefrom) || (this.standarddatetimefrom <= this.maxdatetimefrom) : (this.standarddatetimefrom >= this.mindatetimefrom) && (this.standarddatetimefrom <= this.maxdatetimefrom); } }
        public ShiftEditorVMFloating(EnumDay day, TimeSpan mindatetimefrom, TimeSpan maxdatetimefrom, TimeSpan mindatetimeto, TimeSpan maxdatetimeto, decimal hours, TimeSpan standarddatetimefrom) : base(day, hours)
        {
            this.mindatetimefrom = mindatetimefrom;
            this.maxdatetimefrom = maxdatetimefrom;
            this.mindatetimeto = mindatetimeto;
            this.maxdatetimeto = maxdatetimeto;
            this.standarddatetimefrom = standarddatetimefrom;
            this.AddStepCommand("SetMindatetimefrom", nameof(mindatetimefrom));
            this.AddStepCommand("SetMaxdatetimefrom", nameof(maxdatetimefrom));
            this.AddStepCommand("SetMindatetimeto", nameof(mindatetimeto));
            this.AddStepCommand("SetMaxdatetimeto", nameof(maxdatetimeto));
            this.AddStepCommand("SetStandarddatetimefrom", nameof(standarddatetimefrom));
        }
    }
}
