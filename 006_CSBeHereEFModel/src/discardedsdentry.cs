/*
 * Stores, per controller, how many records of one entrytype were dropped and the span of time they
 * cover. It links to the controller by controllerid and the controller navigation. Identity is
 * discardedsdentryid.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Records a controller could not write to its SD card and so dropped.
    /// </summary>
    public class discardedsdentry : BaseModel, IKeyEquatable<discardedsdentry>, IComparableByKey<discardedsdentry> 
    {
        #region Primitive Properties
    
        private int _discardedsdentryid;
        private int _controllerid;
        private DiscardedSdEntryType _entrytype;
        /// <summary>
        /// Plain int, so one row can sum many dropped records. Nothing here checks that it is
        /// positive.
        /// </summary>
        private int _discardedcount;
        /// <summary>
        /// Start of the span, paired with discardedto. No check here keeps discardedfrom at or
        /// before discardedto.
        /// </summary>
        private System.DateTime _discardedfrom;
        private System.DateTime _discardedto;
        private controller _controller;
        public int discardedsdentryid
        {
            get { return _discardedsdentryid; }
            set { this.SetProperty(ref _discardedsdentryid, value, "discardedsdentryid"); }
        }
        public int controllerid
        {
            get { return _controllerid; }
            set { this.SetProperty(ref _controllerid, value, "controllerid"); }
        }
        public DiscardedSdEntryType entrytype
        {
            get { return _entrytype; }
            set { this.SetProperty(ref _entrytype, value, "entrytype"); }
        }
        public int discardedcount
        {
            get { return _discardedcount; }
            set { this.SetProperty(ref _discardedcount, value, "discardedcount"); }
        }
        public System.DateTime discardedfrom
        {
            get { return _discardedfrom; }
            set { this.SetProperty(ref _discardedfrom, value, "discardedfrom"); }
        }
        public System.DateTime discardedto
        {
            get { return _discardedto; }
            set { this.SetProperty(ref _discardedto, value, "discardedto"); }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Navigation for controllerid. The two are set independently in this class.
        /// </summary>
        public virtual controller controller
        {
            get { return _controller; }
            set { this.SetProperty(ref _controller, value, "controller"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Only the row id is compared. Two entries for the same controller and span but different
        /// ids stay distinct. other must not be null.
        /// </summary>
        public bool KeyEquals(discardedsdentry other)
        {
            return discardedsdentryid == other.discardedsdentryid;
        }
    
        /// <summary>
        /// Expression form of KeyEquals for use in queries. It reads this entry's id when
        /// evaluated.
        /// </summary>
        public Expression<Func<discardedsdentry, bool>> GetKeyComparer()
        {
            return other => discardedsdentryid == other.discardedsdentryid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
