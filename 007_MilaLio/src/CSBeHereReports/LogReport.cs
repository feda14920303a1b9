using System.Collections.Generic;

namespace CSBeHereReports.Reports
{
    /// <summary>
    /// A report made of log lines, each with an optional detail object.
    /// </summary>
    public class LogReport : BHReportBase
    {
        private readonly List<(string message, object detail)> _messages = new List<(string message, object detail)>();

        public IReadOnlyList<(string message, object detail)> Messages => _messages;

        public void AddMessage(string message, object detail = null)
        {
            _messages.Add((message, detail));
        }

        public void Clear()
        {
            _messages.Clear();
        }
    }
}
