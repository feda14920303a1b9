/*
 * A sent UDP packet row with a time, address bytes, a port and payload bytes, compared by id
 * alone. Its fields match the received packet class field for field.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A UDP packet sent to a controller.
    /// </summary>
    public class udpdata_sent : BaseModel, IKeyEquatable<udpdata_sent>, IComparableByKey<udpdata_sent> 
    {
        #region Primitive Properties
    
        private int _id;
        private System.DateTime _dt;
        private byte[] _ip;
        private int _port;
        /// <summary>
        /// Held by reference like ip, so editing an assigned array in place does not go through the
        /// setter or SetProperty.
        /// </summary>
        private byte[] _data;
        public int id
        {
            get { return _id; }
            set { this.SetProperty(ref _id, value, "id"); }
        }
        public System.DateTime dt
        {
            get { return _dt; }
            set { this.SetProperty(ref _dt, value, "dt"); }
        }
        public byte[] ip
        {
            get { return _ip; }
            set { this.SetProperty(ref _ip, value, "ip"); }
        }
        /// <summary>
        /// A plain int, with no range check here.
        /// </summary>
        public int port
        {
            get { return _port; }
            set { this.SetProperty(ref _port, value, "port"); }
        }
        public byte[] data
        {
            get { return _data; }
            set { this.SetProperty(ref _data, value, "data"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Only id counts; a null other throws.
        /// </summary>
        public bool KeyEquals(udpdata_sent other)
        {
            return id == other.id;
        }
    
        /// <summary>
        /// The expression form of KeyEquals, which reads this instance's id when it is evaluated.
        /// </summary>
        public Expression<Func<udpdata_sent, bool>> GetKeyComparer()
        {
            return other => id == other.id;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
