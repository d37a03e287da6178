// Namespaces of the game's own that its files name in `using` lines and take nothing from (the dialogs of this
// folder, CogTotemController, CogCardGUIController, CogCombatController, the mine and shrine scripts,
// CogGameOverModalController). Nothing of theirs is in this code, so they are empty here.
namespace CogServer { }
namespace CogServerClient { }
namespace CogDataNode { }
namespace CogUtilities { }
namespace CogAssetBundle { }
namespace Cog { }
namespace MireNo { }
namespace CogAvatar { }
namespace CogStore { }
