/*
 * Records one software door opening on a controller: whether it was accepted, the optional person,
 * optional request and response times and a required database write time. It links to the
 * controller and the person through ids and navigations. Identity is dooropeningid.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A door of a controller opened from software for a person, granted or not (writeswdooropen).
    /// </summary>
    public class dooropening : BaseModel, IKeyEquatable<dooropening>, IComparableByKey<dooropening> 
    {
        #region Primitive Properties
    
        private int _dooropeningid;
        private int _controllerid;
        /// <summary>
        /// Nullable, so an opening can be stored with no person. The person navigation is then
        /// expected to be null as well.
        /// </summary>
        private System.Nullable<int> _personid;
        private bool _accepted;
        /// <summary>
        /// Both request and response times are nullable, so either may be missing. Any duration
        /// computed from them must handle null.
        /// </summary>
        private System.Nullable<System.DateTime> _requesttime;
        private System.Nullable<System.DateTime> _responsetime;
        /// <summary>
        /// Not nullable, unlike the two times above, so every row carries a write time.
        /// </summary>
        private System.DateTime _dbwritetime;
        private controller _controller;
        private person _person;
        public int dooropeningid
        {
            get { return _dooropeningid; }
            set { this.SetProperty(ref _dooropeningid, value, "dooropeningid"); }
        }
        public int controllerid
        {
            get { return _controllerid; }
            set { this.SetProperty(ref _controllerid, value, "controllerid"); }
        }
        public System.Nullable<int> personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public bool accepted
        {
            get { return _accepted; }
            set { this.SetProperty(ref _accepted, value, "accepted"); }
        }
        public System.Nullable<System.DateTime> requesttime
        {
            get { return _requesttime; }
            set { this.SetProperty(ref _requesttime, value, "requesttime"); }
        }
        public System.Nullable<System.DateTime> responsetime
        {
            get { return _responsetime; }
            set { this.SetProperty(ref _responsetime, value, "responsetime"); }
        }
        public System.DateTime dbwritetime
        {
            get { return _dbwritetime; }
            set { this.SetProperty(ref _dbwritetime, value, "dbwritetime"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual controller controller
        {
            get { return _controller; }
            set { this.SetProperty(ref _controller, value, "controller"); }
        }
        /// <summary>
        /// Navigation for personid. It can be null when personid is null.
        /// </summary>
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Only dooropeningid is compared. Accepted and time fields do not affect equality. other
        /// must not be null.
        /// </summary>
        public bool KeyEquals(dooropening other)
        {
            return dooropeningid == other.dooropeningid;
        }
    
        /// <summary>
        /// Query-ready form of KeyEquals. It reads this opening's id when the expression is
        /// evaluated.
        /// </summary>
        public Expression<Func<dooropening, bool>> GetKeyComparer()
        {
            return other => dooropeningid == other.dooropeningid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
