// Namespaces that the time and presence modules import without taking anything from them.
namespace CSGenericUI { }
