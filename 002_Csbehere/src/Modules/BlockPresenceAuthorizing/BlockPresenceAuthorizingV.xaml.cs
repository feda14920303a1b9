/*
 * Registers the block-presence authorisation view as a module at
 * TreePositions.Vyhodnoceni.Prehledy with the caption Autorizace blokové prezence and the simple
 * access level names, and gives each new view its own view model.
 */
using Lantavex.UI.Desktop;
using MilaLio.Const;

namespace Csbehere.Modules.BlockPresenceAuthorizing
{
    class BlockPresenceAuthorizingModuleInfo : ModuleInfoAttribute
    {
        public BlockPresenceAuthorizingModuleInfo() : base(ModuleNames.BLOCK_PRESENCE_AUTHORIZING, TreePositions.Vyhodnoceni.Prehledy, "Autorizace blokové prezence", AccessLevelNames.Simple) { }
    }

    [BlockPresenceAuthorizingModuleInfo]
    public partial class BlockPresenceAuthorizingV : UserModule
    {
        public BlockPresenceAuthorizingV()
        {
            InitializeComponent();
            DataContext = new BlockPresenceAuthorizingVM();
        }
    }
}
