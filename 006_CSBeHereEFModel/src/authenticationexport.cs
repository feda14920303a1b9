/*
 * Groups exported passes under one export record: the export's exportdate, the optional personid
 * of the person who ran it, and an authentications collection holding the passes it covers. The
 * constructor seeds that collection, so a new export can take passes at once, and identity rests
 * on authenticationexportid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// One export of passes to an outside system, by the person who ran it.
    /// </summary>
    public class authenticationexport : BaseModel, IKeyEquatable<authenticationexport>, IComparableByKey<authenticationexport> 
    {
        /// <summary>
        /// Starting with an empty HashSet means authentications is non-null on a fresh instance.
        /// The setter still accepts any ICollection, including null, and that replaces the set.
        /// HashSet tells duplicates apart by the elements' Equals and GetHashCode, not by
        /// KeyEquals.
        /// </summary>
        public authenticationexport()
        {
            this.authentications = new HashSet<authentication>();
        }
    
        #region Primitive Properties
    
        private int _authenticationexportid;
        /// <summary>
        /// Non-nullable, so this reads DateTime.MinValue until it is set.
        /// </summary>
        private System.DateTime _exportdate;
        private System.Nullable<int> _personid;
        private person _person;
        private ICollection<authentication> _authentications;
        public int authenticationexportid
        {
            get { return _authenticationexportid; }
            set { this.SetProperty(ref _authenticationexportid, value, "authenticationexportid"); }
        }
        public System.DateTime exportdate
        {
            get { return _exportdate; }
            set { this.SetProperty(ref _exportdate, value, "exportdate"); }
        }
        public System.Nullable<int> personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
        public virtual ICollection<authentication> authentications
        {
            get { return _authentications; }
            set { this.SetProperty(ref _authentications, value, "authentications"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares ids only, so exports that both still have id 0 are equal. A null other throws
        /// NullReferenceException.
        /// </summary>
        public bool KeyEquals(authenticationexport other)
        {
            return authenticationexportid == other.authenticationexportid;
        }
    
        /// <summary>
        /// The id is read from this instance each time the predicate is evaluated.
        /// </summary>
        public Expression<Func<authenticationexport, bool>> GetKeyComparer()
        {
            return other => authenticationexportid == other.authenticationexportid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
