namespace csbeheresrv.OfflineAuthorization
{
    public enum ArduinoUploadResult
    {
        Uploaded,
        /// <summary>
        /// The controller already holds the same authorizations.
        /// </summary>
        NotNecessary,
    }
}
