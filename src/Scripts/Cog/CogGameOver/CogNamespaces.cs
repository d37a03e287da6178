// Namespaces that CogGameOverModalController names in `using` lines (CogAvatar, CogStore).
// Nothing of theirs is in this code, so they are empty here.
namespace CogAvatar { }
namespace CogStore { }
