/*
 * Loads the controllers and the server's backup list when created. Listing and restoring go
 * through ServerAccess.InvokeNoThrow, which reports whether the server answered, so an unreachable
 * server leaves an empty list or a message instead of an exception. The serial part parses Data
 * from hex, calls the chosen function on the unit at PortName and puts the answer bytes, or any
 * exception's message, into Result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Csbehere.Arduino;
using Csbehere.Dialogs;
using CSBeHereEFModel;
using CSBeHereSrvAccess;
using CSBeHereSrvAccess.CSBeHereAccessReference;
using Lantavex.Base;
using Lantavex.UI.Generic;

namespace Csbehere.Modules.Maintenance
{
    /// <summary>
    /// Database backups (made into the database server's backup folder, listed and restored by the server) and the
    /// functions of a control unit attached to a serial port.
    /// </summary>
    class MaintenanceVM : VMBase
    {
        public MaintenanceVM()
        {
            using var ctx = new CsbehereDbContext();
            Controllers = ctx.controllers.OrderBy(c => c.name).ToList();
            LoadBackups();
        }

        DbBackupInfo[] _backups;
        public DbBackupInfo[] Backups { get => _backups; private set => SetProperty(ref _backups, value); }

        public DbBackupInfo SelectedBackup { get; set; }

        void LoadBackups()
        {
            var (available, backups) = ServerAccess.InvokeNoThrow(a => a.GetAllBackups());
            // An unreachable server gives an empty array, not null.
            Backups = available ? backups : new DbBackupInfo[0];
        }

        /// <summary>
        /// Each command is made anew on every read; none holds state of its own.
        /// </summary>
        public RelayCommand RefreshBackupsCommand => new RelayCommand(LoadBackups);

        public RelayCommand BackupCommand => new RelayCommand(() =>
        {
            var dialog = new BackupDbDialog { Owner = Application.Current.MainWindow };
            if (dialog.ShowDialog() != true)
                return;
            AppBusyManager.SetBusyState();
            // The backup is made through the database context with the file name from the dialog,
            // then the list is read again so the new backup appears.
            using (var ctx = new CsbehereDbContext())
                ctx.BackupCurrentDatabase(dialog.FileName);
            LoadBackups();
        });

        public RelayCommand RestoreCommand => new RelayCommand(() =>
        {
            var b = SelectedBackup;
            // The restore needs a Yes; the command is enabled only with a selected backup, so b is
            // set here.
            if (MessageBox.Show($"Obnovit databázi ze zálohy {b.FullPath} ({b.BackupStartDate})? Současná data budou nahrazena.", "Obnovení databáze",
                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;
            // A false result means the server did not answer.
            if (!ServerAccess.InvokeNoThrow(a => a.RestoreDB(b.FullPath, b.Position)))
                MessageBox.Show("Server není dostupný.");
        }, () => SelectedBackup != null);

        public IEnumerable<controller> Controllers { get; }

        public controller SelectedController { get; set; }

        public RelayCommand CloneCommand => new RelayCommand(() => new CloneControllerV { Owner = Application.Current.MainWindow }.Execute(SelectedController.controllerid),
            () => SelectedController != null);

        /// <summary>
        /// Default port name, changeable by the user.
        /// </summary>
        public string PortName { get; set; } = "COM3";

        public IEnumerable<KeyValuePair<byte, string>> Functions { get; } = new KeyValueList<byte, string>
        {
            { ArduinoSerial.FUN_GETPRIVEEPROM, "Číst privátní EEPROM" },
            { ArduinoSerial.FUN_GETFACTEEPROM, "Číst tovární EEPROM" },
            { ArduinoSerial.FUN_SETFACTEEPROM, "Zapsat tovární EEPROM" },
            { ArduinoSerial.FUN_GETPUBEEPROM, "Číst veřejnou EEPROM" },
            { ArduinoSerial.FUN_SETPUBEEPROM, "Zapsat veřejnou EEPROM" },
            { ArduinoSerial.FUN_SENDUDP, "Odeslat UDP" },
            { ArduinoSerial.FUN_EEPROMRESET, "Reset EEPROM" },
            { ArduinoSerial.FUN_TOTALRESETALL, "Úplný reset" },
        };

        /// <summary>
        /// Reading the private EEPROM is the default function.
        /// </summary>
        public byte Function { get; set; } = ArduinoSerial.FUN_GETPRIVEEPROM;

        /// <summary>
        /// The function's data in hexadecimal, bytes separated by spaces or not.
        /// </summary>
        public string Data { get; set; }

        string _result;
        public string Result { get => _result; private set => SetProperty(ref _result, value); }

        public RelayCommand CallFunctionCommand => new RelayCommand(async () =>
        {
            try
            {
                // Spaces are removed, so "0A 1B" and "0A1B" give the same two bytes; an odd last
                // digit is dropped since the length is halved, so "0A1" gives one byte 0x0A.
                var hex = (Data ?? "").Replace(" ", "");
                var data = Enumerable.Range(0, hex.Length / 2).Select(i => byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber)).ToArray();
                // The port is disposed when the block ends, also after a failure.
                using var serial = new ArduinoSerial(PortName);
                // Empty data is passed as null.
                var answer = await serial.CallFunction(Function, data.Length == 0 ? null : data);
                // The answer is shown as dash-separated hex, bytes 0x0A and 0x1B as "0A-1B"; a
                // null answer shows an empty string.
                Result = BitConverter.ToString(answer ?? new byte[0]);
            }
            catch (Exception ex)
            {
                // Any failure, whether bad hex, the port or the call, shows only its message.
                Result = ex.Message;
            }
        });
    }
}
