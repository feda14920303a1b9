/*
 * Records one door state reading for a controller. Each reading has the DoorState value, whether
 * it was automated, and two timestamps, one from the hardware and one from the database write.
 * Readings are identified by their own controllerdoorstateid. The controller link is required as
 * an int id, and a controller object reference is held beside it.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class controllerdoorstate : BaseModel, IKeyEquatable<controllerdoorstate>, IComparableByKey<controllerdoorstate> 
    {
        #region Primitive Properties
    
        private int _controllerdoorstateid;
        /// <summary>
        /// Non-nullable, unlike authentdevice.controllerid, so an unset reading refers to id 0.
        /// Nothing here keeps it equal to controller.controllerid.
        /// </summary>
        private int _controllerid;
        private DoorState _doorstate;
        /// <summary>
        /// Defaults to false when not set.
        /// </summary>
        private bool _automated;
        /// <summary>
        /// Two separate clocks are kept, so a reading carries both times, and the gap between them
        /// is the delay from hardware to database. Both read DateTime.MinValue if unset.
        /// </summary>
        private System.DateTime _hwwritetime;
        private System.DateTime _dbwritetime;
        private controller _controller;
        public int controllerdoorstateid
        {
            get { return _controllerdoorstateid; }
            set { this.SetProperty(ref _controllerdoorstateid, value, "controllerdoorstateid"); }
        }
        public int controllerid
        {
            get { return _controllerid; }
            set { this.SetProperty(ref _controllerid, value, "controllerid"); }
        }
        public DoorState doorstate
        {
            get { return _doorstate; }
            set { this.SetProperty(ref _doorstate, value, "doorstate"); }
        }
        public bool automated
        {
            get { return _automated; }
            set { this.SetProperty(ref _automated, value, "automated"); }
        }
        public System.DateTime hwwritetime
        {
            get { return _hwwritetime; }
            set { this.SetProperty(ref _hwwritetime, value, "hwwritetime"); }
        }
        public System.DateTime dbwritetime
        {
            get { return _dbwritetime; }
            set { this.SetProperty(ref _dbwritetime, value, "dbwritetime"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual controller controller
        {
            get { return _controller; }
            set { this.SetProperty(ref _controller, value, "controller"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Matches by controllerdoorstateid only, so two readings with identical state and times
        /// but different ids differ. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(controllerdoorstate other)
        {
            return controllerdoorstateid == other.controllerdoorstateid;
        }
    
        /// <summary>
        /// The id is read from this instance when the expression is evaluated, which keeps the
        /// predicate usable with IQueryable.Where.
        /// </summary>
        public Expression<Func<controllerdoorstate, bool>> GetKeyComparer()
        {
            return other => controllerdoorstateid == other.controllerdoorstateid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
