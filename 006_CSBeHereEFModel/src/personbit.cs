/*
 * Entity for one named boolean per person, keyed by personid plus bitname, with a navigation to
 * the person. Setters pass through SetProperty with the property name.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Named checkbox value per person, the boolean sibling of personint.
    /// </summary>
    public class personbit : BaseModel, IKeyEquatable<personbit>, IComparableByKey<personbit> 
    {
        #region Primitive Properties
    
        private int _personid;
        private string _bitname;
        /// <summary>
        /// A plain bool, so an existing row always holds true or false; bitvalue is not part of the
        /// key.
        /// </summary>
        private bool _bitvalue;
        private person _person;
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public string bitname
        {
            get { return _bitname; }
            set { this.SetProperty(ref _bitname, value, "bitname"); }
        }
        public bool bitvalue
        {
            get { return _bitvalue; }
            set { this.SetProperty(ref _bitvalue, value, "bitvalue"); }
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
        /// bitname uses the C# string ==, which is ordinal and case-sensitive, and two nulls count
        /// as equal. Example: names differing only by letter case are not key-equal. A null other
        /// throws.
        /// </summary>
        public bool KeyEquals(personbit other)
        {
            return personid == other.personid && bitname == other.bitname;
        }
    
        /// <summary>
        /// Captures this, so personid and bitname are read when the predicate runs.
        /// </summary>
        public Expression<Func<personbit, bool>> GetKeyComparer()
        {
            return other => personid == other.personid && bitname == other.bitname;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
