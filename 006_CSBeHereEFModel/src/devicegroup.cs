/*
 * A named device group holding two collections, its authentdevices and its devgroupactivities
 * links. The constructor starts both collections empty, so a new group can have items added at
 * once. Identity is devicegroupid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class devicegroup : BaseModel, IKeyEquatable<devicegroup>, IComparableByKey<devicegroup> 
    {
        /// <summary>
        /// Both collections start as empty HashSets, so Add on a new group works without a null
        /// check. Assigning null later through the setters is still possible.
        /// </summary>
        public devicegroup()
        {
            this.authentdevices = new HashSet<authentdevice>();
            this.devgroupactivities = new HashSet<devgroupactivity>();
        }
    
        #region Primitive Properties
    
        private int _devicegroupid;
        private string _name;
        /// <summary>
        /// Held as ICollection, so the HashSet from the constructor can be swapped for any other
        /// collection through the setter.
        /// </summary>
        private ICollection<authentdevice> _authentdevices;
        private ICollection<devgroupactivity> _devgroupactivities;
        public int devicegroupid
        {
            get { return _devicegroupid; }
            set { this.SetProperty(ref _devicegroupid, value, "devicegroupid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual ICollection<authentdevice> authentdevices
        {
            get { return _authentdevices; }
            set { this.SetProperty(ref _authentdevices, value, "authentdevices"); }
        }
        public virtual ICollection<devgroupactivity> devgroupactivities
        {
            get { return _devgroupactivities; }
            set { this.SetProperty(ref _devgroupactivities, value, "devgroupactivities"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Only devicegroupid counts. name and the contents of both collections are ignored. other
        /// must not be null.
        /// </summary>
        public bool KeyEquals(devicegroup other)
        {
            return devicegroupid == other.devicegroupid;
        }
    
        /// <summary>
        /// Expression version of KeyEquals for queries. This group's id is read at evaluation time.
        /// </summary>
        public Expression<Func<devicegroup, bool>> GetKeyComparer()
        {
            return other => devicegroupid == other.devicegroupid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
