/*
 * Declares the progress callbacks that installers call on their owner, and a list item that
 * exposes display text and an id.
 */
namespace Installer.Installers
{
    interface IInstallerMain
    {
        void UpdateProgress(string log);
        void StartAction(string log);
        void EndAction(string result);
    }

    interface IItem
    {
        string Text();
        int Id();
    }
}
