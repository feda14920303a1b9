using System.Windows;

namespace Installer
{
    /// <summary>
    /// WPF's message box over the main window, answered as a Windows Forms DialogResult (both take
    /// the Win32 values IDYES, IDNO, ...).
    /// </summary>
    class MessageBox
    {
        public enum IconType
        {
            Error = MessageBoxImage.Error
        }

        public enum Buttons
        {
            YesNo = MessageBoxButton.YesNo
        }

        readonly string _text, _caption;
        readonly IconType _icon;
        readonly Buttons _buttons;

        public MessageBox(string text, string caption, IconType icon, Buttons buttons)
        {
            _text = text;
            _caption = caption;
            _icon = icon;
            _buttons = buttons;
        }

        public System.Windows.Forms.DialogResult Show()
        {
            return (System.Windows.Forms.DialogResult)System.Windows.MessageBox.Show(Application.Current.MainWindow, _text, _caption, (MessageBoxButton)_buttons, (MessageBoxImage)_icon);
        }
    }
}
