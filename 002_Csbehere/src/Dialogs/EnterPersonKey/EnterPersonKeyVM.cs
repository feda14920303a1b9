/*
 * Turns a hand-typed key code in the chosen import format into key bytes and a key technology.
 * Import does the conversion, so both follow the people import's rules. Validate performs a trial
 * conversion, and the exception's message becomes Error for display.
 */
using System;
using System.Collections.Generic;
using CSBeHereEFModel;
using ImportExportLib;
using Lantavex.Base;

namespace Csbehere.Dialogs.EnterPersonKey
{
    /// <summary>
    /// A person's key typed in by hand: its code in one of the import formats, turned into the key's technology and
    /// bytes as the people import turns it.
    /// </summary>
    public class EnterPersonKeyVM : VMBase
    {
        /// <summary>
        /// Each format paired with the label shown in the selection list.
        /// </summary>
        public IEnumerable<KeyValuePair<ChipImportFormat, string>> Formats { get; } = new[]
        {
            new KeyValuePair<ChipImportFormat, string>(ChipImportFormat.Full, "MIVEZO EM (číslo)"),
            new KeyValuePair<ChipImportFormat, string>(ChipImportFormat.FlipFull, "MIVEZO EM obrácený (číslo)"),
            new KeyValuePair<ChipImportFormat, string>(ChipImportFormat.Mifare, "Mifare UID (hex)"),
            new KeyValuePair<ChipImportFormat, string>(ChipImportFormat.Descriptor, "Deskriptor"),
        };

        ChipImportFormat format = ChipImportFormat.Full;
        public ChipImportFormat Format
        {
            get => format;
            set => SetProperty(ref format, value);
        }

        string code;
        public string Code
        {
            get => code;
            set => SetProperty(ref code, value);
        }

        string error;
        public string Error
        {
            get => error;
            set => SetProperty(ref error, value);
        }

        /// <summary>
        /// Any exception from the conversion counts as invalid input; a success clears the previous
        /// message.
        /// </summary>
        public bool Validate()
        {
            try
            {
                GetBinaryData();
                Error = null;
                return true;
            }
            catch (Exception e)
            {
                Error = e.Message;
                return false;
            }
        }

        public KeyTechId GetKeyTechId() => Import.GetKeyTechId(Format);

        /// <summary>
        /// A null Code is passed as an empty string, so Import, not a null reference, decides the
        /// outcome.
        /// </summary>
        public byte[] GetBinaryData() => Import.GetKeyBytes(Code ?? "", Format);
    }
}
