// Namespaces the parts import without taking anything from them.
namespace DC { }
namespace CSBeHereEFModel.Custom { }
namespace CSBeHereEFModel.FilterArgs { }
namespace CSBeHereEFModel.IdSets { }
namespace CSBeHereEFModel.Migrations { }
namespace CSBeHereEFModel.SQL { }
