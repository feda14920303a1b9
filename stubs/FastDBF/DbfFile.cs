// Stands in for SocialExplorer.IO.FastDBF (NuGet FastDBF, not served here): a dBase III (.dbf) file on a
// stream, read record by record; a record read can be changed and written back in place.
using System;
using System.IO;
using System.Text;

namespace SocialExplorer.IO.FastDBF
{
    public class DbfFile
    {
        private readonly Encoding _encoding;
        private Stream _stream;
        private int _nextRecord;

        public DbfFile(Encoding encoding)
        {
            _encoding = encoding;
        }

        public DbfHeader Header { get; private set; }

        public void Open(Stream stream)
        {
            _stream = stream;
            Header = new DbfHeader(stream, _encoding);
            _nextRecord = 0;
        }

        /// <summary>Reads the next record not marked deleted into record; false past the last one.</summary>
        public bool ReadNext(DbfRecord record)
        {
            while (_nextRecord < Header.RecordCount)
            {
                record.Index = _nextRecord++;
                _stream.Seek(Header.RecordOffset(record.Index), SeekOrigin.Begin);
                int read = 0;
                while (read < record.Data.Length)
                {
                    int n = _stream.Read(record.Data, read, record.Data.Length - read);
                    if (n == 0)
                        throw new EndOfStreamException("The DBF file ends inside record " + record.Index + ".");
                    read += n;
                }
                if (record.Data[0] != (byte)'*')
                    return true;
            }
            return false;
        }

        /// <summary>Writes record back where it was read from and stamps the header's date of last update.</summary>
        public void Update(DbfRecord record)
        {
            _stream.Seek(Header.RecordOffset(record.Index), SeekOrigin.Begin);
            _stream.Write(record.Data, 0, record.Data.Length);
            var today = DateTime.Today;
            _stream.Seek(1, SeekOrigin.Begin);
            _stream.Write(new[] { (byte)(today.Year - 1900), (byte)today.Month, (byte)today.Day }, 0, 3);
        }

        public void Close()
        {
            _stream?.Close();
            _stream = null;
        }
    }
}
