// Namespaces that the time and presence modules import without taking anything from them.
namespace CSGenericUI { }
namespace Lantavex.Utils.Generic { }
namespace Csbehere.Modules.TeamUserOrganizer { }
namespace Csbehere.Dialogs.Filters { }
namespace CSBeHereEFModel.FilterArgs { }
namespace Lantavex.UI.Generic.Extensions { }
namespace Csbehere.Modules.Worksheet { }
namespace Csbehere.Utils.Custom { }
namespace Csbehere.CompositeConverters { }
namespace Csbehere.Converters { }
namespace Lantavex.UI.Generic.FilterMapping { }
namespace Csbehere.Renderers.DataGrids { }
namespace DataGridExtensions { }
namespace AvalonDock.Controls { }
namespace Lantavex.Log { }
namespace Csbehere.UIUtilities { }
namespace Csbehere.BaseModules { }
