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
            App.LogIn(person, nick, password);
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
