using Csbehere.Modules;
using Lantavex.Base;
using Lantavex.UI.Desktop;
using MilaLio.Const;

namespace EvvaTra {
    class LorreroModuleInfo : ModuleInfoAttribute {
        public LorreroModuleInfo() : base(ModuleNames.LORRERO, TreePositions.Addiny, "Lorrero", AccessLevelNames.Simple) {
        }
    }

    /// <summary>
    /// The view binds none of its members yet.
    /// </summary>
    class LorreroVM : VMBase {
    }
}
