// Namespace that CogTotemController names in a `using` line (CogUtilities).
// Nothing of it is in this code, so it is empty here.
namespace CogUtilities { }
