using DraviRaEFModel;
using ImportExportLib.Edookit;

namespace MilaLio.Scheduling.Jobs
{
    public abstract class EdookitExportAuthenticationsJob : ATypedBase
    {
    }
}
