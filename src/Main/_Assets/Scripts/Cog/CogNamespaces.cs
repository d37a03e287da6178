// Namespace that the mine and shrine scripts below this folder name in `using` lines (MireNo).
// Nothing of it is in this code, so it is empty here.
namespace MireNo { }
