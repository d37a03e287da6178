// Namespace that CogCardGUIController names in a `using` line (CogAssetBundle).
// Nothing of it is in this code, so it is empty here.
namespace CogAssetBundle { }
