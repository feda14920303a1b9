/*
 * Abstract scheduler job types for the Stravne people imports.
 */
namespace MilaLio.Scheduling.Jobs
{
	public abstract class StravneImportPeopleJob : ATypedBase { }

	public abstract class Stravne5ImportPeopleJob : ATypedBase { }

	public abstract class Stravne5WSImportPeopleJob : ATypedBase<int> { }
}
