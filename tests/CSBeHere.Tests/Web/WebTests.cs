/*
 * Checks login, the home shell, language choice, password recovery, logout and the /log page of
 * the running site over HTTP. NewPerson saves a person who can log in by password or token, with
 * one mail address for recovery. LoggedIn logs that person in by token and returns a browser whose
 * cookies carry the login. Redirects are followed, so most checks compare the final request path.
 * The shared WebFixture is kept because W21 starts a second site through it, and Body undoes the
 * transfer encoding of a received mail.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using CSBeHere.Tests.Database;
using CSBeHereEFModel;
using Xunit;

namespace CSBeHere.Tests.Web
{
    /// <summary>
    /// Jobs W1-W3 and W21 through HTTP against the started site and server: login (the licence gate,
    /// the login token), the shell, the language, password recovery, logout and the /log page.
    /// </summary>
    [Collection("Database")]
    public class WebTests : IClassFixture<WebFixture>
    {
        readonly WebFixture _web;

        /// <summary>
        /// The same fixture instance is shared by all tests of the class.
        /// </summary>
        public WebTests(WebFixture web)
        {
            _web = web;
        }

        /// <summary>
        /// Appends 8 hex digits of a new GUID, so names, nicks and mail addresses do not collide in
        /// the shared database.
        /// </summary>
        static string U(string s) => s + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// A person with a password, a login token and a login e-mail, whose role lets him use the
        /// web and its dashboard.
        /// </summary>
        static person NewPerson()
        {
            using (var ctx = new CsbehereDbContext())
            {
                // Level2 access with web use on and full access to the Dashboard module only.
                var role = new role { name = U("Web"), accesscontroltype = AccessControlLevel.Level2, swaccess_www = true };
                role.rolemoduleaccesses.Add(new rolemoduleaccess { modulename = "Dashboard", subitemaccesstype = SubItemAccessType.FullAccess });
                var person = new person { firstname = "Eva", lastname = U("Malá"), nick = U("em"), team = new team { name = U("Tým"), teamshiftmodelid = TeamShiftModel.Constant } };
                // The password "heslo" is what W1 and the recovery test log in with or replace.
                person.SetPassword("heslo");
                person.GenerateLoginToken();
                person.roles.Add(role);
                // The only mail of the person, marked for login management, which is where
                // recovery sends its link.
                person.personmails.Add(new personmail { mail = U("eva") + "@skola.cz", loginmanagement = true });
                ctx.persons.Add(person);
                ctx.SaveChanges();
                // The returned object keeps its id, token and mail after the context is disposed.
                return person;
            }
        }

        /// <summary>
        /// The url parameter lets W21 log the same person in on a second site.
        /// </summary>
        internal static WebFixture.Browser LoggedIn(person person, string url = WebFixture.Url)
        {
            var browser = new WebFixture.Browser(url);
            var home = browser.GetAsync("Login/Index?logintoken=" + Uri.EscapeDataString(person.logintoken)).Result;
            Assert.Equal("/UserHome/UserHome", home.RequestMessage.RequestUri.AbsolutePath);
            return browser;
        }

        [Fact]
        public void W1_PasswordLoginIsRefusedForTheLicenceOrAWrongPassword_AWrongTokenIsInvalid()
        {
            var person = NewPerson();
            var browser = new WebFixture.Browser();

            // Even the right password is refused with the licence message, and the home page then
            // still redirects to the login page.
            var answer = WebFixture.PostForm(browser, "Login/Index", "Login/Authorise", ("nick", person.nick), ("Password", "heslo"));
            Assert.Contains("Licence není aktivována.", WebFixture.Text(answer));
            Assert.Equal("/Login/Index", browser.GetAsync("UserHome/UserHome").Result.RequestMessage.RequestUri.AbsolutePath);
            // A wrong password yields the invalid name or password message instead.
            Assert.Contains("Neplatné uživatelské jméno nebo heslo.", WebFixture.Text(WebFixture.PostForm(browser, "Login/Index", "Login/Authorise", ("nick", person.nick), ("Password", "jiné"))));

            // An unknown token redirects to TokenInvalid instead of the login page.
            Assert.Equal("/Login/TokenInvalid", browser.GetAsync("Login/Index?logintoken=neplatny").Result.RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public void W1_W3_TokenOpensTheHomeWithTheMenu_LogoutEndsTheSession()
        {
            var browser = LoggedIn(NewPerson());
            var home = browser.GetStringAsync("UserHome/UserHome").Result;
            Assert.Contains("id=\"menu\"", home);
            Assert.Contains("/Login/Logout", home);

            // Logging out returns the login form. Afterwards the home page redirects to the login
            // page and the menu is gone.
            Assert.Contains("/Login/Authorise", WebFixture.Text(browser.GetAsync("Login/Logout").Result));
            var after = browser.GetAsync("UserHome/UserHome").Result;
            Assert.Equal("/Login/Index", after.RequestMessage.RequestUri.AbsolutePath);
            Assert.DoesNotContain("id=\"menu\"", WebFixture.Text(after));
        }

        [Fact]
        public void W1_TheTokenOfAPersonWithoutWebAccessEndsSignedOutOnTheLoginPage()
        {
            var person = NewPerson();
            using (var ctx = new CsbehereDbContext())
            {
                // Web access is removed after the token was made, so the token itself is valid but
                // its owner may no longer use the web.
                ctx.persons.Find(person.personid).roles.Single().swaccess_www = false;
                ctx.SaveChanges();
            }
            var browser = new WebFixture.Browser();

            var answer = browser.GetAsync("Login/Index?logintoken=" + Uri.EscapeDataString(person.logintoken)).Result;
            // The request still ends with 200 on the login page with the sign-in-again message.
            // The next login page shows the form, so no login was kept.
            Assert.Equal((HttpStatusCode.OK, "/Login/Index"), (answer.StatusCode, answer.RequestMessage.RequestUri.AbsolutePath));
            Assert.Contains("Přihlaste se prosím znovu.", WebFixture.Text(answer));
            Assert.Contains("/Login/Authorise", WebFixture.Text(browser.GetAsync("Login/Index").Result));
        }

        [Fact]
        public void W2_TheLanguageIsOneOfCsEnSk()
        {
            var browser = LoggedIn(NewPerson());
            foreach (var language in new[] { "cs", "en", "sk" })
            {
                // Each allowed language redirects to the settings page and is stored in the
                // Language cookie.
                var answer = browser.GetAsync("Settings/ChangeLanguage?LanguageAbbrevation=" + language).Result;
                Assert.Equal("/Settings/Settings", answer.RequestMessage.RequestUri.AbsolutePath);
                Assert.Equal(language, browser.Cookie("Language"));
            }
            // Any other language, here "de", is answered with 400.
            Assert.Equal(HttpStatusCode.BadRequest, browser.GetAsync("Settings/ChangeLanguage?LanguageAbbrevation=de").Result.StatusCode);
        }
    
        /// <summary>
        /// The text of a mail as the SMTP stand-in received it, its transfer encoding undone.
        /// </summary>
        static string Body(string data)
        {
            // Headers and body are split at the first blank line after line ends are normalized.
            var parts = data.Replace("\r\n", "\n").Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
            if (parts[0].Contains("base64"))
                return Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Replace("\n", "")));
            // Soft line breaks "=\n" are dropped and each "=XX" becomes the character with that
            // code, so "=3D" becomes "=". Each byte becomes one char, which is enough to find an
            // ASCII link.
            if (parts[0].Contains("quoted-printable"))
                return Regex.Replace(parts[1].Replace("=\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
            return parts[1];
        }

        [Fact]
        public void W1_RecoveryMailsALinkThatSetsANewPassword()
        {
            var person = NewPerson();
            var mail = person.personmails.Single().mail;
            // Recovery mail is sent to this receiver, which must be stopped in finally even if an
            // assertion fails.
            var smtp = DatabaseFixture.StartSmtp();
            try
            {
                var browser = new WebFixture.Browser();

                WebFixture.PostForm(browser, "Login/Recovery", "Login/Recovery", ("Email", mail));
                string text;
                // The list is read under a lock on itself, and Single requires exactly one mail to
                // the person's address.
                lock (smtp.Messages)
                    text = Body(smtp.Messages.Single(m => m.To.Contains(mail)).Data);
                var link = Regex.Match(text, @"http://\S+").Value;
                Assert.StartsWith(WebFixture.Url + "Login/RecoveryPassword?token=", link);

                // The link page supplies the antiforgery token. The token field is the link's text
                // after its first '=', unescaped because the form encoding escapes it again.
                var answer = WebFixture.PostForm(browser, link, "Login/RecoveryPassword", ("Token", Uri.UnescapeDataString(link.Substring(link.IndexOf('=') + 1))), ("Password", "nové heslo"), ("ConfirmPassword", "nové heslo"));
                Assert.Contains("Heslo bylo změněno", WebFixture.Text(answer));
                using (var ctx = new CsbehereDbContext())
                    Assert.True(ctx.persons.Find(person.personid).IsPasswordValid("nové heslo"));
            }
            finally
            {
                smtp.Stop();
            }
        }

        [Fact]
        public void W21_LogListsALoggedErrorOnlyWhenLogPageIsTrue()
        {
            var person = NewPerson();
            var browser = LoggedIn(person);
            // A unique query string makes this request's log entry distinguishable from those of
            // other runs.
            var failing = "/Settings/ChangeSchoolNotifi?bez=" + U("");

            // The failing request is not redirected, and the default site, started with LogPage
            // true, lists it on /log.
            Assert.Equal("/Settings/ChangeSchoolNotifi", browser.GetAsync(failing).Result.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains(failing, WebFixture.Text(browser.GetAsync("log").Result));

            // A second site with LogPage false; it is recorded in the fixture and stopped with it.
            // Its /log answers 403.
            _web.StartSite("http://127.0.0.1:43541/", false);
            Assert.Equal(HttpStatusCode.Forbidden, LoggedIn(person, "http://127.0.0.1:43541/").GetAsync("log").Result.StatusCode);
        }
    }
}
