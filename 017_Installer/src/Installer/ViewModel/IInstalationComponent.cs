/*
 * Exposes two read-only flags, ShouldInstall and Install, for an installation component.
 */
namespace Installer.ViewModel
{
    interface IInstalationComponent
    {
        bool ShouldInstall { get; }
        bool Install { get; }       
    }
}
