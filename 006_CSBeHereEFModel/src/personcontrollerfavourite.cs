/*
 * Entity for one favourite controller of a person, keyed by personid and controllerid. It carries
 * openTime, priority and an optional color, with navigations to the person and the controller.
 * Every setter goes through SetProperty with the property name. KeyEquals and GetKeyComparer test
 * only the two ids.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personcontrollerfavourite : BaseModel, IKeyEquatable<personcontrollerfavourite>, IComparableByKey<personcontrollerfavourite> 
    {
        #region Primitive Properties
    
        private int _personid;
        private int _controllerid;
        /// <summary>
        /// openTime and priority are non-nullable ints, so a new row starts at 0 for each; color is
        /// nullable and starts null.
        /// </summary>
        private int _openTime;
        private int _priority;
        private System.Nullable<int> _color;
        private person _person;
        private controller _controller;
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public int controllerid
        {
            get { return _controllerid; }
            set { this.SetProperty(ref _controllerid, value, "controllerid"); }
        }
        public int openTime
        {
            get { return _openTime; }
            set { this.SetProperty(ref _openTime, value, "openTime"); }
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
        public virtual controller controller
        {
            get { return _controller; }
            set { this.SetProperty(ref _controller, value, "controller"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Example: (person 3, controller 8, priority 1) and (person 3, controller 8, priority 5)
        /// are key-equal. A null other throws.
        /// </summary>
        public bool KeyEquals(personcontrollerfavourite other)
        {
            return personid == other.personid && controllerid == other.controllerid;
        }
    
        /// <summary>
        /// Expression form of the same test; the lambda captures this, so its ids are read when the
        /// predicate runs.
        /// </summary>
        public Expression<Func<personcontrollerfavourite, bool>> GetKeyComparer()
        {
            return other => personid == other.personid && controllerid == other.controllerid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
