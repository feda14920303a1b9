/*
 * Edit model for one Quartz trigger. It maps scheduler trigger types to four UI schedule kinds:
 * Interval, Day, Week and Month. Setting Key reads an existing trigger into the editable fields.
 * Validate checks those fields for the chosen kind, and Builder turns them back into a
 * TriggerBuilder with a simple, calendar-interval, daily-time-interval or cron schedule. A null
 * Key marks a new trigger, which reports no next execution.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Lantavex.Base;
using Lantavex.UI.Generic;
using Csbehere.Modules.Scheduling.Quartz;
using Csbehere.Utils;
using Quartz;
using MilaLio.Scheduling;

namespace Csbehere.Modules.Scheduling
{
    public class TriggerVM : VMBase
    {
        private TriggerKey _key;
        public TriggerKey Key
        {
            get => _key;
            set
            {
                // Fields are filled only when the key actually changes. Fields the matched trigger
                // type does not set keep their previous values.
                if (SetProperty(ref _key, value))
                {
                    var qtrig = new QuartzTrigger(_key);
                    StartDateTime = qtrig.StartTime;
                    // A simple trigger is read as a one-shot Interval schedule, which is how
                    // Builder creates non-repeating intervals.
                    if (qtrig.Trigger is ISimpleTrigger st)
                    {
                        ScheduleType = ScheduleType.Interval;
                        IsRepeated = false;
                    }
                    else if (qtrig.Trigger is ICalendarIntervalTrigger cit)
                    {
                        // Day units map to the Day kind. Every other unit stays Interval, keeping
                        // its unit and count.
                        ScheduleType = (cit.RepeatIntervalUnit == IntervalUnit.Day ? ScheduleType.Day : ScheduleType.Interval);
                        Unit = cit.RepeatIntervalUnit;
                        UnitCount = cit.RepeatInterval;
                        IsRepeated = true;
                    }
                    else if (qtrig.Trigger is IDailyTimeIntervalTrigger dit)
                    {
                        ScheduleType = ScheduleType.Week;
                        DaysOfWeek = new ObservableCollection<DayOfWeek>(dit.DaysOfWeek);
                        StartTime = new TimeSpan(dit.StartTimeOfDay.Hour, dit.StartTimeOfDay.Minute, dit.StartTimeOfDay.Second);
                        // Equal start and end times of day mean a non-repeating weekly schedule,
                        // because Builder ends the day at the start time when IsRepeated is false.
                        if(dit.StartTimeOfDay.Hour == dit.EndTimeOfDay.Hour && 
                            dit.StartTimeOfDay.Minute == dit.EndTimeOfDay.Minute &&
                            dit.StartTimeOfDay.Second == dit.EndTimeOfDay.Second)
                        {
                            IsRepeated = false;
                            
                        }
                        else
                        {
                            IsRepeated = true;
                            Unit = dit.RepeatIntervalUnit;
                            UnitCount = dit.RepeatInterval;
                            EndTime = new TimeSpan(dit.EndTimeOfDay.Hour, dit.EndTimeOfDay.Minute, dit.EndTimeOfDay.Second);
                        }
                    }
                    else if (qtrig.Trigger is ICronTrigger ct)
                    {
                        // Expects the layout Builder writes: seconds, minutes, hours, day-of-month
                        // list, month, then day of week.
                        var cronparts = ct.CronExpressionString.Split(' ');
                        StartTime = new TimeSpan(int.Parse(cronparts[2]), int.Parse(cronparts[1]), int.Parse(cronparts[0]));
                        ScheduleType = ScheduleType.Month;
                        // Entries are single days or ranges, with L read as -1. For example,
                        // "1-3,15" gives 1,2,3,15 and "L" gives -1. A single day splits into one
                        // part, so First equals Last and the range has one element.
                        DaysOfMonth = new ObservableCollection<int>(cronparts[3]
                            .Split(',')
                            .Select(x => x.Split('-').Select(i => i.Replace("L", "-1")))
                            .Select(p => new {First = int.Parse(p.First()), Last = int.Parse(p.Last())})
                            .SelectMany(x => Enumerable.Range(x.First, x.Last - x.First + 1))
                            .OrderBy(z => z));
                    }
                    else
                    {
                        // Any other trigger type cannot be represented in this editor.
                        throw new NotSupportedException();
                    }
                }
            }
        }

        private bool _nextExecutionLoaded;
        private DateTime? _nextExecution;
        public DateTime? NextExecution
        {
            get
            {
                if(IsNew)
                    return null;
                // The value is fetched once per instance and later Key changes do not refresh it.
                if (!_nextExecutionLoaded)
                {
                    _nextExecutionLoaded = true;
                    _nextExecution = new QuartzTrigger(_key).NextFireTime;
                }
                return _nextExecution;
            }
        }

        public TriggerVM()
        {
        }

        public TriggerVM(TriggerKey key)
        {
            Key = key;
        }
        private ScheduleType _type;

        /// <summary>
        /// Returns false at the first broken rule for the current kind. Kinds with no case pass.
        /// </summary>
        internal bool Validate()
        {
            switch (ScheduleType)
            {
                case ScheduleType.Interval:
                case ScheduleType.Day:
                {
                    if (IsRepeated && UnitCount <= 0)
                        return false;
                    break;
                }
                case ScheduleType.Week:
                {
                    if (!DaysOfWeek.Any())
                        return false;
                    // Exactly 24 hours is still accepted.
                    if (StartTime < TimeSpan.Zero || StartTime > TimeSpan.FromHours(24))
                        return false;
                    if (IsRepeated)
                    {
                        if (UnitCount <= 0)
                            return false;
                        // The repeat unit must appear among the scheduler's DayIntervalUnits.
                        if (!QuartzScheduler.DayIntervalUnits.Any(kv => kv.Key == Unit))
                            return false;
                        // The end time may equal the start time but not precede it.
                        if ((EndTime < TimeSpan.Zero) || (EndTime < StartTime))
                            return false;
                    }
                    break;
                }
                case ScheduleType.Month:
                {
                    if (!DaysOfMonth.Any())
                        return false;
                    // The last-day-of-month marker must be the only selected day.
                    if ( DaysOfMonth.Any(dm => dm == QuartzScheduler.LastDayOfMonth) 
                        && DaysOfMonth.Any(dm => dm != QuartzScheduler.LastDayOfMonth))
                        return false;
                    if (StartTime < TimeSpan.Zero || StartTime > TimeSpan.FromHours(24))
                        return false;
                    break;
                }
            }
            return true;
        }

        public bool IsNew => Key == null;
        public ScheduleType ScheduleType
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        /// <summary>
        /// New triggers start at the moment the view model is created unless changed.
        /// </summary>
        private DateTime _startDateTime = DateTime.Now;
        public DateTime StartDateTime
        {
            get => _startDateTime;
            set => SetProperty(ref _startDateTime, value);
        }

        private bool _isRepeated;
        public bool IsRepeated
        {
            get => _isRepeated;
            set => SetProperty(ref _isRepeated, value);
        }

        private int _unitCount = 1;
        public int UnitCount
        {
            get => _unitCount;
            set => SetProperty(ref _unitCount, value);
        }

        private IntervalUnit _unit = IntervalUnit.Hour;
        public IntervalUnit Unit
        {
            get => _unit;
            set => SetProperty(ref _unit, value);
        }

        private ObservableCollection<DayOfWeek> _days = new ObservableCollection<DayOfWeek>();
        public ObservableCollection<DayOfWeek> DaysOfWeek
        {
            get => _days;
            set
            {
                // The DaysOfWeekAndChecked wrapper is built from this collection, so its change
                // must be announced by hand.
                if (SetProperty(ref _days, value))
                    RaisePropertyChanged("DaysOfWeekAndChecked");
            }
        }

        private TimeSpan _startTime = TimeSpan.Zero;
        public TimeSpan StartTime
        {
            get => _startTime;
            set => SetProperty(ref _startTime, value);
        }

        /// <summary>
        /// The default end time covers the rest of the day for repeating weekly schedules.
        /// </summary>
        private TimeSpan _endTime = new TimeSpan(23, 59, 59);
        public TimeSpan EndTime
        {
            get => _endTime;
            set => SetProperty(ref _endTime, value);
        }

        private ObservableCollection<int> _daysOfMonth = new ObservableCollection<int>();
        public ObservableCollection<int> DaysOfMonth
        {
            get => _daysOfMonth;
            set
            {
                if (SetProperty(ref _daysOfMonth, value))
                    RaisePropertyChanged("DaysOfMonthAndChecked");
            }
        }

        /// <summary>
        /// Builds the Quartz schedule for the current kind. Every repeating schedule uses
        /// do-nothing misfire handling.
        /// </summary>
        private IScheduleBuilder Schedule
        {
            get
            {
                IScheduleBuilder sb=null;
                
                switch (ScheduleType)
                {
                    case ScheduleType.Interval:
                        {
                            if (!IsRepeated)
                            {
                                var ssb = SimpleScheduleBuilder.Create();
                                // A one-shot uses QuartzScheduler.Invifinity as its interval, with
                                // next-with-remaining-count misfire handling.
                                ssb.WithInterval(QuartzScheduler.Invifinity).WithMisfireHandlingInstructionNextWithRemainingCount();
                                sb = ssb;
                            }
                            else
                            {
                                var csb = CalendarIntervalScheduleBuilder.Create();
                                sb = csb;
                                csb.WithInterval(UnitCount, Unit).WithMisfireHandlingInstructionDoNothing();
                            }
                            
                            break;
                        }
                    case ScheduleType.Day:
                        {
                            var csb = CalendarIntervalScheduleBuilder.Create();
                            // The Day kind ignores IsRepeated and always repeats every UnitCount
                            // days.
                            csb.WithInterval(UnitCount, IntervalUnit.Day).WithMisfireHandlingInstructionDoNothing();
                            sb = csb;
                            break;
                        }
                    case ScheduleType.Week:
                        {
                            var dtb = DailyTimeIntervalScheduleBuilder.Create();
                            sb = dtb;
                            dtb.OnDaysOfTheWeek(DaysOfWeek);
                            dtb.StartingDailyAt(new TimeOfDay(StartTime.Hours, StartTime.Minutes, StartTime.Seconds));
                            if (IsRepeated)
                            {
                                dtb.EndingDailyAt(new TimeOfDay(EndTime.Hours, EndTime.Minutes, EndTime.Seconds))
                                    .WithInterval(UnitCount, Unit).WithMisfireHandlingInstructionDoNothing();
                            }
                            else
                            {
                                // Ending at the start time gives one firing per selected day,
                                // which the Key setter reads back as not repeated.
                                dtb.EndingDailyAt(new TimeOfDay(StartTime.Hours, StartTime.Minutes, StartTime.Seconds));
                            }
                            break;
                        }
                    case ScheduleType.Month:
                        {
                            var sbcr = new StringBuilder();
                            // Cron fields go seconds, minutes, hours, the reverse of TimeSpan
                            // order.
                            sbcr.Append($"{StartTime.Seconds} {StartTime.Minutes} {StartTime.Hours} ");
                            var daysOfMonth = DaysOfMonth.OrderBy(i => i);
                            // First throws on an empty selection, which Validate rejects
                            // beforehand.
                            sbcr.Append(daysOfMonth.First() == QuartzScheduler.LastDayOfMonth ? "L" : daysOfMonth.First().ToString());
                            
                            int prev = daysOfMonth.First();
                            int span = 1;
                            
                            // Collapses consecutive days into ranges. For example, 1,2,3,5,7,8
                            // becomes "1-3,5,7-8": the gap before 5 closes "-3", 5 stands alone,
                            // and the final span emits "-8" after the loop.
                            foreach (var day in daysOfMonth.Skip(1))
                            {
                                if (day != prev + 1 )
                                {
                                    //na konci rozsahu
                                    if(span > 1)
                                        sbcr.Append($"-{prev}");

                                    sbcr.Append($",{day}");
                                    // Set to zero because the increment below counts the new day
                                    // as the first of its run.
                                    span = 0;
                                }
                                prev = day;
                                ++span;
                            }

                            if(span>1)
                                sbcr.Append($"-{prev}");

                            // Any month, with day of week left unspecified as cron requires when
                            // the day of month is given.
                            sbcr.Append(" * ?");
                            sb = CronScheduleBuilder.CronSchedule(sbcr.ToString()).WithMisfireHandlingInstructionDoNothing();
                            break;
                        }
                    default: throw new NotSupportedException();
                }
                return sb;
            }
        }

        /// <summary>
        /// Sets only the start time and schedule. Identity and job binding are left for the caller.
        /// </summary>
        public TriggerBuilder Builder => TriggerBuilder.Create()
            .StartAt(StartDateTime)
            .WithSchedule(Schedule);

        /// <summary>
        /// A new wrapper is created on every read, pairing all possible values with the currently
        /// selected ones.
        /// </summary>
        public ItemsAndChecked<int> DaysOfMonthAndChecked => new ItemsAndChecked<int>(QuartzScheduler.DaysOfMonth, DaysOfMonth);
        public ItemsAndChecked<DayOfWeek> DaysOfWeekAndChecked => new ItemsAndChecked<DayOfWeek>(QuartzScheduler.DaysOfWeek.Keys, DaysOfWeek);
    }
}
