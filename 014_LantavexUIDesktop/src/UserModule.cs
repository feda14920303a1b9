/*
 * Base WPF user control for pages, adding a string Title dependency property so derived pages can
 * set or bind a title through the WPF property system.
 */
using System.Runtime;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Lantavex.UI.Desktop
{
    /// <summary>
    ///     Base user module class for all project pages
    /// </summary>
    public class UserModule : System.Windows.Controls.UserControl
    {
        #region DependencyProperties
        /// <summary>
        /// Registered without metadata, so Title defaults to null until set.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(UserModule));
        #endregion
        #region publicProperties
        public string Title
        {
            // Bindings and styles reach the value through the property system rather than this
            // wrapper, so logic added here would not run for them.
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        #endregion
    }
}
