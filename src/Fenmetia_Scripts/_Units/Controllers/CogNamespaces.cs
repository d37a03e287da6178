// Namespace that CogCombatController names in a `using` line (Cog).
// Nothing of it is in this code, so it is empty here.
namespace Cog { }
