namespace CSBeHereWEB.Extensions
{
    /// <summary>
    /// The model of Shared/MessageBox: a text (may hold &lt;br&gt;) and the ids of its buttons,
    /// which the page's script acts on.
    /// </summary>
    public class MessageBox
    {
        public string Type { get; private set; }
        public string Text { get; private set; }
        public string ConfirmId { get; private set; }
        public string CloseId { get; private set; }
        public string ActionId { get; private set; }

        public static MessageBox Info(string text, string closeId) => new MessageBox { Type = "info", Text = text, CloseId = closeId };

        public static MessageBox Warning(string text) => new MessageBox { Type = "warning", Text = text };

        public static MessageBox Missing(string text) => new MessageBox { Type = "missing", Text = text };

        public static MessageBox Delete(string text, string confirmId, string closeId) => new MessageBox { Type = "delete", Text = text, ConfirmId = confirmId, CloseId = closeId };

        public static MessageBox Question(string text, string actionId) => new MessageBox { Type = "question", Text = text, ActionId = actionId };
    }
}
