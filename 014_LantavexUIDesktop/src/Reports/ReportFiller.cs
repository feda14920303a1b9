/*
 * Fills a report definition XML template with one Tablix column per ColumnInfo. Each region
 * between a pair of comment markers is replaced with generated widths, members, header cells and
 * data cells, and the language element is set to the current culture. The result is held in r and
 * read out with ToStream. Data cells read Fields!Items.Value(i), where i is the column's position
 * in cols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Windows;

namespace Lantavex.UI.Desktop.Reports
{
	public class ReportFiller
	{
		string r;

		/// <summary>
		/// Replaces from the first start marker through the end of the first end marker, markers
		/// included. Example: "a&lt;!--s--&gt;x&lt;!--e--&gt;b" becomes "a" + newstr + "b". The
		/// markers are gone afterwards, so each region can be filled only once.
		/// </summary>
		string ReplaceBetween(string r, string start, string end, string newstr)
		{
			int a = r.IndexOf(start);
			int c = r.IndexOf(end);

			return r.Remove(a, c + end.Length - a).Insert(a, newstr);
		}

		/// <summary>
		/// Turns a WPF StringFormat into a bare format string. Example: "{}{0:N2}" loses "{}", then
		/// the inner part ":N2" loses its colon, giving "N2". "{0:d}" gives "d", plain "N2" is
		/// returned as is, and null stays null.
		/// </summary>
		private static string FormatSpecifier(string f)
		{
			if (f == null) return null;
			if (f.StartsWith("{}")) f = f.Substring(2);
			if (f.StartsWith("{0") && f.EndsWith("}"))
			{
				string inner = f.Substring(2, f.Length - 3);
				return inner.StartsWith(":") ? inner.Substring(1) : inner;
			}
			return f;
		}

		public ReportFiller(string xml, IEnumerable<ColumnInfo> cols)
		{
			r = xml;

			#region generating tablix
			r = ReplaceBetween(r, "<!--tablixcolumns start-->", "<!--tablixcolumns end-->",
				String.Join("\n", cols.Select(c => "<TablixColumn><Width>" + c.Width.ToString("F0") + "pt</Width></TablixColumn>")));

			r = ReplaceBetween(r, "<!--tablixmembers start-->", "<!--tablixmembers end-->",
				String.Join("\n", cols.Select(c => "<TablixMember/>")));

			// One counter is shared by header and data cells so textbox names stay unique; with 3
			// columns, headers are T0 to T2 and data cells T3 to T5. String.Join enumerates each
			// Select at once, so the numbers follow column order.
			int textboxcounter = 0;
			r = ReplaceBetween(r, "<!--header cells start-->", "<!--header cells end-->",
				String.Join(System.Environment.NewLine, cols.Select(c => @"
                <TablixCell>
                  <CellContents>
                    <Textbox Name=""T{0}"">
                      <CanGrow>true</CanGrow>
                      <KeepTogether>true</KeepTogether>
                      <Paragraphs>
                        <Paragraph>
                          <TextRuns>
                            <TextRun>
                              <Value>{1}</Value>
                              <Style />
                            </TextRun>
                          </TextRuns>
                          <Style />
                        </Paragraph>
                      </Paragraphs>
                      <Style>
                        <Border>
                          <Color>LightGrey</Color>
                          <Style>Solid</Style>
                        </Border>
                        <BackgroundColor>LightGrey</BackgroundColor>
                        <PaddingLeft>2pt</PaddingLeft>
                        <PaddingRight>2pt</PaddingRight>
                        <PaddingTop>2pt</PaddingTop>
                        <PaddingBottom>2pt</PaddingBottom>
                      </Style>
                    </Textbox>
                  </CellContents>
                </TablixCell>
".Replace("{0}", (textboxcounter++).ToString())
 .Replace("{1}", c.Header))));

			// cols is enumerated four times and must yield the same order each time, so widths,
			// headers and field indexes line up.
			int colcounter = 0;
			r = ReplaceBetween(r, "<!--data cells start-->", "<!--data cells end-->",
				String.Join("\n", cols.Select(c =>
				{
					// For checkbox columns, a null value shows as empty, true as ☑ and false as ☐,
					// in a symbol font; other columns take their Format from the binding's
					// StringFormat.
					string binding = c.Checkboxes
						? "=IIf(Fields!Items.Value(" + colcounter + ") is Nothing, \"\", IIf(Fields!Items.Value(" + colcounter + "), \"☑\", \"☐\"))"
						: "=Fields!Items.Value(" + colcounter + ")";

					string style = c.Checkboxes
						? "<FontFamily>Segoe UI Symbol</FontFamily>"
						: "<Format>" + FormatSpecifier(c.binding?.StringFormat) + "</Format>";

					colcounter++;

					return @"
                <TablixCell>
                  <CellContents>
                    <Textbox Name=""T{0}"">
                      <CanGrow>true</CanGrow>
                      <KeepTogether>true</KeepTogether>
                      <Paragraphs>
                        <Paragraph>
                          <TextRuns>
                            <TextRun>
                              <Value>{1}</Value>
                              <Style>{2}</Style>
                            </TextRun>
                          </TextRuns>
                          <Style />
                        </Paragraph>
                      </Paragraphs>
                      <Style>
                        <Border>
                          <Color>LightGrey</Color>
                          <Style>Solid</Style>
                        </Border>
                        <PaddingLeft>2pt</PaddingLeft>
                        <PaddingRight>2pt</PaddingRight>
                        <PaddingTop>2pt</PaddingTop>
                        <PaddingBottom>2pt</PaddingBottom>
                      </Style>
                    </Textbox>
                  </CellContents>
                </TablixCell>
".Replace("{0}", (textboxcounter++).ToString())
 .Replace("{1}", binding)
 .Replace("{2}", style);
				})));
			#endregion

			// Takes effect only where the template contains exactly this cs-CZ language element.
			r = r.Replace("<Language>cs-CZ</Language>", "<Language>" + CultureInfo.CurrentCulture.IetfLanguageTag + "</Language>");
		}

		/// <summary>
		/// Returns a new MemoryStream on each call, positioned at the start and owned by the
		/// caller. The writer is flushed but not disposed, so the stream stays open; StreamWriter's
		/// default encoding here is UTF-8.
		/// </summary>
		public Stream ToStream()
		{
			MemoryStream ms = new MemoryStream();
			StreamWriter sw = new StreamWriter(ms);
			sw.Write(r);
			sw.Flush();
			ms.Position = 0;

			return ms;
		}
	}
}
