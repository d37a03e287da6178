// Namespaces that the dialogs of this folder name in `using` lines (CogServer, CogServerClient, CogDataNode).
// Nothing of theirs is in this code, so they are empty here.
namespace CogServer { }
namespace CogServerClient { }
namespace CogDataNode { }
