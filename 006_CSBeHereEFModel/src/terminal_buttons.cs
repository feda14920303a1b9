/*
 * A button of a terminal with a caption and an order number, keyed by terminalbuttonid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A button of a terminal.
    /// </summary>
    public class terminal_buttons : BaseModel, IKeyEquatable<terminal_buttons>, IComparableByKey<terminal_buttons> 
    {
        #region Primitive Properties
    
        private int _terminalbuttonid;
        /// <summary>
        /// Foreign key paired with the terminal navigation property. Each is set on its own, so
        /// changing one leaves the other as it was.
        /// </summary>
        private int _terminalid;
        private string _caption;
        /// <summary>
        /// A short, so its range is -32768 to 32767. It is not part of the key, so as far as this
        /// class goes, two buttons may share a value.
        /// </summary>
        private short _ordernr;
        private terminal _terminal;
        public int terminalbuttonid
        {
            get { return _terminalbuttonid; }
            set { this.SetProperty(ref _terminalbuttonid, value, "terminalbuttonid"); }
        }
        public int terminalid
        {
            get { return _terminalid; }
            set { this.SetProperty(ref _terminalid, value, "terminalid"); }
        }
        public string caption
        {
            get { return _caption; }
            set { this.SetProperty(ref _caption, value, "caption"); }
        }
        public short ordernr
        {
            get { return _ordernr; }
            set { this.SetProperty(ref _ordernr, value, "ordernr"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual terminal terminal
        {
            get { return _terminal; }
            set { this.SetProperty(ref _terminal, value, "terminal"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares only terminalbuttonid, so terminalid and caption take no part; a null other
        /// throws.
        /// </summary>
        public bool KeyEquals(terminal_buttons other)
        {
            return terminalbuttonid == other.terminalbuttonid;
        }
    
        /// <summary>
        /// The expression form of KeyEquals, which reads this instance's id when it is evaluated.
        /// </summary>
        public Expression<Func<terminal_buttons, bool>> GetKeyComparer()
        {
            return other => terminalbuttonid == other.terminalbuttonid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
