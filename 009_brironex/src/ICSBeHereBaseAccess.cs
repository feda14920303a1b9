/*
 * Declares the operations once for both ICSBeHereAccess and ICSBeHereJSONAccess, which inherit
 * them. On the JSON endpoint each operation is a POST, the default method of WebInvoke, at a URI
 * template equal to the operation's name. The Wrapped body style expects the arguments as one JSON
 * object with a member per parameter name. It answers with one object that holds the result and
 * any out parameters.
 */
using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace brironex
{
    /// <summary>
    /// Operations of a logged-in person (mobile app, web, tablet). The WebInvoke attributes take
    /// effect only on the JSON endpoint (ICSBeHereJSONAccess); SOAP endpoints ignore them.
    /// </summary>
    [ServiceContract]
    public interface ICSBeHereBaseAccess
    {
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void DoWork();

        /// <summary>
        /// This operation has four out parameters and no result. The Bare body style allows at most
        /// one body value, so the wrapped style is what lets the JSON reply carry all four, as
        /// members named time, area, activity and activitysvgicon.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void GetLastOperation(out DateTime? time, out string area, out string activity, out string activitysvgicon);

        /// <summary>
        /// The data contract JSON serializer sends the AuthType argument as the enum's number, not
        /// its name.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        bool TryPassSWDevice(int authentdeviceid, AuthType authtype);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        List<SWDevice> GetSWDevices();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void GetBilance(out TimeSpan previousdays, out TimeSpan today);

        /// <summary>
        /// In the wrapped JSON reply the array is the member GetOpenableDoorsResult, the
        /// operation's name plus Result, as for every result here.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        DoorInfo[] GetOpenableDoors();

        /// <summary>
        /// Declares the same three faults as ICSBeHereAccess.OpenLantavexDoor. It takes the
        /// controller's database id rather than its bytes and returns nothing.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AccessDeniedFault))]
        [FaultContract(typeof(InvalidUserFault))]
        [FaultContract(typeof(ControllerCommunicationFault))]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void OpenDoor(int controllerid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        AuthDeviceInfo[] GetPassableAuthDevices();

        /// <summary>
        /// Declares InvalidUserFault and ControllerCommunicationFault but, unlike OpenDoor, no
        /// AccessDeniedFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidUserFault))]
        [FaultContract(typeof(ControllerCommunicationFault))]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        bool TryPassAuthDevice(int authentdeviceid);

        /// <summary>
        /// Both out values are nullable, so the reply may hold null for either one.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void GetFirstActivityOfToday(out DateTime? starttime, out int? activityid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        ActivityInfo[] MobileAppActivities();

        /// <summary>
        /// from and to are DateTime values, which the JSON endpoint reads and writes as
        /// /Date(milliseconds since 1970 UTC)/, with an offset such as +0100 added for local times.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        ActivityList MyActivities(DateTime from, DateTime to);

        /// <summary>
        /// Takes the same from and to range as MyActivities.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        ActivitySum[] MyActivitySums(DateTime from, DateTime to);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        ActivityIdAndCaption[] AllowedPassActivities();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        ActivityIdAndCaption[] AllowedBlockActivities();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        ActivityInfo[] PassAppActivities();

        /// <summary>
        /// The three NewBlockPresence operations differ only in how the period is given: one date
        /// for either half of a day, or a from and a to date for several days. Each returns an int
        /// and declares VacationOverlapFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(VacationOverlapFault))]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        int NewBlockPresence_FirstHalfDay(int activityid, DateTime date, string note);

        [OperationContract]
        [FaultContract(typeof(VacationOverlapFault))]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        int NewBlockPresence_SecondHalfDay(int activityid, DateTime date, string note);

        [OperationContract]
        [FaultContract(typeof(VacationOverlapFault))]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        int NewBlockPresence_MoreDays(int activityid, DateTime fromdate, DateTime todate, string note);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void DeleteBlockPresence(int vacationid);

        /// <summary>
        /// todatetime and areaid are nullable and may be sent as null.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        int NewPassPresence(int activityid, DateTime fromdatetime, DateTime? todatetime, string note, int? areaid);

        /// <summary>
        /// Identifies the presence by its from and to times rather than by an id, and returns an
        /// int.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        int DeletePassPresence(DateTime fromdatetime, DateTime? todatetime);

        /// <summary>
        /// The old times come first, in the shape DeletePassPresence takes them. The remaining
        /// parameters repeat NewPassPresence's parameters in its order.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        int EditPassPresence(DateTime oldfromdatetime, DateTime? oldtodatetime, int activityid, DateTime newfromdatetime, DateTime? newtodatetime, string note, int? areaid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        VacationInfo VacationInfo(int vacationid);

        /// <summary>
        /// Each EditBlockPresence operation takes vacationid first, then the parameters of the
        /// matching NewBlockPresence operation, and returns nothing.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(VacationOverlapFault))]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void EditBlockPresence_FirstHalfDay(int vacationid, int activityid, DateTime date, string note);

        [OperationContract]
        [FaultContract(typeof(VacationOverlapFault))]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void EditBlockPresence_SecondHalfDay(int vacationid, int activityid, DateTime date, string note);

        [OperationContract]
        [FaultContract(typeof(VacationOverlapFault))]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void EditBlockPresence_MoreDays(int vacationid, int activityid, DateTime fromdate, DateTime todate, string note);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        PersonState[] PersonStates();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void SetPassword(string password);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        bool CanEditOwnPresence();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        bool SimulateFailure();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        AreaAndCaption[] Areas();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void GetTotalSaldo(out DateTime? startdate, out TimeSpan? totalsaldo);

        /// <summary>
        /// controllerid and toareaid arrive as strings, not as ints as elsewhere in this contract,
        /// and RegisterFault is the only fault declared.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(RegisterFault))]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void RegisterNfcTagAuthentDevice(string nfcid_base64, string controllerid, string name, string toareaid);

        /// <summary>
        /// Takes the same nfcid_base64 string as RegisterNfcTagAuthentDevice and declares the same
        /// two faults as TryPassAuthDevice.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidUserFault))]
        [FaultContract(typeof(ControllerCommunicationFault))]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        bool TryPassNfcTag(string nfcid_base64);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        UserPermissions GetPermissions();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        FundedActivitySum[] GetFundedActivitySums();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void SetLanguage(string lng);

        /// <summary>
        /// areaid is nullable, matching the int? result of GetDefaultArea.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void SetDefaultArea(int? areaid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        string GetLanguage();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        int? GetDefaultArea();

        /// <summary>
        /// Takes the whole array in one call, as SetFavouriteAuthentDevices does with
        /// PersonFavouriteAuthentDevice.
        /// </summary>
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void SetFavouriteControllers(PersonFavouriteController[] ctrls);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Json)]
        void SetFavouriteAuthentDevices(PersonFavouriteAuthentDevice[] ads);
    }
}
