/*
 * Declares an abstract scheduled job type for exporting authentications.
 */
using CSBeHereEFModel;

namespace MilaLio.Scheduling.Jobs
{
    public abstract class EdookitExportAuthenticationsJob : ATypedBase
    {
    }
}
