/*
 * Attribute that registers the "MonthTable" module at TreePositions.Vyhodnoceni.Prehledy, labelled
 * MesicniPrehledTabulka, with the Simple access level.
 */
using Lantavex.UI.Desktop;
using Csbehere.Properties;

namespace Csbehere.Modules.MonthTable;

internal class MonthTableModuleInfo : ModuleInfoAttribute
{
    public MonthTableModuleInfo()
        : base("MonthTable", TreePositions.Vyhodnoceni.Prehledy, Labels.MesicniPrehledTabulka,
            AccessLevelNames.Simple)
    {
    }
}
