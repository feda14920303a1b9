using DraviRaEFModel;
using ImportExportLib.Edookit;

namespace MilaLio.Scheduling.Jobs
{
    public abstract class EdookitDownloadPeopleJob : ATypedBase
    {
    }
}
