// Stand-in for two namespaces of add-ons that the game's response handlers name in `using` lines and take
// nothing from: JsonFx.Json (the JsonFx library) and PrivetorNetwork.Client (the network client library).
// A namespace is in an assembly only while it holds a type, so each holds one empty internal class.
namespace JsonFx.Json { internal static class Namespace { } }
namespace PrivetorNetwork.Client { internal static class Namespace { } }
