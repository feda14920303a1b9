/*
 * Declares an abstract scheduled job type for downloading people.
 */
using CSBeHereEFModel;

namespace MilaLio.Scheduling.Jobs
{
    public abstract class EdookitDownloadPeopleJob : ATypedBase
    {
    }
}
