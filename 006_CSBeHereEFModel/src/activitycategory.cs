/*
 * Stores an activity category as an id and a name, with no navigation properties. activity refers
 * to it through its own actcatid, and identity is actcatid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class activitycategory : BaseModel, IKeyEquatable<activitycategory>, IComparableByKey<activitycategory> 
    {
        #region Primitive Properties
    
        private int _actcatid;
        private string _name;
        public int actcatid
        {
            get { return _actcatid; }
            set { this.SetProperty(ref _actcatid, value, "actcatid"); }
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
    
        /// <summary>
        /// Compares only actcatid, so two categories with the same name but different ids are
        /// different. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(activitycategory other)
        {
            return actcatid == other.actcatid;
        }
    
        public Expression<Func<activitycategory, bool>> GetKeyComparer()
        {
            return other => actcatid == other.actcatid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
