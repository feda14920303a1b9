using CSBeHereSrvAccess;
using CSBeHereSrvAccess.CSBeHereAccessReference;
using System;
using System.ServiceModel;

namespace Csbehere
{
    /// <summary>
    /// One call to the server over a new connection. A server that cannot be reached gives
    /// isavailable false instead of an exception; faults the server sends are thrown.
    /// </summary>
    public static class ServerAccess
    {
        public static bool InvokeNoThrow(Action<ICSBeHereAccess> action)
        {
            return InvokeNoThrow<object>(cbha => { action(cbha); return null; }).isavailable;
        }

        public static (bool isavailable, T result) InvokeNoThrow<T>(Func<ICSBeHereAccess, T> func)
        {
            var client = CSBehereSrvConnection.Instance.CreateClient();
            try
            {
                var result = func(client);
                client.Close();
                return (true, result);
            }
            catch (Exception e) when ((e is CommunicationException && !(e is FaultException)) || e is TimeoutException)
            {
                client.Abort();
                return (false, default);
            }
            catch
            {
                client.Abort();
                throw;
            }
        }
    }
}
