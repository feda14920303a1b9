/*
 * Holds one stored sort order definition for a person and a grid, kept as a string alongside a
 * reference to the person. Identity is personid plus gridid, tested by KeyEquals and by the
 * expression from GetKeyComparer. Every setter goes through SetProperty.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class persongridsort : BaseModel, IKeyEquatable<persongridsort>, IComparableByKey<persongridsort> 
    {
        #region Primitive Properties
    
        private int _personid;
        private string _gridid;
        private string _sortorderdef;
        private person _person;
        public int personid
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
        public string gridid
        {
            get
            {
                return _gridid;
            }
            set
            {
                this.SetProperty(ref _gridid, value, "gridid");
            }
        }
        public string sortorderdef
        {
            get
            {
                return _sortorderdef;
            }
            set
            {
                this.SetProperty(ref _sortorderdef, value, "sortorderdef");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Setting person leaves personid unchanged, and the reverse.
        /// </summary>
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
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// sortorderdef is not compared, so person 5 on grid "x" equals another person 5 on grid
        /// "x" whatever order each holds. The string == is ordinal and case-sensitive, and two null
        /// gridids are equal. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(persongridsort other)
        {
            return personid == other.personid && gridid == other.gridid;
        }
    
        public Expression<Func<persongridsort, bool>> GetKeyComparer()
        {
            return other => personid == other.personid && gridid == other.gridid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
