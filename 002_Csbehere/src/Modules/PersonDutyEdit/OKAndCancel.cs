using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WatchIt.Controls.OKAndCancel
{
    public class OKEventArgs
    {
        /// <summary>
        /// The OK command sets false to keep the dialog open.
        /// </summary>
        public bool CanClose { get; set; } = true;
    }

    /// <summary>
    /// The OK and Cancel buttons of a dialog: OK runs OKCommand with an OKEventArgs and closes the
    /// window as confirmed unless the command refused; Cancel closes it unconfirmed.
    /// </summary>
    public class OKAndCancel : StackPanel
    {
        public static readonly DependencyProperty OKCommandProperty = DependencyProperty.Register(nameof(OKCommand), typeof(ICommand), typeof(OKAndCancel));

        public ICommand OKCommand
        {
            get => (ICommand)GetValue(OKCommandProperty);
            set => SetValue(OKCommandProperty, value);
        }

        public OKAndCancel()
        {
            Orientation = Orientation.Horizontal;
            HorizontalAlignment = HorizontalAlignment.Right;
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 70, Margin = new Thickness(4) };
            ok.Click += (s, e) =>
            {
                var args = new OKEventArgs();
                OKCommand?.Execute(args);
                if (args.CanClose)
                    Window.GetWindow(this).DialogResult = true;
            };
            Children.Add(ok);
            Children.Add(new Button { Content = "Storno", IsCancel = true, MinWidth = 70, Margin = new Thickness(4) });
        }
    }
}
