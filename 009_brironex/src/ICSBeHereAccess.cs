/*
 * Inherits every ICSBeHereBaseAccess operation and adds its own, none of which carries WebInvoke.
 * A listed FaultContract lets a client catch that fault as FaultException of its type. Operations
 * such as GetPublicData and SetPublicData list only ControllerCommunicationFault.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using brironex.Scheduling;
using csbeheresrv.Licensing;
using csbeheresrv.OfflineAuthorization;

namespace brironex
{
    /// <summary>
    /// The desktop client's and the web's contract: the person's operations plus licence,
    /// controllers, database backup and network simulation.
    /// </summary>
    [ServiceContract]
    public interface ICSBeHereAccess : ICSBeHereBaseAccess
    {
        [OperationContract]
        [FaultContract(typeof(CsBeHereLicensingFault))]
        string GetSqlConnectionString();

        /// <summary>
        /// With three fault types declared, a caller can tell the three failures apart by type
        /// rather than by message.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(InvalidUserFault))]
        [FaultContract(typeof(ControllerCommunicationFault))]
        ushort OpenLantavexDoor(byte[] controllerbytes, ushort timeout);

        [OperationContract]
        [FaultContract(typeof(ControllerCommunicationFault))]
        byte[] GetPublicData(byte[] controller);

        [OperationContract]
        [FaultContract(typeof(ControllerCommunicationFault))]
        void SetPublicData(byte[] controller, byte[] pubData);

        [OperationContract]
        DateTime? LicenseValidTo();

        [OperationContract]
        void RefreshLicence();

        [OperationContract]
        List<string> GetAddins();

        [OperationContract]
        [FaultContract(typeof(ControllerOfflineAuthorizationFault))]
        ArduinoUploadResult UploadOfflineAuthorization(int controllerid, bool onlyifdifferent);

        [OperationContract]
        [FaultContract(typeof(ControllerOfflineAuthorizationFault))]
        void DownloadAuthLogsFromDevice(int controllerid);

        [OperationContract]
        ControllerInfo[] GetConnectedControllers();

        /// <summary>
        /// Takes the same backup file and backup set number as DBUtils.RestoreDB, but not the
        /// connection string.
        /// </summary>
        [OperationContract]
        void RestoreDB(string backupPath, int position);

        [OperationContract]
        void BackupDB();

        [OperationContract]
        DbBackupInfo[] GetAllBackups();

        [OperationContract]
        SimulationSettings GetSimulatedNetworkConditions();

        [OperationContract]
        void SimulateNetworkConditions(SimulationSettings settings);

        [OperationContract]
        LicenceClientProperties GetLicenceProperties();

        /// <summary>
        /// These two strings are what Licence.SetLicenceProperties stores from
        /// LicenceClientProperties' Item1 and Item2.
        /// </summary>
        [OperationContract]
        void SetLicenceProperties(string customerExternalID, string customerNote);

        /// <summary>
        /// The authentication id comes back as an out parameter beside the bool result.
        /// </summary>
        [OperationContract]
        bool TryPassTerminalButton(int terminalbuttonid, int personkeyid, out int authenticationid);
    }
}
