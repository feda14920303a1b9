using Csbehere.Utils;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.PersonKeys
{
    /// <summary>
    /// Přehled přístupových klíčů.
    /// </summary>
    [PersonKeysModuleInfo]
    public partial class PersonKeysV : UserModule
    {
        public PersonKeysV()
        {
            this.InitializeComponent();
            // The view model starts loading items itself in its constructor.
            this.DataContext = new PersonKeysVM();
        }
    }
}
