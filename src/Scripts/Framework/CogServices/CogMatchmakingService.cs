// Server protocol classes of matchmaking (CogNetwork.MatchmakingService) that CogAccountService.cs stops short of, written from their callers and handlers.
using System.Collections.Generic;

namespace CogNetwork.MatchmakingService
{
/// <summary>
/// The constructor sets the inherited service path. The fields select the deck and the game type to
/// queue for.
/// </summary>
public class EnterMatchmakerRequest : CogMessage
{
    public string clientVersion;
    public long deckId;
    public long gameTypeId;
    public EnterMatchmakerRequest()
    {
        service = "mms/enter-matchmaker";
    }
}

public class LeaveMatchmakerRequest : CogMessage
{
    public long gameTypeId;
    public LeaveMatchmakerRequest()
    {
        service = "mms/leave-matchmaker";
    }
}

/// <summary>
/// Carries the same gameQueueId that SubmitChallengeResponse returns.
/// </summary>
public class RescindChallengeRequest : CogMessage
{
    public long gameQueueId;
    public RescindChallengeRequest()
    {
        service = "mms/rescind-challenge";
    }
}

public class SubmitChallengeRequest : CogMessage
{
    public string clientVersion;
    public long deckId;
    public bool isTimed;
    /// <summary>
    /// Names the challenged friend by user id. isTimed selects a timed game.
    /// </summary>
    public long userIdFriend;
    public SubmitChallengeRequest()
    {
        service = "mms/submit-challenge";
    }
}


public class AcknowledgeChallengeResponse
{
    /// <summary>
    /// Nullable, so a reply without currentTurn can be told apart from false.
    /// </summary>
    public bool? currentTurn;
    public long gameId;
    public AcknowledgeChallengeResponse()
    {
        // empty constructor
    }
}

public class CheckMatchmakerResponse
{
    /// <summary>
    /// A list of MatchmakerCheckMessage; it may be null or empty.
    /// </summary>
    public List<MatchmakerCheckMessage> matchmakerCheckMessages;
    public CheckMatchmakerResponse()
    {
        // empty constructor
    }
}

public class CreateBotGameResponse
{
    public long gameId;
    public CreateBotGameResponse()
    {
        // empty constructor
    }
}

public class SubmitChallengeResponse
{
    public long gameQueueId;
    public SubmitChallengeResponse()
    {
        // empty constructor
    }
}
}
