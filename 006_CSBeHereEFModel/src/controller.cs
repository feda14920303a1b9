/*
 * Represents a door controller with its serial bytes, an external id and reporting flags, plus
 * three collections of related rows (favourites, logs and role links). The constructor seeds each
 * collection with an empty HashSet so they can take items at once. Identity is the integer
 * controllerid, not the serial.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A door controller, known by its 4-byte serial number.
    /// </summary>
    public class controller : BaseModel, IKeyEquatable<controller>, IComparableByKey<controller> 
    {
        /// <summary>
        /// All three collections start empty and non-null. A setter can still replace any of them
        /// with another ICollection or with null. HashSet finds duplicates through the elements'
        /// Equals and GetHashCode, not through KeyEquals.
        /// </summary>
        public controller()
        {
            this.personcontrollerfavourites = new HashSet<personcontrollerfavourite>();
            this.controllerlogs = new HashSet<controllerlog>();
            this.rolecontrollers = new HashSet<rolecontroller>();
        }
    
        #region Primitive Properties
    
        private int _controllerid;
        private string _name;
        /// <summary>
        /// Stored as the reference given. Its length is not checked against the 4 bytes the class
        /// comment describes, and editing elements in place bypasses SetProperty.
        /// </summary>
        private byte[] _serialnr;
        /// <summary>
        /// A free string with no format or uniqueness check here.
        /// </summary>
        private string _externalid;
        /// <summary>
        /// A nullable bool has three states: null, true and false. A plain if (signalsdirty) does
        /// not compile, so readers use == true or GetValueOrDefault and decide what null means.
        /// </summary>
        private System.Nullable<bool> _signalsdirty;
        /// <summary>
        /// Stored as given, with no address validation in this class.
        /// </summary>
        private string _reportmissingsdemail;
        /// <summary>
        /// Both flags default to false on a new controller.
        /// </summary>
        private bool _reportnotresponding;
        private bool _notifyifoffline;
        private ICollection<personcontrollerfavourite> _personcontrollerfavourites;
        private ICollection<controllerlog> _controllerlogs;
        private ICollection<rolecontroller> _rolecontrollers;
        public int controllerid
        {
            get { return _controllerid; }
            set { this.SetProperty(ref _controllerid, value, "controllerid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public byte[] serialnr
        {
            get { return _serialnr; }
            set { this.SetProperty(ref _serialnr, value, "serialnr"); }
        }
        public string externalid
        {
            get { return _externalid; }
            set { this.SetProperty(ref _externalid, value, "externalid"); }
        }
        public System.Nullable<bool> signalsdirty
        {
            get { return _signalsdirty; }
            set { this.SetProperty(ref _signalsdirty, value, "signalsdirty"); }
        }
        public string reportmissingsdemail
        {
            get { return _reportmissingsdemail; }
            set { this.SetProperty(ref _reportmissingsdemail, value, "reportmissingsdemail"); }
        }
        public bool reportnotresponding
        {
            get { return _reportnotresponding; }
            set { this.SetProperty(ref _reportnotresponding, value, "reportnotresponding"); }
        }
        public bool notifyifoffline
        {
            get { return _notifyifoffline; }
            set { this.SetProperty(ref _notifyifoffline, value, "notifyifoffline"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual ICollection<personcontrollerfavourite> personcontrollerfavourites
        {
            get { return _personcontrollerfavourites; }
            set { this.SetProperty(ref _personcontrollerfavourites, value, "personcontrollerfavourites"); }
        }
        public virtual ICollection<controllerlog> controllerlogs
        {
            get { return _controllerlogs; }
            set { this.SetProperty(ref _controllerlogs, value, "controllerlogs"); }
        }
        public virtual ICollection<rolecontroller> rolecontrollers
        {
            get { return _rolecontrollers; }
            set { this.SetProperty(ref _rolecontrollers, value, "rolecontrollers"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares controllerid only, so two controllers with the same serialnr but different ids
        /// are not equal, and two unsaved ones at 0 are equal. A null other throws
        /// NullReferenceException.
        /// </summary>
        public bool KeyEquals(controller other)
        {
            return controllerid == other.controllerid;
        }
    
        /// <summary>
        /// Captures this instance, so the controllerid compared is the one current when the
        /// predicate runs.
        /// </summary>
        public Expression<Func<controller, bool>> GetKeyComparer()
        {
            return other => controllerid == other.controllerid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
