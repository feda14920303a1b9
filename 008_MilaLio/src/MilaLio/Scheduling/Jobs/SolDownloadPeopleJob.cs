/*
 * Abstract job type that fixes ATypedBase's type argument to int and adds no members.
 */
namespace MilaLio.Scheduling.Jobs
{
    public abstract class SolDownloadPeopleJob : ATypedBase<int>
    {
        /// <summary>
        /// Protected, so only subclasses can construct it.
        /// </summary>
        protected SolDownloadPeopleJob()
        {
        }
    }
}
