/*
 * Stores an area with a name, an optional color and an optional zone, and identity is areaid
 * alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class area : BaseModel, IKeyEquatable<area>, IComparableByKey<area> 
    {
        #region Primitive Properties
    
        private int _areaid;
        private string _name;
        /// <summary>
        /// Nullable, unlike activity.color, so an area may have no color at all.
        /// </summary>
        private System.Nullable<int> _color;
        /// <summary>
        /// Nullable, so an area may belong to no zone. zone is its navigation counterpart, and its
        /// setter hands only its own field to SetProperty.
        /// </summary>
        private System.Nullable<int> _zoneid;
        private zone _zone;
        public int areaid
        {
            get { return _areaid; }
            set { this.SetProperty(ref _areaid, value, "areaid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public System.Nullable<int> color
        {
            get { return _color; }
            set { this.SetProperty(ref _color, value, "color"); }
        }
        public System.Nullable<int> zoneid
        {
            get { return _zoneid; }
            set { this.SetProperty(ref _zoneid, value, "zoneid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual zone zone
        {
            get { return _zone; }
            set { this.SetProperty(ref _zone, value, "zone"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(area other)
        {
            // Compares only areaid; a null other throws NullReferenceException.
            return areaid == other.areaid;
        }
    
        public Expression<Func<area, bool>> GetKeyComparer()
        {
            return other => areaid == other.areaid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
