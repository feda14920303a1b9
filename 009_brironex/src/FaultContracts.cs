/*
 * Declares data-contract types used as WCF fault details, plus the SWDevice and DbBackupInfo
 * records. Several faults are empty classes whose type alone tells the client which error
 * occurred. Others carry the controller id, licence ids or the wrapped exception.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace brironex
{
    [Serializable]
    [DataContract]
    public class ControllerCommunicationFault
    {
        [DataMember]
        public byte[] ControllerId { get; set; }
        [DataMember]
        public string FunctionName { get; set; }
        [DataMember]
        public ExceptionDetail Exception { get; set; }

        /// <summary>
        /// Wraps the cause in ExceptionDetail, which is serializable, so the exception's type,
        /// message and stack trace travel with the fault. Being internal, this constructor is only
        /// called within this assembly.
        /// </summary>
        internal ControllerCommunicationFault(Exception cause, byte[] controllerid, string functionname)
        {
            ControllerId = controllerid;
            FunctionName = functionname;
            Exception = new ExceptionDetail(cause);
        }
    }
    
    [Serializable]
    [DataContract]
    public class InvalidUserFault { }

    [Serializable]
    [DataContract]
    public class SWDevice
    {
        [DataMember]
        public string name;
        [DataMember]
        public int authentdeviceid;
        [DataMember]
        public int? areacolor;
        [DataMember]
        public int? areaid;
    } 

    [Serializable]
    [DataContract]
    public class CsBeHereLicensingFault
    {
        private string _message;

        [DataMember]
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        [DataMember]
        public int? CustomerID { get; set; }

        [DataMember]
        public int? LicenceID { get;  set; }

        /// <summary>
        /// Only Message is set here; CustomerID and LicenceID stay null unless assigned afterwards.
        /// </summary>
        public CsBeHereLicensingFault(string message)
        {
            _message = message;
        }
    }


    [Serializable]
    [DataContract]
    public class ControllerOfflineAuthorizationFault
    {
        [DataMember]
        public int ControllerID { get; set; }

        public ControllerOfflineAuthorizationFault(int controllerid)
        {
            ControllerID = controllerid;
        }
    }

    [Serializable]
    [DataContract]
    public class AccessDeniedFault { }

    [Serializable]
    [DataContract]
    public class VacationOverlapFault
    {
    }

    [Serializable]
    [DataContract]
    public class RegisterFault { }

    [Serializable]
    [DataContract]
    public class DbBackupInfo
    {
        [DataMember]
        public string FullPath { get; set; }

        [DataMember]
        public string BackupDescription { get; set; }

        [DataMember]
        public DateTime BackupStartDate { get; set; }

        [DataMember]
        public short Position { get; set; }

        [DataMember]
        public bool IsFaulted { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so the data contract serializer leaves it out and clients
        /// receive it unset.
        /// </summary>
        public string DatabaseName { get; set; }
    }
}
