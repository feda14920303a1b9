/*
 * Pairs a contract the client calls with a callback contract the server calls back on.
 * SessionMode.Required refuses bindings without sessions, so a client's calls and the callbacks to
 * it share one session.
 */
using System;
using System.ServiceModel;

namespace brironex
{
    /// <summary>
    /// Duplex session over which the server pushes authentications, signals, door openings and
    /// messages to a connected client.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ICSBeHereNotificationCallback))]
    public interface ICSBeHereNotificationService
    {
        [OperationContract]
        void OpenSession(string name);

        [OperationContract]
        void CloseSession();

        [OperationContract]
        string[] CallbackInfos();

        [OperationContract]
        TimeSpan GetConnectionLifeTime();

        [OperationContract]
        TimeSpan GetServerLifeTime();

        [OperationContract]
        void KickAll();
    }

    /// <summary>
    /// Every callback is one-way. The server sends it without waiting for a reply, and an exception
    /// in the client's handler is not returned to the server.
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
}
