namespace CSBeHereReports
{
    /// <summary>
    /// A report shown to the user after an action: a title and a one-line summary.
    /// </summary>
    public abstract class BHReportBase
    {
        public string Title { get; set; }

        public string Summary { get; set; }
    }
}
