using CSBeHereEFModel;
using Csbehere.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilaLio.Utils
{
    /// <summary>
    /// Activity transformations of a work time rounding (activityxform) and of a duty
    /// (personduty_activityxform): a presence of the from-activity becomes the to-activity where
    /// the condition holds. A null from-activity stands for presences without an activity.
    /// </summary>
    public static class PresenceXForms
    {
        /// <summary>
        /// Works on single presences, before they are joined into blocks.
        /// </summary>
        public interface IFirstTransformer
        {
            IEnumerable<presence> Transform(presence p);
        }

        /// <summary>
        /// Works on joined blocks.
        /// </summary>
        public interface ITransformer
        {
            IEnumerable<concatenatedpresence> Transform(concatenatedpresence p);
        }

        public class shiftinstance
        {
            public shiftinstance(DateTime from, DateTime to)
            {
                this.from = from;
                this.to = to;
            }

            public DateTime from { get; }
            public DateTime to { get; }
        }

        private static bool Matches(activity a, activity fromactivity) => a?.activityid == fromactivity?.activityid;

        /// <summary>
        /// A presence of the from-activity that runs past midnight is cut there; the part after
        /// midnight becomes the to-activity. An open presence is cut at the first midnight after its
        /// start.
        /// </summary>
        public class OverMidnightTransformer : IFirstTransformer
        {
            private readonly activity _from;
            private readonly activity _to;

            public OverMidnightTransformer(activity from, activity to)
            {
                _from = from;
                _to = to;
            }

            public IEnumerable<presence> Transform(presence p)
            {
                var midnight = p.from?.Date.AddDays(1);
                if (!Matches(p.activity, _from) || midnight == null || (p.to.HasValue && p.to.Value <= midnight.Value))
                    return new[] { p };
                var after = Copy(p);
                after.from = midnight;
                after.OverrideActivity(_to);
                var before = Copy(p);
                before.to = midnight;
                return new[] { before, after };
            }

            private static presence Copy(presence p) => new presence
            {
                startauthentication = p.startauthentication,
                endauthentication = p.endauthentication,
                from = p.from,
                to = p.to,
                personid = p.personid,
                personduty = p.personduty,
                activity = p.activity,
                areaid = p.areaid
            };
        }

        /// <summary>
        /// The parts of a block of the from-activity that lie within one of the instances (shifts of
        /// a week schedule, holidays) become the to-activity; the rest keeps its activity. An open
        /// block is cut up to now and its last piece stays open.
        /// </summary>
        public class ScheduleTransformer : ITransformer
        {
            private readonly List<shiftinstance> _instances;
            private readonly activity _from;
            private readonly activity _to;
            private readonly DateTime _now;

            public ScheduleTransformer(IEnumerable<shiftinstance> instances, activity from, activity to, DateTime now)
            {
                _instances = instances.Where(i => i.to > i.from).OrderBy(i => i.from).ToList();
                _from = from;
                _to = to;
                _now = now;
            }

            public IEnumerable<concatenatedpresence> Transform(concatenatedpresence p) => Split(p).Select(s => s.piece);

            internal IEnumerable<(concatenatedpresence piece, bool transformed)> Split(concatenatedpresence p)
            {
                var end = p.to ?? _now;
                if (!Matches(p.activity, _from) || p.from == null || end <= p.from.Value)
                    return new[] { (p, false) };
                var cuts = new List<(DateTime from, DateTime to, bool inside)>();
                var cur = p.from.Value;
                foreach (var i in _instances.Where(i => i.to > cur && i.from < end))
                {
                    if (i.to <= cur)
                        continue;
                    if (i.from > cur)
                    {
                        cuts.Add((cur, i.from, false));
                        cur = i.from;
                    }
                    var e = i.to < end ? i.to : end;
                    cuts.Add((cur, e, true));
                    cur = e;
                }
                if (cur < end)
                    cuts.Add((cur, end, false));
                if (!cuts.Any(c => c.inside))
                    return new[] { (p, false) };
                return cuts.Select(c => (p.Piece(c.from, c.to == end ? p.to : c.to, c.inside ? _to : p.activity), c.inside)).ToList();
            }
        }

        /// <summary>
        /// Every transformer works on all pieces that the ones before it made.
        /// </summary>
        public static IEnumerable<presence> xformactivities_all(presence p, IEnumerable<IFirstTransformer> xforms)
        {
            IEnumerable<presence> pieces = new[] { p };
            foreach (var x in xforms)
                pieces = pieces.SelectMany(x.Transform).ToList();
            return pieces;
        }

        public static IEnumerable<concatenatedpresence> xformactivities_all(concatenatedpresence p, IEnumerable<ITransformer> xforms)
        {
            IEnumerable<concatenatedpresence> pieces = new[] { p };
            foreach (var x in xforms)
                pieces = pieces.SelectMany(x.Transform).ToList();
            return pieces;
        }

        /// <summary>
        /// The first transformer that changes a piece wins: a transformed piece is not offered to the
        /// transformers after it.
        /// </summary>
        public static IEnumerable<concatenatedpresence> xformactivities_ordered(concatenatedpresence p, List<ScheduleTransformer> xforms)
        {
            var done = new List<concatenatedpresence>();
            var pending = new List<concatenatedpresence> { p };
            foreach (var x in xforms)
            {
                var next = new List<concatenatedpresence>();
                foreach (var (piece, transformed) in pending.SelectMany(x.Split))
                    (transformed ? done : next).Add(piece);
                pending = next;
            }
            return done.Concat(pending).OrderBy(c => c.from).ToList();
        }
    }
}
