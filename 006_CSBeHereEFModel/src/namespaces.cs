// Namespaces the parts import without taking anything from them. A namespace reaches another
// assembly only with a type in it, hence the marker.
namespace DC { internal static class NamespaceMarker { } }
namespace CSBeHereEFModel.Custom { internal static class NamespaceMarker { } }
namespace CSBeHereEFModel.FilterArgs { internal static class NamespaceMarker { } }
namespace CSBeHereEFModel.IdSets { internal static class NamespaceMarker { } }
namespace CSBeHereEFModel.Migrations { internal static class NamespaceMarker { } }
namespace CSBeHereEFModel.SQL { internal static class NamespaceMarker { } }
