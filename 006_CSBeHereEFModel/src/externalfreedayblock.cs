/*
 * Holds an imported free-day block: a string id, a date range, a name and the free block category
 * it belongs to, through freeblockcatid and its navigation. Rows are told apart by the string id.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Staging row of a free-day block imported from outside.
    /// </summary>
    public class externalfreedayblock : BaseModel, IKeyEquatable<externalfreedayblock>, IComparableByKey<externalfreedayblock> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// String key, unlike the int keys of most entities here. Comparison is by string equality.
        /// </summary>
        private string _id;
        private int _freeblockcatid;
        /// <summary>
        /// Start of the range, paired with todate. Nothing here ensures fromdate is not after
        /// todate.
        /// </summary>
        private System.DateTime _fromdate;
        private System.DateTime _todate;
        private string _name;
        private freeblockcat _freeblockcat;
        public string id
        {
            get { return _id; }
            set { this.SetProperty(ref _id, value, "id"); }
        }
        public int freeblockcatid
        {
            get { return _freeblockcatid; }
            set { this.SetProperty(ref _freeblockcatid, value, "freeblockcatid"); }
        }
        public System.DateTime fromdate
        {
            get { return _fromdate; }
            set { this.SetProperty(ref _fromdate, value, "fromdate"); }
        }
        public System.DateTime todate
        {
            get { return _todate; }
            set { this.SetProperty(ref _todate, value, "todate"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Navigation for freeblockcatid. The two are set independently here.
        /// </summary>
        public virtual freeblockcat freeblockcat
        {
            get { return _freeblockcat; }
            set { this.SetProperty(ref _freeblockcat, value, "freeblockcat"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Uses C# string ==, which is ordinal and case-sensitive: "A1" and "a1" differ, and two
        /// null ids count as equal. other must not be null.
        /// </summary>
        public bool KeyEquals(externalfreedayblock other)
        {
            return id == other.id;
        }
    
        /// <summary>
        /// Expression form of KeyEquals. Inside a query, the comparison rules are those of the
        /// provider rather than of C# string ==.
        /// </summary>
        public Expression<Func<externalfreedayblock, bool>> GetKeyComparer()
        {
            return other => id == other.id;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
