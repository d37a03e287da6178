// Server protocol namespaces that the game's files name in `using` lines but take no class from.
// Nothing of theirs is in this code, so they are empty here.
namespace CogNetwork.CardService { }
namespace CogNetwork.Core { }
namespace CogNetwork.EventService { }
namespace CogNetwork.GetHeroDeck { }
namespace CogNetwork.Monetization { }
namespace CogNetwork.ProfileService { }
namespace CogNetwork.ProgressionService { }
namespace CogNetwork.RewardService { }
