/*
 * Abstract people-download job taking an optional settings ID and a strategy number.
 */
namespace MilaLio.Scheduling.Jobs
{
    public abstract class BakalariDownloadPeopleJob :MilaLio.Scheduling.ATypedBase<int?, int>
    {
    }
}
