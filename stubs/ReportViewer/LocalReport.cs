// Stands in for Microsoft.Reporting.WinForms.LocalReport, ReportDataSource and ReportParameter (NuGet
// Microsoft.ReportingServices.ReportViewerControl.Winforms, not served here). The RDLC layout is not
// interpreted: the report is its title, its parameters and one text line per data row, and Render("PDF")
// writes those lines to a plain PDF.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        private readonly List<ReportParameter> _parameters = new List<ReportParameter>();

        public string DisplayName { get; set; }

        public Collection<ReportDataSource> DataSources { get; } = new Collection<ReportDataSource>();

        public void LoadReportDefinition(Stream report)
        {
        }

        /// <summary>
        /// Any parameter name is kept here, while the real LocalReport throws when a parameter is
        /// not defined in the loaded report definition.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                _parameters.RemoveAll(p => p.Name == parameter.Name);
                _parameters.Add(parameter);
            }
        }

        public byte[] Render(string format, string deviceInfo)
        {
            // Other formats throw here, while the real LocalReport also renders Excel, Word and
            // image output; deviceInfo is not read.
            if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only PDF rendering is available, not " + format + ".");
            return PlainPdf.Write(TextLines());
        }

        internal IEnumerable<string> TextLines()
        {
            if (!string.IsNullOrEmpty(DisplayName))
                yield return DisplayName;
            foreach (var parameter in _parameters)
                yield return parameter.Name + ": " + string.Join(", ", parameter.Values);
            foreach (var source in DataSources)
            {
                yield return "";
                yield return source.Name;
                foreach (var row in source.Value as IEnumerable ?? new object[0])
                    yield return string.Join(" | ", row.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).Select(p => Text(p.GetValue(row))));
            }
        }

        private static string Text(object value)
        {
            return value is IEnumerable items && !(value is string) ? string.Join(", ", items.Cast<object>().Select(Text)) : Convert.ToString(value);
        }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Values = new List<string> { value };
        }

        public string Name { get; }

        public List<string> Values { get; }
    }
}
