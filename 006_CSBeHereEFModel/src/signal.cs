/*
 * Stores one signal with its time and optional person and device ids, each with a navigation
 * property of its own. Key equality uses signalid alone, so two signals with the same person,
 * device and time stay distinct unless their ids match.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A chip read at a device that only signals, without an access decision.
    /// </summary>
    public class signal : BaseModel, IKeyEquatable<signal>, IComparableByKey<signal> 
    {
        #region Primitive Properties
    
        private int _signalid;
        /// <summary>
        /// Both foreign key values may be null. Each is set apart from its navigation property, so
        /// keeping the pair consistent is up to the caller.
        /// </summary>
        private System.Nullable<int> _personid;
        private System.Nullable<int> _authentdeviceid;
        /// <summary>
        /// Not nullable, so a signal whose time was never set holds default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        private System.DateTime _signaltime;
        private person _person;
        private authentdevice _authentdevice;
        public int signalid
        {
            get { return _signalid; }
            set { this.SetProperty(ref _signalid, value, "signalid"); }
        }
        public System.Nullable<int> personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public System.Nullable<int> authentdeviceid
        {
            get { return _authentdeviceid; }
            set { this.SetProperty(ref _authentdeviceid, value, "authentdeviceid"); }
        }
        public System.DateTime signaltime
        {
            get { return _signaltime; }
            set { this.SetProperty(ref _signaltime, value, "signaltime"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
        public virtual authentdevice authentdevice
        {
            get { return _authentdevice; }
            set { this.SetProperty(ref _authentdevice, value, "authentdevice"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares only signalid; a null other throws.
        /// </summary>
        public bool KeyEquals(signal other)
        {
            return signalid == other.signalid;
        }
    
        /// <summary>
        /// The expression form of KeyEquals, which reads this instance's id when it is evaluated.
        /// </summary>
        public Expression<Func<signal, bool>> GetKeyComparer()
        {
            return other => signalid == other.signalid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
