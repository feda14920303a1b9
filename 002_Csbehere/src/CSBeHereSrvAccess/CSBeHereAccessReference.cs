/*
 * Client-side WCF contracts and proxies for the server. ICSBeHereAccess is the request/reply
 * contract, and ICSBeHereTerminalAccess reuses all its operations under another configuration
 * name. CsBeHereLicensingFault and DbBackupInfo are the data contracts these operations carry.
 * CSBeHereAccessClient hands each call to the channel that ClientBase opens. The duplex
 * ICSBeHereNotificationService pairs OpenSession and CloseSession with one-way callbacks, which
 * CSBeHereNotificationServiceClient delivers to the object wrapped in its InstanceContext.
 */
using CSBeHereEFModel;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CSBeHereSrvAccess.CSBeHereAccessReference
{
    /// <summary>
    /// The client side of the server's contract ICSBeHereAccess (009 brironex), with the
    /// operations the desktop and the web call. Operations the server inherits from
    /// ICSBeHereBaseAccess keep that contract's actions.
    /// </summary>
    [ServiceContract(ConfigurationName = "CSBeHereAccessReference.ICSBeHereAccess")]
    public interface ICSBeHereAccess
    {
        /// <summary>
        /// App catches FaultException&lt;CsBeHereLicensingFault&gt; from this call and shows
        /// Detail.Message. ServerAccess rethrows it, because its unavailability filter excludes
        /// FaultException.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CsBeHereLicensingFault))]
        string GetSqlConnectionString();

        [OperationContract(Action = "http://tempuri.org/ICSBeHereBaseAccess/TryPassSWDevice", ReplyAction = "http://tempuri.org/ICSBeHereBaseAccess/TryPassSWDeviceResponse")]
        bool TryPassSWDevice(int authentdeviceid, AuthType authtype);

        [OperationContract]
        ushort OpenLantavexDoor(byte[] controllerbytes, ushort timeout);

        [OperationContract]
        DateTime? LicenseValidTo();

        [OperationContract]
        string[] GetAddins();

        /// <summary>
        /// Item1 is the customer's external id, Item2 a note.
        /// </summary>
        [OperationContract]
        Tuple<string, string> GetLicenceProperties();

        /// <summary>
        /// The parameters come in the same order as Item1 and Item2 of GetLicenceProperties.
        /// </summary>
        [OperationContract]
        void SetLicenceProperties(string customerExternalID, string customerNote);

        /// <summary>
        /// Takes a path and a position, the two fields by which DbBackupInfo identifies a backup.
        /// Position is a short there, so any listed value fits this int.
        /// </summary>
        [OperationContract]
        void RestoreDB(string backupPath, int position);

        [OperationContract]
        void BackupDB();

        [OperationContract]
        DbBackupInfo[] GetAllBackups();
    }

    /// <summary>
    /// ICSBeHereAccess on the server's endpoint for callers without credentials (terminals), which the desktop asks
    /// for its database before anyone signs in. A configuration name of its own gives it an endpoint of its own.
    /// </summary>
    [ServiceContract(ConfigurationName = "CSBeHereAccessReference.ICSBeHereTerminalAccess")]
    public interface ICSBeHereTerminalAccess : ICSBeHereAccess
    {
    }

    /// <summary>
    /// The server's licensing fault.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.datacontract.org/2004/07/brironex")]
    public class CsBeHereLicensingFault
    {
        /// <summary>
        /// App shows this text in a message box when the server refuses to hand out the connection
        /// string.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Message { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? CustomerID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int? LicenceID { get; set; }
    }

    /// <summary>
    /// One backup of the database as the server lists it.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Namespace = "http://schemas.datacontract.org/2004/07/brironex")]
    public class DbBackupInfo
    {
        [System.Runtime.Serialization.DataMember]
        public string FullPath { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string BackupDescription { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime BackupStartDate { get; set; }

        [System.Runtime.Serialization.DataMember]
        public short Position { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool IsFaulted { get; set; }
    }

    /// <summary>
    /// The parameterless constructor takes its binding and address from the configuration endpoint
    /// named by the contract's ConfigurationName. The callers own the proxy's lifetime:
    /// ServerAccess closes it after success and aborts it after any exception.
    /// </summary>
    public class CSBeHereAccessClient : ClientBase<ICSBeHereAccess>, ICSBeHereAccess
    {
        public CSBeHereAccessClient()
        {
        }

        /// <summary>
        /// Binding and address come from code, so no configuration entry is needed.
        /// </summary>
        public CSBeHereAccessClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public string GetSqlConnectionString() => Channel.GetSqlConnectionString();

        public bool TryPassSWDevice(int authentdeviceid, AuthType authtype) => Channel.TryPassSWDevice(authentdeviceid, authtype);

        public ushort OpenLantavexDoor(byte[] controllerbytes, ushort timeout) => Channel.OpenLantavexDoor(controllerbytes, timeout);

        public DateTime? LicenseValidTo() => Channel.LicenseValidTo();

        public string[] GetAddins() => Channel.GetAddins();

        public Tuple<string, string> GetLicenceProperties() => Channel.GetLicenceProperties();

        public void SetLicenceProperties(string customerExternalID, string customerNote) => Channel.SetLicenceProperties(customerExternalID, customerNote);

        public void RestoreDB(string backupPath, int position) => Channel.RestoreDB(backupPath, position);

        public void BackupDB() => Channel.BackupDB();

        public DbBackupInfo[] GetAllBackups() => Channel.GetAllBackups();
    }

    /// <summary>
    /// The client side of the server's duplex ICSBeHereNotificationService.
    /// </summary>
    [ServiceContract(ConfigurationName = "CSBeHereAccessReference.ICSBeHereNotificationService", SessionMode = SessionMode.Required, CallbackContract = typeof(ICSBeHereNotificationCallback))]
    public interface ICSBeHereNotificationService
    {
        /// <summary>
        /// SessionMode.Required demands a session-capable binding, so OpenSession and CloseSession
        /// run on the same session.
        /// </summary>
        [OperationContract]
        void OpenSession(string name);

        [OperationContract]
        void CloseSession();
    }

    /// <summary>
    /// No ServiceContract attribute is needed here, because the service contract names this type as
    /// its CallbackContract. Each operation is one-way, so the server sends the call without
    /// waiting for a reply.
    /// </summary>
    public interface ICSBeHereNotificationCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnAuthentication(int authenticationid);

        [OperationContract(IsOneWay = true)]
        void OnSignal(int signalid);

        [OperationContract(IsOneWay = true)]
        void OnDoorOpening(int dooropeningid);

        [OperationContract(IsOneWay = true)]
        void OnOther(string msg);

        [OperationContract(IsOneWay = true)]
        void OnKick();
    }

    /// <summary>
    /// The InstanceContext wraps the object that implements ICSBeHereNotificationCallback and
    /// receives the server's calls.
    /// </summary>
    public class CSBeHereNotificationServiceClient : DuplexClientBase<ICSBeHereNotificationService>, ICSBeHereNotificationService
    {
        public CSBeHereNotificationServiceClient(InstanceContext callbackInstance) : base(callbackInstance)
        {
        }

        public void OpenSession(string name) => Channel.OpenSession(name);

        public void CloseSession() => Channel.CloseSession();
    }
}
