// Part of the Microsoft.Reporting.WinForms stand-in: writes text lines to A4 pages of a PDF in the
// standard Helvetica font (accents dropped, as the font's encoding has no Czech letters).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Reporting.WinForms
{
    internal static class PlainPdf
    {
        private const int LinesPerPage = 60;
        private const int CharsPerLine = 110;

        internal static byte[] Write(IEnumerable<string> lines)
        {
            var printed = lines.SelectMany(Wrap).ToList();
            var pages = Enumerable.Range(0, (printed.Count + LinesPerPage - 1) / LinesPerPage)
                .Select(i => printed.Skip(i * LinesPerPage).Take(LinesPerPage).ToList())
                .DefaultIfEmpty(new List<string>())
                .ToList();

            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            for (int i = 0; i < pages.Count; i++)
            {
                var content = "BT /F1 9 Tf 12 TL 40 800 Td " + string.Concat(pages[i].Select(l => "(" + Escape(l) + ") Tj T* ")) + "ET";
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static IEnumerable<string> Wrap(string line)
        {
            // After accents are removed, any other character outside printable ASCII, such as ß or
            // €, prints as '?', while the real PDF renderer prints it as written.
            var plain = new string(line.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                .Select(c => c < 32 || c > 126 ? '?' : c)
                .ToArray());
            if (plain.Length == 0)
                yield return plain;
            for (int i = 0; i < plain.Length; i += CharsPerLine)
                yield return plain.Substring(i, System.Math.Min(CharsPerLine, plain.Length - i));
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }
    }
}
