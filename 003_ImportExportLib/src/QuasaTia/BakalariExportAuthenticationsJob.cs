namespace QuasaTia
{
    /// <summary>
    /// Exports presences
    /// </summary>
    public abstract class BakalariExportAuthenticationsJob : MilaLio.Scheduling.ATypedBase<int?>
    {
    }
}
