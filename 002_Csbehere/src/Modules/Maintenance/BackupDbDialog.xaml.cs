/*
 * Collects a backup file name, an optional note and an overwrite flag in a WPF dialog, and checks
 * them for data binding. Each change of FileName or Description also raises PropertyChanged for
 * IsValid, so a bound view reads IsValid again. The IsValid getter then rebuilds ErrorMessage and
 * announces that change too. The OK handler uses the same check to set the dialog result.
 */
using Lantavex.Base;
using Csbehere.Properties;
using Lantavex.UI.Generic;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Text;
using System.Windows;

namespace Csbehere.Modules.Maintenance
{
    /// <summary>
    /// Interaction logic for BackupDbDialog.xaml
    /// </summary>
    public partial class BackupDbDialog : Window, INotifyPropertyChanged
    {

        public BackupDbDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Validation runs again at click time, and its true or false result becomes DialogResult,
        /// so a caller of ShowDialog learns whether the values passed.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e) => DialogResult = IsValid;

        public string FileName
        {
            get => _fileName;
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    RaisePropertyChanged(nameof(FileName));
                    RaisePropertyChanged(nameof(IsValid));
                }
            }
        }


        public string Description

        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    RaisePropertyChanged(nameof(Description));
                    RaisePropertyChanged(nameof(IsValid));
                }

            }
        }

        /// <summary>
        /// Overwrite takes no part in validation, so unlike the other setters it raises only its
        /// own change.
        /// </summary>
        public bool Overwrite {
            get => _overwrite;
            set
            {
                if(_overwrite != value)
                {
                    _overwrite = value;
                    RaisePropertyChanged(nameof(Overwrite));
                }
            }
        }

        /// <summary>
        /// The default is built once per dialog instance from the current date, giving Zaloha_
        /// followed by eight yyyyMMdd digits and .bak.
        /// </summary>
        string _fileName = $"Zaloha_{DateTime.Now:yyyyMMdd}.bak";
        bool _overwrite = true;
        string _description;
        public string ErrorMessage { get; private set; }

        public bool IsValid
        {
            get
            {
                var errorMessage = new StringBuilder();
                if (string.IsNullOrEmpty(FileName))
                    errorMessage.AppendLine("Pole 'Název souboru' je povinné");
                else
                {
                    // This check is only reached for a non-empty name: any character from
                    // Path.GetInvalidFileNameChars, such as a path separator, makes the name
                    // invalid.
                    if (FileName?.IndexOfAny(Path.GetInvalidFileNameChars()) != -1)
                        errorMessage.AppendLine("Název souboru obsahuje neplatné znaky");
                }
                // A null note passes, because the lifted comparison with null yields false.
                if (Description?.Length > 255)
                    errorMessage.AppendLine("Poznámka může obsahovat maximálně 255 znáků");

                ErrorMessage = errorMessage.ToString().TrimEnd();
                RaisePropertyChanged(nameof(ErrorMessage));
                // Messages are joined with line breaks and the last break is trimmed, so the
                // result is true exactly when no rule appended a message.
                return ErrorMessage == string.Empty;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
