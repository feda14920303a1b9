// The listener names csbeheresrv.OfflineAuthorization from inside namespace brironex.
global using OfflineAuthorization = csbeheresrv.OfflineAuthorization;

// Namespaces the listener imports without taking anything from them.
namespace CSEntity { }
