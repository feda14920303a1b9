using CSBeHereEFModel;
using MilaLio.Data;
using MilaLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Csbehere.Utils
{
    /// <summary>
    /// One authentication of a person as the presence computation reads it.
    /// </summary>
    public class authforpresence
    {
        public int authenticationid { get; set; }
        public int personid { get; set; }
        public DateTime requesttime { get; set; }
        /// <summary>
        /// Not null for an entry into an area; null for a leave.
        /// </summary>
        public int? toareaid { get; set; }
        public personduty personduty { get; set; }
        public activity activity { get; set; }
        public string note { get; set; }
        public int? createdwtcid { get; set; }
        public int? presauthid { get; set; }
        public AuthorizationState authstate { get; set; }
        public AuthType authtype { get; set; }
        public int? authentdeviceid { get; set; }
    }

    /// <summary>
    /// A run of presences joined into one block (same activity, area and duty, each one starting
    /// where the previous ended). Transformations cut it into pieces; every piece keeps the block's
    /// original interval, activity and authentications.
    /// </summary>
    public class concatenatedpresence : presence
    {
        private readonly List<presence> _parts;
        private readonly activity _originalactivity;

        public concatenatedpresence(presence first)
        {
            _parts = new List<presence> { first };
            startauthentication = first.startauthentication;
            endauthentication = first.endauthentication;
            from = first.from;
            to = first.to;
            personid = first.personid;
            personduty = first.personduty;
            activity = first.activity;
            areaid = first.areaid;
            _originalactivity = first.activity;
            originalfrom = first.from;
            originalto = first.to;
        }

        private concatenatedpresence(concatenatedpresence block, DateTime? from, DateTime? to, activity act)
        {
            _parts = block._parts;
            _originalactivity = block._originalactivity;
            startauthentication = block.startauthentication;
            endauthentication = block.endauthentication;
            this.from = from;
            this.to = to;
            personid = block.personid;
            personduty = block.personduty;
            activity = act;
            areaid = block.areaid;
            originalfrom = block.originalfrom;
            originalto = block.originalto;
        }

        public DateTime? originalfrom { get; private set; }

        public DateTime? originalto { get; private set; }

        /// <summary>
        /// Set by concatenateworkandnonworkblocks: the piece touches the previous or the next piece,
        /// so that edge is no arrival or leave and is not rounded.
        /// </summary>
        internal bool joinedbefore { get; set; }

        internal bool joinedafter { get; set; }

        internal void Append(presence next)
        {
            _parts.Add(next);
            endauthentication = next.endauthentication;
            to = next.to;
            originalto = next.to;
        }

        internal concatenatedpresence Piece(DateTime? from, DateTime? to, activity act)
        {
            return new concatenatedpresence(this, from, to, act);
        }

        public activity getoriginalactivity() => _originalactivity;

        private IEnumerable<authforpresence> authentications =>
            _parts.SelectMany(p => new[] { p.startauthentication, p.endauthentication }).Where(a => a != null).Distinct();

        /// <summary>
        /// Authorized once any of its edits has been authorized.
        /// </summary>
        public bool isauthorized => authentications.Any(a => a.authstate == AuthorizationState.Authorized);

        public bool CanEditNote => startauthentication != null;

        public bool CanEditOrDelete() => startauthentication != null;

        public int? GetstartauthenticationidForEditing() => startauthentication?.authenticationid;

        public int? GetAuthenticationIdForDeleting() => startauthentication?.authenticationid;

        /// <summary>
        /// The authentications between the block's first and last one.
        /// </summary>
        public IEnumerable<int> GetinnerauthenticationidsForEditing() =>
            authentications.Where(a => a != startauthentication && a != endauthentication).Select(a => a.authenticationid);

        public IEnumerable<int> GetWtcidsToReallyAuthorize() =>
            authentications.Where(a => a.authstate == AuthorizationState.NotAuthorized && a.createdwtcid != null).Select(a => a.createdwtcid.Value).Distinct();

        public IEnumerable<int> presauthids => authentications.Where(a => a.presauthid != null).Select(a => a.presauthid.Value).Distinct();

        public IEnumerable<int> worktimechangeids => authentications.Where(a => a.createdwtcid != null).Select(a => a.createdwtcid.Value).Distinct();

        internal bool authorizationmissing => authentications.Any(a => a.authstate == AuthorizationState.NotAuthorized);

        internal bool isautoleave => endauthentication?.authtype == AuthType.AutoLeave;

        internal PresenceType presencetype =>
            worktimechangeids.Any() ? PresenceType.Edited : (startauthentication ?? endauthentication).authtype.IsSW() ? PresenceType.SW : PresenceType.HW;

        internal AuthState authstate
        {
            get
            {
                if (presencetype != PresenceType.Edited)
                    return AuthState.NotAuthorizable;
                if (authorizationmissing)
                    return AuthState.NotAuthorized;
                return authentications.Any(a => a.authstate == AuthorizationState.NotEvaluated) ? AuthState.Invalid : AuthState.Authorized;
            }
        }
    }

    /// <summary>
    /// A block piece with its interval rounded by the person's work time rounding.
    /// </summary>
    public class roundedpresence
    {
        public roundedpresence(concatenatedpresence basepresence, DateTime? roundedfrom, DateTime? roundedto)
        {
            this.basepresence = basepresence;
            this.roundedfrom = roundedfrom;
            this.roundedto = roundedto;
        }

        public concatenatedpresence basepresence { get; }

        public DateTime? from => basepresence.from;

        public DateTime? to => basepresence.to;

        public DateTime? roundedfrom { get; }

        public DateTime? roundedto { get; }

        public activity activity => basepresence.activity;

        public PresenceMode presencemode => basepresence.presencemode;

        public int personid => basepresence.personid;
    }

    /// <summary>
    /// A part of a presence (pause or time outside the fixed schedule) with the activity it counts as;
    /// a null activity does not count.
    /// </summary>
    public class simplefromtoactivity : Interval
    {
        public simplefromtoactivity(DateTime from, DateTime to, activity act) : base(from, to)
        {
            Activity = act;
        }

        public activity Activity { get; }
    }

    public class blockpresence_etc
    {
        public computeblockpresence_Result bp { get; set; }
        public vacation vac { get; set; }
        public activity act { get; set; }
        public personduty personduty { get; set; }
    }

    /// <summary>
    /// One counted interval of a person: a piece of a rounded presence (pauses cut out), a pause, or
    /// a block presence (vacation, holiday).
    /// </summary>
    public class onepresence
    {
        private readonly bool _authorizationmissing;

        public onepresence(activity activity, DateTime? rawfrom, DateTime? rawto, DateTime? from, DateTime? to, bool authorizationmissing)
        {
            this.activity = activity;
            this.rawfrom = rawfrom;
            this.rawto = rawto;
            this.from = from;
            this.to = to;
            _authorizationmissing = authorizationmissing;
        }

        public activity activity { get; }

        public DateTime? rawfrom { get; }

        public DateTime? rawto { get; }

        public DateTime? from { get; }

        /// <summary>
        /// Null while the presence is open; its length then runs to now.
        /// </summary>
        public DateTime? to { get; }

        public int? vacationid { get; set; }

        public int? holidayid { get; set; }

        public int? areaid { get; set; }

        public string note { get; set; }

        public int? mealtickets { get; set; }

        public string description =>
            vacationid != null || holidayid != null
                ? string.Format("{0:d.M.}", from)
                : string.Format("{0:d.M. H:mm}-{1:H:mm}", from, to);

        public bool authorizationmissing() => _authorizationmissing;

        public string TimeDescription() => description;

        /// <summary>
        /// The length from since on: 8:00-16:00 with since 12:00 gives 4 h.
        /// </summary>
        public TimeSpan getlength(DateTime since) => getlength(since, DateTime.MaxValue);

        internal TimeSpan getlength(DateTime since, DateTime until)
        {
            var f = from.HasValue && from.Value > since ? from.Value : since;
            var t = to ?? DateTime.Now;
            if (t > until)
                t = until;
            return t > f ? t - f : TimeSpan.Zero;
        }
    }

    /// <summary>
    /// The counted presence of one person under one duty (or under none).
    /// </summary>
    public class combinedpresences
    {
        public int personid { get; set; }
        public person person { get; set; }
        public personduty personduty { get; set; }
        public int? persondutyid => personduty?.persondutyid;
        public List<onepresence> presence { get; set; }
    }

    /// <summary>
    /// Combined presence of a duty, with the duty's reporting and wage settings.
    /// </summary>
    public class enrichedcombinedpresences : combinedpresences
    {
        public ReportingType reportingtype => personduty.reportingtype;
        public decimal? dayhours => personduty.dayhours;
        public decimal? hourlywage => personduty.hourlywage;
        public decimal? fixedwage => personduty.fixedwage;
        public decimal? mealticketsafterhours => personduty.mealticketafterhours;

        public IEnumerable<onepresence> GetUnauthorized() => presence.Where(p => p.authorizationmissing());
    }

    public static class mealticketcomputations
    {
        /// <summary>
        /// A day whose counted work (block presences aside) reaches mealticketsafterhours gives one
        /// meal ticket, set on the day's first presence; every other presence gets 0.
        /// </summary>
        public static void fillmealtickes(IEnumerable<onepresence> presences, decimal? mealticketsafterhours)
        {
            foreach (var p in presences)
                p.mealtickets = 0;
            if (mealticketsafterhours == null)
                return;
            var limit = TimeSpan.FromHours((double)mealticketsafterhours.Value);
            var workdays = presences
                .Where(p => p.from.HasValue && p.vacationid == null && p.holidayid == null && (p.activity?.presencemode ?? PresenceMode.PresenceMode).ToBeIncluded())
                .GroupBy(p => p.from.Value.Date);
            foreach (var day in workdays)
            {
                if (day.Aggregate(TimeSpan.Zero, (sum, p) => sum + p.getlength(day.Key)) >= limit)
                    day.OrderBy(p => p.from).First().mealtickets = 1;
            }
        }
    }
}
