/*
 * Keeps the signed-in person's encoded credentials, opens a duplex notification session with them
 * and creates access clients for single calls. Until Connect runs, CreateClient gives a client on
 * the terminals' endpoint; after it, every client carries the stored credentials. Each call
 * through a created client closes it on success and aborts it on any failure. Server callbacks
 * arrive on this same object, and DisconnectAll or a kick clears the session.
 */
using CSBeHereSrvAccess.CSBeHereAccessReference;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

namespace CSBeHereSrvAccess
{
    /// <summary>
    /// Carries the id that the server sends with an authentication notification.
    /// </summary>
    public class AuthenticationEventArgs : EventArgs
    {
        public int AuthenticationID { get; }

        public AuthenticationEventArgs(int authenticationid)
        {
            AuthenticationID = authenticationid;
        }
    }

    /// <summary>
    /// The desktop's connection to the server: the signed-in person's credentials (user name and
    /// password each the Base64 of the UTF-16 text) and the notification session, whose
    /// authentications are raised as OnAuthentication. Endpoints come from the client section of
    /// the program's config.
    /// </summary>
    public class CSBehereSrvConnection : ICSBeHereNotificationCallback
    {
        /// <summary>
        /// The one shared connection; the credentials that Connect stores are used by every later
        /// CreateClient.
        /// </summary>
        public static CSBehereSrvConnection Instance { get; } = new CSBehereSrvConnection();

        string username;
        string password;
        CSBeHereNotificationServiceClient notifications;

        public event EventHandler<AuthenticationEventArgs> OnAuthentication;

        /// <summary>
        /// For example "ab" gives the UTF-16 little-endian bytes 61 00 62 00, which encode as
        /// "YQBiAA==".
        /// </summary>
        static string Encode(string text) => Convert.ToBase64String(Encoding.Unicode.GetBytes(text));

        /// <summary>
        /// Called after the person has signed in; opens the notification session.
        /// </summary>
        public void Connect(string nick, string personpassword)
        {
            // The credentials are stored before the session opens, so they remain in use by
            // CreateClient even if OpenSession then fails.
            username = Encode(nick);
            password = Encode(personpassword);
            // The InstanceContext routes the server's callbacks to this object's
            // ICSBeHereNotificationCallback methods.
            notifications = new CSBeHereNotificationServiceClient(new InstanceContext(this));
            notifications.ClientCredentials.UserName.UserName = username;
            notifications.ClientCredentials.UserName.Password = password;
            // The scope makes the header apply to the OpenSession call made inside it; the header
            // repeats both encoded values under the name UserName.
            using (new OperationContextScope(notifications.InnerChannel))
            {
                OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("UserName", "urn:csbehere", new[] { username, password }));
                notifications.OpenSession(Environment.MachineName);
            }
        }

        /// <summary>
        /// Before anyone signs in, a client without credentials on the terminals' endpoint.
        /// </summary>
        internal CSBeHereAccessClient CreateClient()
        {
            if (username == null)
            {
                // "*" picks the endpoint configured for the terminal contract; only its binding
                // and address are used.
                var terminal = new ChannelFactory<ICSBeHereTerminalAccess>("*").Endpoint;
                return new CSBeHereAccessClient(terminal.Binding, terminal.Address);
            }
            var client = new CSBeHereAccessClient();
            client.ClientCredentials.UserName.UserName = username;
            client.ClientCredentials.UserName.Password = password;
            return client;
        }

        public IEnumerable<string> GetAddins()
        {
            var client = CreateClient();
            try
            {
                var addins = client.GetAddins();
                client.Close();
                return addins;
            }
            catch
            {
                // Abort rather than Close, since closing a faulted channel throws again; the
                // original exception is then rethrown.
                client.Abort();
                throw;
            }
        }

        /// <summary>
        /// A controller that has not yet talked to the server (fault code NCY) is logged, not
        /// thrown.
        /// </summary>
        public void OpenLantavexDoor_HandleControllerNotConnected(byte[] serialnr, ushort ms, Action<string> log)
        {
            var client = CreateClient();
            try
            {
                log($"otevřeno na {client.OpenLantavexDoor(serialnr, ms)} ms");
                client.Close();
            }
            catch (FaultException e) when (e.Code.Name == "NCY")
            {
                client.Abort();
                log($"jednotka {BitConverter.ToString(serialnr)} se ještě nepřipojila k serveru");
            }
            catch
            {
                client.Abort();
                throw;
            }
        }

        public void DisconnectAll()
        {
            // Nothing to do if Connect never ran or the session was already cleared by a kick.
            if (notifications == null)
                return;
            try
            {
                notifications.CloseSession();
                notifications.Close();
            }
            catch (Exception e) when (e is CommunicationException || e is TimeoutException)
            {
                // On a communication failure or timeout the channel is aborted; either way the
                // field is cleared so a later Connect starts a new session.
                notifications.Abort();
            }
            notifications = null;
        }

        void ICSBeHereNotificationCallback.OnAuthentication(int authenticationid) => OnAuthentication?.Invoke(this, new AuthenticationEventArgs(authenticationid));

        void ICSBeHereNotificationCallback.OnSignal(int signalid) { }

        void ICSBeHereNotificationCallback.OnDoorOpening(int dooropeningid) { }

        void ICSBeHereNotificationCallback.OnOther(string msg) { }

        /// <summary>
        /// A kick ends the session here; the credentials stay stored, so CreateClient keeps using
        /// them.
        /// </summary>
        void ICSBeHereNotificationCallback.OnKick()
        {
            notifications?.Abort();
            notifications = null;
        }
    }
}
