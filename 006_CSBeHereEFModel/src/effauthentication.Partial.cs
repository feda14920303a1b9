/*
 * Describes one authentication event: the times it was requested and written to the database, its
 * authentication type, a note, and nullable ids for a person, person duty, activity, target area,
 * export, device, terminal button and creating record. Five of those links also have navigation
 * objects. Each setter goes through the base class's SetProperty with the property name as a
 * literal string. Identity here is not a single id but a composite of authenticationid,
 * requesttime, authtype and dbwritetime. KeyEquals and GetKeyComparer test the same four fields,
 * so matching in memory and in queries agree.
 */
using Lantavex.Base;
using Lantavex.Entity;
using DC;
using System;
using System.Linq.Expressions;

namespace CSBeHereEFModel
{
    public class effauthentication : BaseModel, IComparableByKey<effauthentication>
    {
        private int _authenticationid;
        private int? _personid;
        private int? _persondutyid;
        private DateTime _requesttime;
        private int? _activityid;
        private int? _toareaid;
        private int? _authenticationexportid;
        private int? _authentdeviceid;
        private int? _terminalbuttonid;
        private AuthType _authtype;
        private string _note;
        /// <summary>
        /// Part of the composite key, so two records with the same authenticationid but different
        /// write times are treated as different.
        /// </summary>
        private DateTime _dbwritetime;
        private int? _createdwtcid;
        private terminal_buttons _terminal_buttons;
        private authentdevice _authentdevice;
        private person _person;
        private activity _activity;
        /// <summary>
        /// The navigation fields are set apart from the nullable id fields above. A null id paired
        /// with a non-null object, or the reverse, is not prevented here.
        /// </summary>
        private area _area;

        public int authenticationid
        {
            get { return _authenticationid; }
            set { this.SetProperty(ref _authenticationid, value, "authenticationid"); }
        }

        public int? personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }

        public int? persondutyid
        {
            get { return _persondutyid; }
            set { this.SetProperty(ref _persondutyid, value, "persondutyid"); }
        }

        public DateTime requesttime
        {
            get { return _requesttime; }
            set { this.SetProperty(ref _requesttime, value, "requesttime"); }
        }

        public int? activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }

        public int? toareaid
        {
            get { return _toareaid; }
            set { this.SetProperty(ref _toareaid, value, "toareaid"); }
        }

        public int? authenticationexportid
        {
            get { return _authenticationexportid; }
            set { this.SetProperty(ref _authenticationexportid, value, "authenticationexportid"); }
        }

        public int? authentdeviceid
        {
            get { return _authentdeviceid; }
            set { this.SetProperty(ref _authentdeviceid, value, "authentdeviceid"); }
        }

        public int? terminalbuttonid
        {
            get { return _terminalbuttonid; }
            set { this.SetProperty(ref _terminalbuttonid, value, "terminalbuttonid"); }
        }

        public AuthType authtype
        {
            get { return _authtype; }
            set { this.SetProperty(ref _authtype, value, "authtype"); }
        }

        public string note
        {
            get { return _note; }
            set { this.SetProperty(ref _note, value, "note"); }
        }

        public DateTime dbwritetime
        {
            get { return _dbwritetime; }
            set { this.SetProperty(ref _dbwritetime, value, "dbwritetime"); }
        }

        public int? createdwtcid
        {
            get { return _createdwtcid; }
            set { this.SetProperty(ref _createdwtcid, value, "createdwtcid"); }
        }

        public virtual terminal_buttons terminal_buttons
        {
            get { return _terminal_buttons; }
            set { this.SetProperty(ref _terminal_buttons, value, "terminal_buttons"); }
        }

        public virtual authentdevice authentdevice
        {
            get { return _authentdevice; }
            set { this.SetProperty(ref _authentdevice, value, "authentdevice"); }
        }

        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }

        public virtual activity activity
        {
            get { return _activity; }
            set { this.SetProperty(ref _activity, value, "activity"); }
        }

        public virtual area area
        {
            get { return _area; }
            set { this.SetProperty(ref _area, value, "area"); }
        }

        /// <summary>
        /// Object.Equals boxes each value and calls its Equals. For the DateTime fields this
        /// compares ticks only, so two times with equal ticks but a different Kind still match. The
        /// leading true has no effect on the result. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(effauthentication other)
        {
            return true
                && Object.Equals(authenticationid, other.authenticationid)
                && Object.Equals(requesttime, other.requesttime)
                && Object.Equals(authtype, other.authtype)
                && Object.Equals(dbwritetime, other.dbwritetime)
                ;
        }

        /// <summary>
        /// Uses == where KeyEquals uses Object.Equals. For DateTime, == also compares ticks and
        /// ignores Kind, so the two methods agree. The lambda captures this instance, and its four
        /// values are read when the expression is evaluated.
        /// </summary>
        public Expression<Func<effauthentication, bool>> GetKeyComparer()
        {
            return other => authenticationid == other.authenticationid
                       && requesttime == other.requesttime
                       && authtype == other.authtype
                       && dbwritetime == other.dbwritetime
                       ;
        }
    }
}
