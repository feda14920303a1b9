/*
 * Entity for one favourite: a person marks an authentication device, with a priority and an
 * optional color. It is keyed by personid and authentdeviceid and has navigations to the person
 * and the device. Every setter goes through SetProperty with the property name. Key checks ignore
 * priority and color, so a person has one key per device.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personauthdevfavourite : BaseModel, IKeyEquatable<personauthdevfavourite>, IComparableByKey<personauthdevfavourite> 
    {
        #region Primitive Properties
    
        private int _personid;
        private int _authentdeviceid;
        /// <summary>
        /// priority is a plain int while color is nullable, so only color can be left unset.
        /// </summary>
        private int _priority;
        private System.Nullable<int> _color;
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
        public int priority
        {
            get { return _priority; }
            set { this.SetProperty(ref _priority, value, "priority"); }
        }
        public System.Nullable<int> color
        {
            get { return _color; }
            set { this.SetProperty(ref _color, value, "color"); }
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
        /// Two favourites with the same person and device are equal here even when priority or
        /// color differ; a null other throws.
        /// </summary>
        public bool KeyEquals(personauthdevfavourite other)
        {
            return personid == other.personid && authentdeviceid == other.authentdeviceid;
        }
    
        /// <summary>
        /// Expression form of KeyEquals; it captures this and reads its ids when the predicate
        /// runs.
        /// </summary>
        public Expression<Func<personauthdevfavourite, bool>> GetKeyComparer()
        {
            return other => personid == other.personid && authentdeviceid == other.authentdeviceid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
