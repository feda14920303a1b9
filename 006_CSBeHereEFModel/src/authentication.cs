/*
 * Records one pass as a flat entity: who passed (personid, persondutyid, personkeyid), where
 * (authentdeviceid, terminalbuttonid, toareaid), when (requesttime, dbwritetime) and how
 * (authtype, rawwieganddata). Each property is stored through BaseModel's SetProperty under the
 * property's name. Apart from authenticationid, requesttime, authtype and dbwritetime, every
 * foreign id is nullable, so any of the others may be absent on a row. Object references mirror
 * most of the ids, but of the two work time change ids only deletedwtcid has one, deletedwtc, so
 * createdwtcid is followed by id alone. Equality and query matching use authenticationid only.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A pass: a person (by chip, software or terminal) at a device. deletedwtcid marks a pass taken back
    /// by a work time change; createdwtcid one that a work time change made.
    /// </summary>
    public class authentication : BaseModel, IKeyEquatable<authentication>, IComparableByKey<authentication> 
    {
        #region Primitive Properties
    
        private int _authenticationid;
        /// <summary>
        /// Person, duty and key ids are each nullable and independent. A pass may carry a personid
        /// with no personkeyid, for example when it did not come from a chip, and nothing here
        /// keeps the three consistent.
        /// </summary>
        private System.Nullable<int> _personid;
        private System.Nullable<int> _persondutyid;
        private System.Nullable<int> _personkeyid;
        /// <summary>
        /// requesttime and dbwritetime are non-nullable DateTime values. An instance that was never
        /// given a value therefore holds DateTime.MinValue rather than null, so a null check can't
        /// tell an unset time from a real one.
        /// </summary>
        private System.DateTime _requesttime;
        private System.Nullable<int> _activityid;
        /// <summary>
        /// The pass stores its own toareaid, separate from the device's toareaid. Changing the
        /// device's field later does not alter this one.
        /// </summary>
        private System.Nullable<int> _toareaid;
        private System.Nullable<int> _authenticationexportid;
        private System.Nullable<int> _authentdeviceid;
        private System.Nullable<int> _terminalbuttonid;
        private AuthType _authtype;
        private string _note;
        private System.DateTime _dbwritetime;
        /// <summary>
        /// deletedwtcid and createdwtcid are separate nullable ids, and this class does not stop
        /// both being set on the same row.
        /// </summary>
        private System.Nullable<int> _deletedwtcid;
        private System.Nullable<int> _createdwtcid;
        /// <summary>
        /// The setter only sees a new array reference. Changing bytes inside the current array
        /// bypasses SetProperty.
        /// </summary>
        private byte[] _rawwieganddata;
        private person _person;
        private personduty _personduty;
        private personkey _personkey;
        private activity _activity;
        /// <summary>
        /// The area reference here is named area rather than toarea, and this class links it to no
        /// id field by itself.
        /// </summary>
        private area _area;
        private authenticationexport _authenticationexport;
        private authentdevice _authentdevice;
        private terminal_buttons _terminal_buttons;
        /// <summary>
        /// The only work time change reference. It pairs by name with deletedwtcid, and
        /// createdwtcid has no counterpart.
        /// </summary>
        private worktimechange _deletedwtc;
        public int authenticationid
        {
            get { return _authenticationid; }
            set { this.SetProperty(ref _authenticationid, value, "authenticationid"); }
        }
        public System.Nullable<int> personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public System.Nullable<int> persondutyid
        {
            get { return _persondutyid; }
            set { this.SetProperty(ref _persondutyid, value, "persondutyid"); }
        }
        public System.Nullable<int> personkeyid
        {
            get { return _personkeyid; }
            set { this.SetProperty(ref _personkeyid, value, "personkeyid"); }
        }
        public System.DateTime requesttime
        {
            get { return _requesttime; }
            set { this.SetProperty(ref _requesttime, value, "requesttime"); }
        }
        public System.Nullable<int> activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }
        public System.Nullable<int> toareaid
        {
            get { return _toareaid; }
            set { this.SetProperty(ref _toareaid, value, "toareaid"); }
        }
        public System.Nullable<int> authenticationexportid
        {
            get { return _authenticationexportid; }
            set { this.SetProperty(ref _authenticationexportid, value, "authenticationexportid"); }
        }
        public System.Nullable<int> authentdeviceid
        {
            get { return _authentdeviceid; }
            set { this.SetProperty(ref _authentdeviceid, value, "authentdeviceid"); }
        }
        public System.Nullable<int> terminalbuttonid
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
        public System.DateTime dbwritetime
        {
            get { return _dbwritetime; }
            set { this.SetProperty(ref _dbwritetime, value, "dbwritetime"); }
        }
        public System.Nullable<int> deletedwtcid
        {
            get { return _deletedwtcid; }
            set { this.SetProperty(ref _deletedwtcid, value, "deletedwtcid"); }
        }
        public System.Nullable<int> createdwtcid
        {
            get { return _createdwtcid; }
            set { this.SetProperty(ref _createdwtcid, value, "createdwtcid"); }
        }
        public byte[] rawwieganddata
        {
            get { return _rawwieganddata; }
            set { this.SetProperty(ref _rawwieganddata, value, "rawwieganddata"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
        public virtual personduty personduty
        {
            get { return _personduty; }
            set { this.SetProperty(ref _personduty, value, "personduty"); }
        }
        public virtual personkey personkey
        {
            get { return _personkey; }
            set { this.SetProperty(ref _personkey, value, "personkey"); }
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
        public virtual authenticationexport authenticationexport
        {
            get { return _authenticationexport; }
            set { this.SetProperty(ref _authenticationexport, value, "authenticationexport"); }
        }
        public virtual authentdevice authentdevice
        {
            get { return _authentdevice; }
            set { this.SetProperty(ref _authentdevice, value, "authentdevice"); }
        }
        public virtual terminal_buttons terminal_buttons
        {
            get { return _terminal_buttons; }
            set { this.SetProperty(ref _terminal_buttons, value, "terminal_buttons"); }
        }
        public virtual worktimechange deletedwtc
        {
            get { return _deletedwtc; }
            set { this.SetProperty(ref _deletedwtc, value, "deletedwtc"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Matches by authenticationid alone, so two unsaved passes, both with id 0, are equal even
        /// when every other field differs. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(authentication other)
        {
            return authenticationid == other.authenticationid;
        }
    
        /// <summary>
        /// Captures this instance, so the id is read when the predicate runs. As an Expression it
        /// can be passed to IQueryable.Where and does not have to be compiled first.
        /// </summary>
        public Expression<Func<authentication, bool>> GetKeyComparer()
        {
            return other => authenticationid == other.authenticationid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
