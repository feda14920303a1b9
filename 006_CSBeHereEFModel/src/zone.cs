/*
 * Holds a named zone and the set of areas in it, keyed by zoneid alone. The constructor starts
 * areas as an empty HashSet, so a new zone can take areas before anything is loaded. KeyEquals and
 * GetKeyComparer compare zones by id, in memory and in queries.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class zone : BaseModel, IKeyEquatable<zone>, IComparableByKey<zone> 
    {
        /// <summary>
        /// areas is a non-null empty set on a fresh instance, and the setter can later replace the
        /// whole collection.
        /// </summary>
        public zone()
        {
            this.areas = new HashSet<area>();
        }
    
        #region Primitive Properties
    
        private int _zoneid;
        private string _name;
        private ICollection<area> _areas;
        public int zoneid
        {
            get { return _zoneid; }
            set { this.SetProperty(ref _zoneid, value, "zoneid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual ICollection<area> areas
        {
            get { return _areas; }
            set { this.SetProperty(ref _areas, value, "areas"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(zone other)
        {
            // Only zoneid is compared. other must not be null.
            return zoneid == other.zoneid;
        }
    
        public Expression<Func<zone, bool>> GetKeyComparer()
        {
            return other => zoneid == other.zoneid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
