/*
 * Ties a role to a controller with one flag saying whether the role may open its door. The key is
 * roleid plus controllerid, so the flag is payload. A row with canOpenDoor false is still
 * key-equal to one with true for the same pair, and changing the flag keeps the row's identity.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A controller whose door a role may open remotely.
    /// </summary>
    public class rolecontroller : BaseModel, IKeyEquatable<rolecontroller>, IComparableByKey<rolecontroller> 
    {
        #region Primitive Properties
    
        private int _roleid;
        private int _controllerid;
        /// <summary>
        /// Defaults to false on a new instance, so a freshly created link grants no door opening
        /// until the flag is set.
        /// </summary>
        private bool _canOpenDoor;
        private role _role;
        private controller _controller;
        public int roleid
        {
            get { return _roleid; }
            set { this.SetProperty(ref _roleid, value, "roleid"); }
        }
        public int controllerid
        {
            get { return _controllerid; }
            set { this.SetProperty(ref _controllerid, value, "controllerid"); }
        }
        public bool canOpenDoor
        {
            get { return _canOpenDoor; }
            set { this.SetProperty(ref _canOpenDoor, value, "canOpenDoor"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual role role
        {
            get { return _role; }
            set { this.SetProperty(ref _role, value, "role"); }
        }
        public virtual controller controller
        {
            get { return _controller; }
            set { this.SetProperty(ref _controller, value, "controller"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Ignores canOpenDoor. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(rolecontroller other)
        {
            return roleid == other.roleid && controllerid == other.controllerid;
        }
    
        /// <summary>
        /// Reads this instance's ids when evaluated, so it matches rows for the same role and
        /// controller whatever their flag.
        /// </summary>
        public Expression<Func<rolecontroller, bool>> GetKeyComparer()
        {
            return other => roleid == other.roleid && controllerid == other.controllerid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
