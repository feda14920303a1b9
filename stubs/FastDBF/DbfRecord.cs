// Stands in for SocialExplorer.IO.FastDBF (NuGet FastDBF, not served here): one record of a dBase III file,
// its fields read and set as text.
using System;
using System.Globalization;

namespace SocialExplorer.IO.FastDBF
{
    public class DbfRecord
    {
        private readonly DbfHeader _header;
        internal readonly byte[] Data;
        internal int Index;

        public DbfRecord(DbfHeader header)
        {
            _header = header;
            Data = new byte[header.RecordLength];
        }

        /// <summary>When set, a number with more decimals than its N/F field holds is cut down instead of refused.</summary>
        public bool AllowDecimalTruncate { get; set; }

        /// <summary>The field's text as stored, padding included; set pads C, D and L fields right and numbers left.</summary>
        public string this[string name]
        {
            get
            {
                var column = _header[name];
                return _header.Encoding.GetString(Data, column.Offset, column.Length).Replace('\0', ' ');
            }
            set
            {
                var column = _header[name];
                var text = value ?? "";
                if ((column.Type == 'N' || column.Type == 'F') && text.Trim().Length > 0)
                    text = FormatNumber(column, text).PadLeft(column.Length);
                var bytes = _header.Encoding.GetBytes(text);
                if (bytes.Length > column.Length)
                    throw new ArgumentOutOfRangeException(nameof(value), "'" + value + "' does not fit into the " + column.Length + " bytes of field " + column.Name + ".");
                Buffer.BlockCopy(bytes, 0, Data, column.Offset, bytes.Length);
                for (int i = bytes.Length; i < column.Length; i++)
                    Data[column.Offset + i] = (byte)' ';
            }
        }

        private string FormatNumber(DbfColumn column, string text)
        {
            var number = decimal.Parse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
            var scale = (decimal)Math.Pow(10, column.DecimalCount);
            var truncated = decimal.Truncate(number * scale) / scale;
            if (truncated != number && !AllowDecimalTruncate)
                throw new ArgumentOutOfRangeException(nameof(text), text + " has more decimals than field " + column.Name + " holds (" + column.DecimalCount + ").");
            return truncated.ToString("F" + column.DecimalCount, CultureInfo.InvariantCulture);
        }
    }
}
