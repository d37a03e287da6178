/*
 * Handles bot turns with SubmitTurnResponseHandler's Process unchanged, adding no members of its
 * own.
 */
using HTTP;

using CogNetwork;

namespace CogNetwork {
public class SubmitBotTurnResponseHandler : SubmitTurnResponseHandler {
	public SubmitBotTurnResponseHandler() : base() {}
}
}
