/*
 * Base for periodic jobs that use a one-shot timer, rearmed after each run, so runs never overlap
 * and each period counts from the end of one run. The started and paused flags and every rearm sit
 * under @lock, shared by TryStart, Pause, Resume, the ExecutionPeriod setter and Execute. The
 * first run comes one period after TryStart.
 */
using System;
using System.Threading;

namespace brironex.Scheduling
{
    /// <summary>
    /// Runs ScheduledTask every ExecutionPeriod on a timer thread. The next run is timed when a
    /// run ends, so a run may set executionPeriod for the period that follows it.
    /// </summary>
    abstract class AScheduledTask
    {
        protected TimeSpan executionPeriod;
        readonly Timer timer;
        readonly object @lock = new object();
        bool started;
        bool paused;

        protected AScheduledTask(TimeSpan period)
        {
            executionPeriod = period;
            // The timer is created disarmed, so nothing runs until TryStart.
            timer = new Timer(_ => Execute());
        }

        public TimeSpan ExecutionPeriod
        {
            get => executionPeriod;
            set
            {
                lock (@lock)
                {
                    executionPeriod = value;
                    if (started && !paused)
                        timer.Change(executionPeriod, Timeout.InfiniteTimeSpan);
                }
            }
        }

        public bool TryStart()
        {
            lock (@lock)
            {
                if (started)
                    return false;
                started = true;
                if (!paused)
                    timer.Change(executionPeriod, Timeout.InfiniteTimeSpan);
                return true;
            }
        }

        public void Pause()
        {
            lock (@lock)
            {
                paused = true;
                // A run already in progress still finishes, but its rearm sees paused and leaves
                // the timer stopped.
                timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            }
        }

        public void Resume()
        {
            lock (@lock)
            {
                paused = false;
                if (started)
                    timer.Change(executionPeriod, Timeout.InfiniteTimeSpan);
            }
        }

        void Execute()
        {
            try
            {
                ScheduledTask(DateTime.Now);
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so a failing run does not end the
                // schedule.
                EventLogWriter.WriteException(e, $"{GetType().Name}: ");
            }
            lock (@lock)
            {
                if (started && !paused)
                    timer.Change(executionPeriod, Timeout.InfiniteTimeSpan);
            }
        }

        protected abstract void ScheduledTask(DateTime executionStartedAt);
    }
}
