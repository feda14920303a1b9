/*
 * Holds a named category for week schedules, keyed by weekschedcatid alone. It has no navigation
 * properties. KeyEquals compares the key in memory and GetKeyComparer gives the same test as an
 * expression for queries, while setters pass through BaseModel's SetProperty.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class weekschedcategory : BaseModel, IKeyEquatable<weekschedcategory>, IComparableByKey<weekschedcategory> 
    {
        #region Primitive Properties
    
        private int _weekschedcatid;
        private string _name;
        public int weekschedcatid
        {
            get { return _weekschedcatid; }
            set { this.SetProperty(ref _weekschedcatid, value, "weekschedcatid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(weekschedcategory other)
        {
            // Only the id is compared, so two instances with different names but one id count as
            // equal. other must not be null.
            return weekschedcatid == other.weekschedcatid;
        }
    
        public Expression<Func<weekschedcategory, bool>> GetKeyComparer()
        {
            return other => weekschedcatid == other.weekschedcatid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
