/*
 * Holds a reading that was stored as corrupted. It keeps its decoded bytes and bit count, timing
 * figures, the raw input bytes and a write time, and is tied to its device through authentdeviceid
 * and the authentdevice navigation. Values pass through SetProperty on set. Identity for equality
 * and lookups is corruptedchipreadingid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A chip reading with a wrong bit count or parity.
    /// </summary>
    public class corruptedchipreading : BaseModel, IKeyEquatable<corruptedchipreading>, IComparableByKey<corruptedchipreading> 
    {
        #region Primitive Properties
    
        private int _corruptedchipreadingid;
        private int _authentdeviceid;
        /// <summary>
        /// Decoded bytes of the reading, kept next to the raw input in rawwieganddata. Nothing here
        /// ties the length of either array to bitcount.
        /// </summary>
        private byte[] _bytes;
        /// <summary>
        /// A byte, so bit counts from 0 to 255 can be stored.
        /// </summary>
        private byte _bitcount;
        /// <summary>
        /// Not nullable: every stored reading carries a mean, 0 when none was set.
        /// </summary>
        private float _meandt;
        /// <summary>
        /// Nullable, unlike meandt, so a reading can be kept without a spread value. Callers must
        /// check HasValue before using it.
        /// </summary>
        private System.Nullable<float> _standarddev;
        /// <summary>
        /// Nullable byte: either absent or a count from 0 to 255.
        /// </summary>
        private System.Nullable<byte> _discardedcount;
        private byte[] _rawwieganddata;
        private System.DateTime _writetime;
        private authentdevice _authentdevice;
        public int corruptedchipreadingid
        {
            get { return _corruptedchipreadingid; }
            set { this.SetProperty(ref _corruptedchipreadingid, value, "corruptedchipreadingid"); }
        }
        public int authentdeviceid
        {
            get { return _authentdeviceid; }
            set { this.SetProperty(ref _authentdeviceid, value, "authentdeviceid"); }
        }
        public byte[] bytes
        {
            get { return _bytes; }
            set { this.SetProperty(ref _bytes, value, "bytes"); }
        }
        public byte bitcount
        {
            get { return _bitcount; }
            set { this.SetProperty(ref _bitcount, value, "bitcount"); }
        }
        public float meandt
        {
            get { return _meandt; }
            set { this.SetProperty(ref _meandt, value, "meandt"); }
        }
        public System.Nullable<float> standarddev
        {
            get { return _standarddev; }
            set { this.SetProperty(ref _standarddev, value, "standarddev"); }
        }
        public System.Nullable<byte> discardedcount
        {
            get { return _discardedcount; }
            set { this.SetProperty(ref _discardedcount, value, "discardedcount"); }
        }
        public byte[] rawwieganddata
        {
            get { return _rawwieganddata; }
            set { this.SetProperty(ref _rawwieganddata, value, "rawwieganddata"); }
        }
        public System.DateTime writetime
        {
            get { return _writetime; }
            set { this.SetProperty(ref _writetime, value, "writetime"); }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Navigation matching authentdeviceid. Setting one of the pair does not update the other
        /// here.
        /// </summary>
        public virtual authentdevice authentdevice
        {
            get { return _authentdevice; }
            set { this.SetProperty(ref _authentdevice, value, "authentdevice"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares only the ids; all payload fields are ignored. other must not be null.
        /// </summary>
        public bool KeyEquals(corruptedchipreading other)
        {
            return corruptedchipreadingid == other.corruptedchipreadingid;
        }
    
        /// <summary>
        /// Expression form of KeyEquals, for use inside queries. This instance's id is read when
        /// the expression is evaluated.
        /// </summary>
        public Expression<Func<corruptedchipreading, bool>> GetKeyComparer()
        {
            return other => corruptedchipreadingid == other.corruptedchipreadingid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
