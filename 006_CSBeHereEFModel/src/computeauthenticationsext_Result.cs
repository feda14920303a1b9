/*
 * Holds the same eleven fields as computeauthentications_Result, in the same types, plus
 * presauthid. The two types share no base beyond BaseModel, so turning one row into the other
 * means copying the eleven shared values by hand. There are no object references or key
 * interfaces, and every property stores through SetProperty under its own name.
 */
namespace CSBeHereEFModel
{
    using System;
    using Lantavex.Base;
    
    public class computeauthenticationsext_Result : BaseModel 
    {
        #region Primitive Properties
    
        /// <summary>
        /// Not a declared key here, so duplicate authenticationid values across rows are not
        /// detected by this type.
        /// </summary>
        private int _authenticationid;
        private System.Nullable<int> _personid;
        /// <summary>
        /// Unset DateTime fields read as DateTime.MinValue, not null.
        /// </summary>
        private System.DateTime _requesttime;
        private System.Nullable<int> _toareaid;
        private System.Nullable<int> _persondutyid;
        private System.Nullable<int> _activityid;
        private string _note;
        private System.Nullable<int> _createdwtcid;
        private AuthType _authtype;
        private System.Nullable<int> _authentdeviceid;
        private System.DateTime _dbwritetime;
        /// <summary>
        /// The only field this type has beyond computeauthentications_Result. It is nullable, so
        /// read HasValue before using it, and no object reference resolves it to an entity.
        /// </summary>
        private System.Nullable<int> _presauthid;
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
        public System.DateTime requesttime
        {
            get { return _requesttime; }
            set { this.SetProperty(ref _requesttime, value, "requesttime"); }
        }
        public System.Nullable<int> toareaid
        {
            get { return _toareaid; }
            set { this.SetProperty(ref _toareaid, value, "toareaid"); }
        }
        public System.Nullable<int> persondutyid
        {
            get { return _persondutyid; }
            set { this.SetProperty(ref _persondutyid, value, "persondutyid"); }
        }
        public System.Nullable<int> activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }
        public string note
        {
            get { return _note; }
            set { this.SetProperty(ref _note, value, "note"); }
        }
        public System.Nullable<int> createdwtcid
        {
            get { return _createdwtcid; }
            set { this.SetProperty(ref _createdwtcid, value, "createdwtcid"); }
        }
        public AuthType authtype
        {
            get { return _authtype; }
            set { this.SetProperty(ref _authtype, value, "authtype"); }
        }
        public System.Nullable<int> authentdeviceid
        {
            get { return _authentdeviceid; }
            set { this.SetProperty(ref _authentdeviceid, value, "authentdeviceid"); }
        }
        public System.DateTime dbwritetime
        {
            get { return _dbwritetime; }
            set { this.SetProperty(ref _dbwritetime, value, "dbwritetime"); }
        }
        public System.Nullable<int> presauthid
        {
            get { return _presauthid; }
            set { this.SetProperty(ref _presauthid, value, "presauthid"); }
        }
    
        #endregion
    }
}
