using CSBeHereEFModel;
using System;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

/// <summary>
/// Who calls a WCF operation. A person signs in with the UserName credential: user name and
/// password are each the Base64 of the UTF-16 text, the password being the person's password or
/// login token. A caller signed in with a Windows account is the superuser; a caller with no
/// credentials at all is an anonymous terminal. On Mono the user name comes in HTTP Basic or, on a
/// net.tcp session, in a message header.
/// </summary>
public static class IdentityProvider
{
    public abstract class LoggedUserInfo { }

    public class NormalUser : LoggedUserInfo
    {
        public readonly string loggedinnick;

        public NormalUser(string nick)
        {
            loggedinnick = nick;
        }
    }

    public class SuperUser : LoggedUserInfo { }

    public class Terminal : LoggedUserInfo { }

    public static LoggedUserInfo GetLoggedInUserInfo()
    {
        var context = OperationContext.Current;
        var identity = context?.IncomingMessageProperties.Security?.ServiceSecurityContext.PrimaryIdentity;
        if (identity is WindowsIdentity && identity.IsAuthenticated)
            return new SuperUser();
        var username = identity != null && identity.IsAuthenticated ? identity.Name : CheckedBasicUserName(context) ?? CheckedHeaderUserName(context);
        if (username == null)
            return new Terminal();
        return new NormalUser(Decode(username));
    }

    /// <summary>
    /// The user name of the request's HTTP Basic credentials, if the endpoint's transport checks
    /// them (with UserNameValidator). Mono's WCF checks them but leaves the security context empty.
    /// </summary>
    static string CheckedBasicUserName(OperationContext context)
    {
        var endpoint = context?.Host.Description.Endpoints.FirstOrDefault(e => e.Address.Uri == context.EndpointDispatcher.EndpointAddress.Uri);
        if (endpoint?.Binding.CreateBindingElements().Find<HttpTransportBindingElement>()?.AuthenticationScheme != AuthenticationSchemes.Basic
            || !context.IncomingMessageProperties.TryGetValue(HttpRequestMessageProperty.Name, out var request))
            return null;
        var credentials = Encoding.ASCII.GetString(Convert.FromBase64String(((HttpRequestMessageProperty)request).Headers[HttpRequestHeader.Authorization].Substring("Basic ".Length)));
        return credentials.Substring(0, credentials.IndexOf(':'));
    }

    /// <summary>
    /// The user name of the "UserName" header (user name and password) that CSBehereSrvConnection
    /// sends with OpenSession: Mono's net.tcp has no message security to carry the ClientCredentials.
    /// </summary>
    static string CheckedHeaderUserName(OperationContext context)
    {
        int index = context?.IncomingMessageHeaders.FindHeader("UserName", "urn:csbehere") ?? -1;
        if (index < 0)
            return null;
        var credentials = context.IncomingMessageHeaders.GetHeader<string[]>(index);
        new UserNameValidator().Validate(credentials[0], credentials[1]);
        return credentials[0];
    }

    static string Decode(string base64) => Encoding.Unicode.GetString(Convert.FromBase64String(base64));

    /// <summary>
    /// Registered in the service credentials of App.config (userNamePasswordValidationMode Custom).
    /// </summary>
    public class UserNameValidator : UserNamePasswordValidator
    {
        public override void Validate(string userName, string password)
        {
            string nick, secret;
            try
            {
                nick = Decode(userName);
                secret = Decode(password);
            }
            catch (FormatException)
            {
                throw new SecurityTokenException("Jméno a heslo nejsou v Base64.");
            }
            using (var ctx = new CsbehereDbContext())
            {
                var person = nick == "" ? null : ctx.persons.SingleOrDefault(p => p.nick == nick);
                if (person == null || !((person.logintoken != null && person.logintoken == secret) || person.IsPasswordValid(secret)))
                    throw new SecurityTokenException("Neplatné jméno nebo heslo.");
            }
        }
    }
}
