/*
 * Holds one authentication device as a property-bag entity. Every property stores its backing
 * field by passing the field by reference, together with the property's name, to BaseModel's
 * SetProperty. The nullable ids controllerid, toareaid and devicegroupid sit beside the
 * controller, toarea and devicegroup object references, and nothing in this class keeps each id
 * and its object in step. Identity is the integer authentdeviceid alone, checked in memory by
 * KeyEquals or as a query predicate through GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A reader or software device people authenticate at; keybinarydata1 is the controller serial
    /// followed by the gate number for controller readers. Passing it brings a person to toarea.
    /// </summary>
    public class authentdevice : BaseModel, IKeyEquatable<authentdevice>, IComparableByKey<authentdevice> 
    {
        #region Primitive Properties
    
        private int _authentdeviceid;
        private string _name;
        private DeviceTechId _devicetechid;
        /// <summary>
        /// Setting the property stores the array reference. Writing into the elements of an array
        /// that is already set does not go through the setter or SetProperty. Since the
        /// controller's serial is 4 bytes, the first four bytes here are the part that lines up
        /// with controller.serialnr.
        /// </summary>
        private byte[] _keybinarydata1;
        /// <summary>
        /// Nullable, so a device such as a software one can exist with no controller id at all.
        /// </summary>
        private System.Nullable<int> _controllerid;
        private System.Nullable<int> _toareaid;
        private System.Nullable<int> _devicegroupid;
        private controller _controller;
        private area _toarea;
        private devicegroup _devicegroup;
        public int authentdeviceid
        {
            get { return _authentdeviceid; }
            set { this.SetProperty(ref _authentdeviceid, value, "authentdeviceid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public DeviceTechId devicetechid
        {
            get { return _devicetechid; }
            set { this.SetProperty(ref _devicetechid, value, "devicetechid"); }
        }
        public byte[] keybinarydata1
        {
            get { return _keybinarydata1; }
            set { this.SetProperty(ref _keybinarydata1, value, "keybinarydata1"); }
        }
        public System.Nullable<int> controllerid
        {
            get { return _controllerid; }
            set { this.SetProperty(ref _controllerid, value, "controllerid"); }
        }
        public System.Nullable<int> toareaid
        {
            get { return _toareaid; }
            set { this.SetProperty(ref _toareaid, value, "toareaid"); }
        }
        public System.Nullable<int> devicegroupid
        {
            get { return _devicegroupid; }
            set { this.SetProperty(ref _devicegroupid, value, "devicegroupid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual controller controller
        {
            get { return _controller; }
            set { this.SetProperty(ref _controller, value, "controller"); }
        }
        public virtual area toarea
        {
            get { return _toarea; }
            set { this.SetProperty(ref _toarea, value, "toarea"); }
        }
        public virtual devicegroup devicegroup
        {
            get { return _devicegroup; }
            set { this.SetProperty(ref _devicegroup, value, "devicegroup"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares the keys only, so two new instances still at the default 0 count as equal.
        /// other must not be null, because the member access throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(authentdevice other)
        {
            return authentdeviceid == other.authentdeviceid;
        }
    
        /// <summary>
        /// The lambda reads this instance's authentdeviceid when the expression is evaluated, not
        /// when it is built, so a key changed after this call is the one compared. Being an
        /// expression tree, it can be handed to IQueryable.Where for translation.
        /// </summary>
        public Expression<Func<authentdevice, bool>> GetKeyComparer()
        {
            return other => authentdeviceid == other.authentdeviceid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
