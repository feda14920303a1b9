/*
 * A terminal with display and address data and a collection of its buttons. The constructor gives
 * the collection an empty HashSet so buttons can be added to a new terminal at once; the setter
 * can later replace it. Key equality uses terminalid alone, so name, address and externalid take
 * no part.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class terminal : BaseModel, IKeyEquatable<terminal>, IComparableByKey<terminal> 
    {
        public terminal()
        {
            this.terminal_buttons = new HashSet<terminal_buttons>();
        }
    
        #region Primitive Properties
    
        private int _terminalid;
        private string _name;
        private string _address;
        /// <summary>
        /// A separate text id, not the key; two terminals with the same externalid and different
        /// terminalids are different keys.
        /// </summary>
        private string _externalid;
        /// <summary>
        /// Both colours are held as plain ints, and this class does not convert them.
        /// </summary>
        private int _openpopupbackgroundcolor;
        private int _openpopupfontcolor;
        /// <summary>
        /// Held as a string, so leading zeros in a PIN are kept.
        /// </summary>
        private string _administrationpin;
        private ICollection<terminal_buttons> _terminal_buttons;
        public int terminalid
        {
            get { return _terminalid; }
            set { this.SetProperty(ref _terminalid, value, "terminalid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public string address
        {
            get { return _address; }
            set { this.SetProperty(ref _address, value, "address"); }
        }
        public string externalid
        {
            get { return _externalid; }
            set { this.SetProperty(ref _externalid, value, "externalid"); }
        }
        public int openpopupbackgroundcolor
        {
            get { return _openpopupbackgroundcolor; }
            set { this.SetProperty(ref _openpopupbackgroundcolor, value, "openpopupbackgroundcolor"); }
        }
        public int openpopupfontcolor
        {
            get { return _openpopupfontcolor; }
            set { this.SetProperty(ref _openpopupfontcolor, value, "openpopupfontcolor"); }
        }
        public string administrationpin
        {
            get { return _administrationpin; }
            set { this.SetProperty(ref _administrationpin, value, "administrationpin"); }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Replacing the collection goes through SetProperty, but adding buttons to the current set
        /// does not call the setter.
        /// </summary>
        public virtual ICollection<terminal_buttons> terminal_buttons
        {
            get { return _terminal_buttons; }
            set { this.SetProperty(ref _terminal_buttons, value, "terminal_buttons"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// A null other throws, because it is read without a check.
        /// </summary>
        public bool KeyEquals(terminal other)
        {
            return terminalid == other.terminalid;
        }
    
        public Expression<Func<terminal, bool>> GetKeyComparer()
        {
            return other => terminalid == other.terminalid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
