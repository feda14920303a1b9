namespace RalvaRel
{
    public static class Constants
    {
        /// <summary>
        /// TypSvatku of a public holiday in the MIVEZO holiday feed; every other type is a block of
        /// free days (holidays of the school year), mapped through freedayimportmappings.
        /// </summary>
        public const string MIVEZOHolidayHolidayType = "Svátek";
    }
}
