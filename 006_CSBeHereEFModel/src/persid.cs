/*
 * Links one person to an identifier in one numbering set. It holds the numeric key persidid, the
 * foreign numbers persidsetid and personid with their navigation objects, the identifier text
 * persid1 and the ismain flag. KeyEquals and GetKeyComparer match rows on persidid only, the first
 * in memory and the second as an expression for queries.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// External id of a person in one numbering set; ismain marks the id used for export.
    /// </summary>
    public class persid : BaseModel, IKeyEquatable<persid>, IComparableByKey<persid> 
    {
        #region Primitive Properties
    
        private int _persidid;
        private int _persidsetid;
        private int _personid;
        private string _persid1;
        private bool _ismain;
        private persidset _persidset;
        private person _person;
        public int persidid
        {
            get { return _persidid; }
            set { this.SetProperty(ref _persidid, value, "persidid"); }
        }
        public int persidsetid
        {
            get { return _persidsetid; }
            set { this.SetProperty(ref _persidsetid, value, "persidsetid"); }
        }
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        /// <summary>
        /// Holds the identifier text itself, which is separate from the numeric key persidid.
        /// </summary>
        public string persid1
        {
            get { return _persid1; }
            set { this.SetProperty(ref _persid1, value, "persid1"); }
        }
        public bool ismain
        {
            get { return _ismain; }
            set { this.SetProperty(ref _ismain, value, "ismain"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual persidset persidset
        {
            get { return _persidset; }
            set { this.SetProperty(ref _persidset, value, "persidset"); }
        }
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(persid other)
        {
            // Compares persidid only. Two rows that carry the same persid1 in the same set but
            // have different keys are not equal, while unsaved rows with key 0 are all equal.
            return persidid == other.persidid;
        }
    
        public Expression<Func<persid, bool>> GetKeyComparer()
        {
            // The lambda captures this, so persidid is read when the expression is evaluated, not
            // when GetKeyComparer is called.
            return other => persidid == other.persidid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
