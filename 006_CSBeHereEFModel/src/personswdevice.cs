/*
 * Links a person to an authentication device and carries nothing but the two ids and their
 * navigation references. Both ids form the key, so each pair appears once in key terms and the
 * whole row is its own identity, with no payload that could differ between key-equal rows.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Software devices a person may pass (view), through the roles he holds.
    /// </summary>
    public class personswdevice : BaseModel, IKeyEquatable<personswdevice>, IComparableByKey<personswdevice> 
    {
        #region Primitive Properties
    
        private int _personid;
        private int _authentdeviceid;
        private person _person;
        private authentdevice _authentdevice;
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public int authentdeviceid
        {
            get { return _authentdeviceid; }
            set { this.SetProperty(ref _authentdeviceid, value, "authentdeviceid"); }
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
        /// Both ids must match, and a null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(personswdevice other)
        {
            return personid == other.personid && authentdeviceid == other.authentdeviceid;
        }
    
        /// <summary>
        /// The expression reads this instance's ids at evaluation time, so it only makes sense once
        /// personid and authentdeviceid are set.
        /// </summary>
        public Expression<Func<personswdevice, bool>> GetKeyComparer()
        {
            return other => personid == other.personid && authentdeviceid == other.authentdeviceid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
