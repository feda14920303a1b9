/*
 * Records one run of a scheduled job: its start and finish times, an optional scheduled time and
 * trigger number, a success flag, a result text and an optional link to an exception log.
 * scheduledjobid is a plain int while exceptionlogid is nullable, and each has a navigation object
 * that is set apart from the id. Identity is executioninfoid alone. Duration is computed from the
 * two timestamps and is not stored.
 */
using Lantavex.Base;
using Lantavex.Entity;
using System;
using System.Linq.Expressions;

namespace CSBeHereEFModel
{
    public class executioninfo : BaseModel, IComparableByKey<executioninfo>
    {
        private int _executioninfoid;
        private int _scheduledjobid;
        private DateTime _start;
        private DateTime _finish;
        /// <summary>
        /// Nullable, unlike start and finish, so a run with no scheduled time stores null here.
        /// </summary>
        private DateTime? _scheduled;
        private int? _triggerno;
        private bool _success;
        private string _result;
        private int? _exceptionlogid;
        private exceptionlog _exceptionlog;
        private scheduledjob _scheduledjob;

        public int executioninfoid
        {
            get { return _executioninfoid; }
            set { this.SetProperty(ref _executioninfoid, value, "executioninfoid"); }
        }

        public int scheduledjobid
        {
            get { return _scheduledjobid; }
            set { this.SetProperty(ref _scheduledjobid, value, "scheduledjobid"); }
        }

        public DateTime start
        {
            get { return _start; }
            set { this.SetProperty(ref _start, value, "start"); }
        }

        public DateTime finish
        {
            get { return _finish; }
            set { this.SetProperty(ref _finish, value, "finish"); }
        }

        public DateTime? scheduled
        {
            get { return _scheduled; }
            set { this.SetProperty(ref _scheduled, value, "scheduled"); }
        }

        public int? triggerno
        {
            get { return _triggerno; }
            set { this.SetProperty(ref _triggerno, value, "triggerno"); }
        }

        public bool success
        {
            get { return _success; }
            set { this.SetProperty(ref _success, value, "success"); }
        }

        public string result
        {
            get { return _result; }
            set { this.SetProperty(ref _result, value, "result"); }
        }

        public int? exceptionlogid
        {
            get { return _exceptionlogid; }
            set { this.SetProperty(ref _exceptionlogid, value, "exceptionlogid"); }
        }

        public virtual exceptionlog exceptionlog
        {
            get { return _exceptionlog; }
            set { this.SetProperty(ref _exceptionlog, value, "exceptionlog"); }
        }

        public virtual scheduledjob scheduledjob
        {
            get { return _scheduledjob; }
            set { this.SetProperty(ref _scheduledjob, value, "scheduledjob"); }
        }

        /// <summary>
        /// finish minus start, so the span is negative when finish is earlier. While finish still
        /// holds its default DateTime.MinValue, any real start time gives a large negative span.
        /// </summary>
        public TimeSpan Duration => finish - start;

        /// <summary>
        /// Only executioninfoid is compared. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(executioninfo other) => executioninfoid == other.executioninfoid;
        public Expression<Func<executioninfo, bool>> GetKeyComparer() => other => executioninfoid == other.executioninfoid;
    }
}
