using System.Linq;
using System.Windows;
using CSBeHereEFModel;

namespace Csbehere.Dialogs.Login
{
    /// <summary>
    /// Signs a person in with nick and password (or login token), checked as the server checks them.
    /// </summary>
    public partial class LoginDialog : Window
    {
        bool loggedIn;

        public LoginDialog()
        {
            InitializeComponent();
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            var nick = NickBox.Text;
            var password = PasswordBox.Password;
            person person;
            using (var ctx = new CsbehereDbContext())
            {
                person = nick == "" ? null : ctx.persons.SingleOrDefault(p => p.nick == nick);
            }
            if (person == null || !((person.logintoken != null && person.logintoken == password) || person.IsPasswordValid(password)))
            {
                ErrorText.Text = "Neplatné jméno nebo heslo.";
                return;
            }
            loggedIn = true;
            App.LogIn(person, nick, password);
            Close();
        }

        /// <summary>
        /// Closing the login without signing in ends the program.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            if (!loggedIn)
                Application.Current.Shutdown();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
