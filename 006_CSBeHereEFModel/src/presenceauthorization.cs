/*
 * Records one authorization act: when it happened, an optional id of who gave it, and a person
 * navigation link. Identity is presauthid alone, so two records with the same time and authorizer
 * but different ids are distinct.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// One act of authorizing work time changes and vacations, by the person authorizedby.
    /// </summary>
    public class presenceauthorization : BaseModel, IKeyEquatable<presenceauthorization>, IComparableByKey<presenceauthorization> 
    {
        #region Primitive Properties
    
        private int _presauthid;
        /// <summary>
        /// This is non-nullable, so an instance never given a time holds DateTime.MinValue.
        /// </summary>
        private System.DateTime _authorizedat;
        /// <summary>
        /// This is nullable, so a record may carry no authorizer id, and nothing here checks it
        /// against the person reference.
        /// </summary>
        private System.Nullable<int> _authorizedby;
        private person _person;
        public int presauthid
        {
            get { return _presauthid; }
            set { this.SetProperty(ref _presauthid, value, "presauthid"); }
        }
        public System.DateTime authorizedat
        {
            get { return _authorizedat; }
            set { this.SetProperty(ref _authorizedat, value, "authorizedat"); }
        }
        public System.Nullable<int> authorizedby
        {
            get { return _authorizedby; }
            set { this.SetProperty(ref _authorizedby, value, "authorizedby"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Only presauthid counts, and authorizedat and authorizedby play no part. A null other
        /// throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(presenceauthorization other)
        {
            return presauthid == other.presauthid;
        }
    
        /// <summary>
        /// Built over this instance's presauthid, which is read when the expression is evaluated.
        /// </summary>
        public Expression<Func<presenceauthorization, bool>> GetKeyComparer()
        {
            return other => presauthid == other.presauthid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
