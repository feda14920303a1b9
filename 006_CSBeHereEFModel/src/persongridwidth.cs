/*
 * Holds the layout of one column in a saved grid option: the owning option's id, a column id
 * string, a display position and a width. It also keeps a reference back to the owning
 * persongridoption. Identity is persongridoptionid plus columnid, tested by KeyEquals and by the
 * expression from GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class persongridwidth : BaseModel, IKeyEquatable<persongridwidth>, IComparableByKey<persongridwidth> 
    {
        #region Primitive Properties
    
        private int _persongridoptionid;
        private string _columnid;
        /// <summary>
        /// displayindex and width are plain ints with no range check here, so this class does not
        /// refuse negative or duplicate positions.
        /// </summary>
        private int _displayindex;
        private int _width;
        private persongridoption _persongridoption;
        public int persongridoptionid
        {
            get
            {
                return _persongridoptionid;
            }
            set
            {
                this.SetProperty(ref _persongridoptionid, value, "persongridoptionid");
            }
        }
        public string columnid
        {
            get
            {
                return _columnid;
            }
            set
            {
                this.SetProperty(ref _columnid, value, "columnid");
            }
        }
        public int displayindex
        {
            get
            {
                return _displayindex;
            }
            set
            {
                this.SetProperty(ref _displayindex, value, "displayindex");
            }
        }
        public int width
        {
            get
            {
                return _width;
            }
            set
            {
                this.SetProperty(ref _width, value, "width");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual persongridoption persongridoption
        {
            get
            {
                return _persongridoption;
            }
            set
            {
                this.SetProperty(ref _persongridoption, value, "persongridoption");
            }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(persongridwidth other)
        {
            // displayindex and width do not take part, so option 2 with column "c" equals another
            // option 2 with column "c" even when their widths differ. Strings compare ordinally
            // and case-sensitively, a null columnid equals another null, and a null other throws
            // NullReferenceException.
            return persongridoptionid == other.persongridoptionid && columnid == other.columnid;
        }
    
        public Expression<Func<persongridwidth, bool>> GetKeyComparer()
        {
            return other => persongridoptionid == other.persongridoptionid && columnid == other.columnid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
