/*
 * Persists one log message sent by a controller: when it occurred, its severity and its text, tied
 * to the controller both by the controllerid number and by the controller navigation. Each
 * property keeps its value in a private field and stores it through SetProperty. Equality and key
 * lookups rest on controllerlogid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class controllerlog : BaseModel, IKeyEquatable<controllerlog>, IComparableByKey<controllerlog> 
    {
        #region Primitive Properties
    
        private int _controllerlogid;
        private int _controllerid;
        private System.DateTime _occuredat;
        private ArduinoSeverityLevel _severity;
        private string _message;
        /// <summary>
        /// Navigation counterpart of controllerid. The two are separate members, so nothing in this
        /// class keeps them in step when one is set alone.
        /// </summary>
        private controller _controller;
        public int controllerlogid
        {
            get { return _controllerlogid; }
            set { this.SetProperty(ref _controllerlogid, value, "controllerlogid"); }
        }
        public int controllerid
        {
            get { return _controllerid; }
            set { this.SetProperty(ref _controllerid, value, "controllerid"); }
        }
        public System.DateTime occuredat
        {
            get { return _occuredat; }
            set { this.SetProperty(ref _occuredat, value, "occuredat"); }
        }
        public ArduinoSeverityLevel severity
        {
            get { return _severity; }
            set { this.SetProperty(ref _severity, value, "severity"); }
        }
        public string message
        {
            get { return _message; }
            set { this.SetProperty(ref _message, value, "message"); }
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
        /// Only controllerlogid is compared, so two logs with the same id count as the same row
        /// even when their message or time differ. other must not be null, since its id is read
        /// directly.
        /// </summary>
        public bool KeyEquals(controllerlog other)
        {
            return controllerlogid == other.controllerlogid;
        }
    
        /// <summary>
        /// Returns an expression tree rather than a plain delegate, so a LINQ provider can turn it
        /// into a query filter. It reads this instance's controllerlogid when the expression is
        /// evaluated, not when it is built, so a key changed in between is the one compared.
        /// </summary>
        public Expression<Func<controllerlog, bool>> GetKeyComparer()
        {
            return other => controllerlogid == other.controllerlogid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
