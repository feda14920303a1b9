namespace CSBeHereEFModel
{
    /// <summary>
    /// What the user interface calls teams and classes.
    /// </summary>
    public class SettingsSingleton
    {
        public static SettingsSingleton Instance { get; } = new SettingsSingleton();

        public string LabelTeam { get; set; } = "Tým";

        public string LabelGroup { get; set; } = "Skupina";
    }

    public static class Localization
    {
        /// <summary>
        /// Switches to the words of school canteens (MIVEZO): a team is a category, a group a class.
        /// </summary>
        public static void LocalizeToMIVEZO()
        {
            SettingsSingleton.Instance.LabelTeam = "Kategorie";
            SettingsSingleton.Instance.LabelGroup = "Třída";
        }
    }
}
