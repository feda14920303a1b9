/*
 * Holds one category of keys: an int key, a name and an optional decimal price, with no navigation
 * properties; every setter goes through SetProperty, and key equality looks only at
 * personkeycatid.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personkeycat : BaseModel, IKeyEquatable<personkeycat>, IComparableByKey<personkeycat> 
    {
        #region Primitive Properties
    
        private int _personkeycatid;
        private string _name;
        /// <summary>
        /// Nullable, so a category can have no price at all, which is not the same as a price of 0.
        /// </summary>
        private System.Nullable<decimal> _price;
        public int personkeycatid
        {
            get { return _personkeycatid; }
            set { this.SetProperty(ref _personkeycatid, value, "personkeycatid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public System.Nullable<decimal> price
        {
            get { return _price; }
            set { this.SetProperty(ref _price, value, "price"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Two categories with the same personkeycatid are equal even when name or price differ.
        /// </summary>
        public bool KeyEquals(personkeycat other)
        {
            return personkeycatid == other.personkeycatid;
        }
    
        /// <summary>
        /// The same id test as KeyEquals, as an expression tree built around this instance's id.
        /// </summary>
        public Expression<Func<personkeycat, bool>> GetKeyComparer()
        {
            return other => personkeycatid == other.personkeycatid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
