/*
 * Holds one entry in a history of person key assignments: which key, which person if any, and
 * when, along with references to both records. Identity is pkahid alone, so entries for the same
 * key and person at different dates stay separate rows.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personkeyassignmenthistory : BaseModel, IKeyEquatable<personkeyassignmenthistory>, IComparableByKey<personkeyassignmenthistory> 
    {
        #region Primitive Properties
    
        private int _pkahid;
        private int _personkeyid;
        /// <summary>
        /// personid is nullable, so an entry can record a key with no person id. Nothing in this
        /// class ties this value to the person reference.
        /// </summary>
        private System.Nullable<int> _personid;
        /// <summary>
        /// assignmentdate is a non-nullable DateTime, so an entry built without setting it holds
        /// DateTime.MinValue.
        /// </summary>
        private System.DateTime _assignmentdate;
        private person _person;
        private personkey _personkey;
        public int pkahid
        {
            get
            {
                return _pkahid;
            }
            set
            {
                this.SetProperty(ref _pkahid, value, "pkahid");
            }
        }
        public int personkeyid
        {
            get
            {
                return _personkeyid;
            }
            set
            {
                this.SetProperty(ref _personkeyid, value, "personkeyid");
            }
        }
        public System.Nullable<int> personid
        {
            get
            {
                return _personid;
            }
            set
            {
                this.SetProperty(ref _personid, value, "personid");
            }
        }
        public System.DateTime assignmentdate
        {
            get
            {
                return _assignmentdate;
            }
            set
            {
                this.SetProperty(ref _assignmentdate, value, "assignmentdate");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get
            {
                return _person;
            }
            set
            {
                this.SetProperty(ref _person, value, "person");
            }
        }
        public virtual personkey personkey
        {
            get
            {
                return _personkey;
            }
            set
            {
                this.SetProperty(ref _personkey, value, "personkey");
            }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Only pkahid is compared, so two entries with pkahid 12 are equal even when their keys,
        /// persons or dates differ. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(personkeyassignmenthistory other)
        {
            return pkahid == other.pkahid;
        }
    
        public Expression<Func<personkeyassignmenthistory, bool>> GetKeyComparer()
        {
            // The expression reads this instance's pkahid when it is evaluated, not when it is
            // built.
            return other => pkahid == other.pkahid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
