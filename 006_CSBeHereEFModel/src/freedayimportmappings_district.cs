/*
 * Maps a free-day type within one district to a free block category. The key is the pair
 * (freedaytype, districtid), so the same type can point to different categories in different
 * districts. Navigations to district and freeblockcat sit beside their ids.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Imported free days of this type in this district go to this free block category.
    /// </summary>
    public class freedayimportmappings_district : BaseModel, IKeyEquatable<freedayimportmappings_district>, IComparableByKey<freedayimportmappings_district> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// First half of the composite key, compared with ordinal string ==.
        /// </summary>
        private string _freedaytype;
        /// <summary>
        /// Second half of the composite key. Together with freedaytype it identifies the row.
        /// </summary>
        private int _districtid;
        /// <summary>
        /// Not part of the key. Changing it keeps the row key-equal to its old form.
        /// </summary>
        private int _freeblockcatid;
        private district _district;
        private freeblockcat _freeblockcat;
        public string freedaytype
        {
            get { return _freedaytype; }
            set { this.SetProperty(ref _freedaytype, value, "freedaytype"); }
        }
        public int districtid
        {
            get { return _districtid; }
            set { this.SetProperty(ref _districtid, value, "districtid"); }
        }
        public int freeblockcatid
        {
            get { return _freeblockcatid; }
            set { this.SetProperty(ref _freeblockcatid, value, "freeblockcatid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual district district
        {
            get { return _district; }
            set { this.SetProperty(ref _district, value, "district"); }
        }
        public virtual freeblockcat freeblockcat
        {
            get { return _freeblockcat; }
            set { this.SetProperty(ref _freeblockcat, value, "freeblockcat"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Both parts must match. For example, ("x", 2) equals ("x", 2) but not ("x", 3) or ("X",
        /// 2). other must not be null.
        /// </summary>
        public bool KeyEquals(freedayimportmappings_district other)
        {
            return freedaytype == other.freedaytype && districtid == other.districtid;
        }
    
        /// <summary>
        /// Same two-part test as an expression for queries. This instance's values are read when it
        /// is evaluated.
        /// </summary>
        public Expression<Func<freedayimportmappings_district, bool>> GetKeyComparer()
        {
            return other => freedaytype == other.freedaytype && districtid == other.districtid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
