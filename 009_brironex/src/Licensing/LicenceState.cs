namespace csbeheresrv.Licensing
{
    public enum LicenceState
    {
        /// <summary>
        /// Neither the licensing server nor a licence could be reached.
        /// </summary>
        Unknown,
        Present,
        Expired,
        Corrupted,
        NeverActivated,
    }
}
