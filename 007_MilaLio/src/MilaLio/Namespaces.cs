// Namespaces the parts import without taking anything from them. A namespace reaches another
// assembly only with a type in it, hence the marker.
namespace MilaLio.Entities { internal static class NamespaceMarker { } }
namespace MilaLio.MinistationsConnection { internal static class NamespaceMarker { } }
namespace CSBeHereEFPlus.LogicSimply { internal static class NamespaceMarker { } }
namespace Csbehere.Utils.Custom { internal static class NamespaceMarker { } }
