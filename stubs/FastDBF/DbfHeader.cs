// Stands in for SocialExplorer.IO.FastDBF (NuGet FastDBF, not served here): the dBase III file header and
// its field descriptors (types C, N, F, D, L).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SocialExplorer.IO.FastDBF
{
    public class DbfHeader
    {
        internal readonly int RecordCount;
        internal readonly int HeaderLength;
        internal readonly int RecordLength;
        internal readonly Encoding Encoding;
        private readonly Dictionary<string, DbfColumn> _columns = new Dictionary<string, DbfColumn>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Reads the 32-byte file header and the 32-byte field descriptors up to the 0x0D terminator.</summary>
        internal DbfHeader(Stream stream, Encoding encoding)
        {
            Encoding = encoding;
            var reader = new BinaryReader(stream);
            stream.Seek(0, SeekOrigin.Begin);
            var fixedPart = reader.ReadBytes(32);
            if (fixedPart.Length < 32)
                throw new InvalidDataException("Not a DBF file: the header is too short.");
            RecordCount = BitConverter.ToInt32(fixedPart, 4);
            HeaderLength = BitConverter.ToUInt16(fixedPart, 8);
            RecordLength = BitConverter.ToUInt16(fixedPart, 10);

            int offset = 1;
            while (stream.Position + 32 <= HeaderLength)
            {
                var descriptor = reader.ReadBytes(32);
                if (descriptor[0] == 0x0D)
                    break;
                int nameLength = Array.IndexOf(descriptor, (byte)0, 0, 11);
                var column = new DbfColumn
                {
                    Name = Encoding.ASCII.GetString(descriptor, 0, nameLength < 0 ? 11 : nameLength).Trim(),
                    Type = (char)descriptor[11],
                    Offset = offset,
                    Length = descriptor[16],
                    DecimalCount = descriptor[17]
                };
                _columns[column.Name] = column;
                offset += column.Length;
            }
            if (offset != RecordLength)
                throw new InvalidDataException("DBF header: the fields take " + offset + " bytes, the records " + RecordLength + ".");
        }

        internal long RecordOffset(int index)
        {
            return HeaderLength + (long)index * RecordLength;
        }

        /// <summary>
        /// An unknown field name throws here. FastDBF's DbfHeader.FindColumn gives -1 for one
        /// instead.
        /// </summary>
        internal DbfColumn this[string name]
        {
            get
            {
                if (!_columns.TryGetValue(name, out var column))
                    throw new ArgumentException("The DBF file has no field " + name + ".", nameof(name));
                return column;
            }
        }
    }

    internal class DbfColumn
    {
        public string Name;
        public char Type;
        public int Offset;
        public int Length;
        public int DecimalCount;
    }
}
