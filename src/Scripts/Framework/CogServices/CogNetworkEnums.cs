// Server protocol enums (ids as the server sends them), written from their callers and handlers.
using System.ComponentModel;

namespace CogNetwork
{
/// <summary>
/// Each Description holds the faction's display name. NONE is the zero value.
/// </summary>
public enum EFactionId
{
    [Description("None")]
    NONE = 0,
    [Description("Stonehold")]
    STONEHOLD = 1,
    [Description("Briarwood")]
    BRIARWOOD = 2,
    [Description("Embercult")]
    EMBERCULT = 3
}

public enum ECurrencyType
{
    None = 0,
    CRYSTAL = 1,
    GOLD_COIN = 2,
    REAL_MONEY = 3
}

/// <summary>
/// Has no zero member, so default(ERarity) is an unnamed value.
/// </summary>
public enum ERarity
{
    COMMON = 1,
    UNCOMMON = 2,
    RARE = 3
}

/// <summary>
/// Values skip numbers (3 and 7 to 12), so they can't serve as contiguous array indices.
/// </summary>
public enum EContentType
{
    HERO = 1,
    SOLIDER = 2,
    SPELL = 4,
    ENHANCEMENT = 5,
    TOTEM = 6,
    AVATAR = 13
}

public enum EProductGroup
{
    NONE = 0,
    PACKS = 1,
    CRATES = 2,
    HERO_DECKS = 3,
    CRYSTALS = 4,
    COINS = 5,
    AVATARS = 6,
    ENTITLEMENTS = 7,
    PACKS_SPECIAL = 8
}

public enum EGameStatus
{
    OPEN = 1,
    PENDING_CLOSED = 3,
    PENDING_FORFEITED = 4,
    ACTIVE = 5,
    ACTIVE_FORFEITED = 6
}

/// <summary>
/// No explicit values: OPEN is 0 and CLOSED is 1.
/// </summary>
public enum EGameListFilter
{
    OPEN,
    CLOSED
}

public enum EFriendRelationshipAction
{
    ACCEPT = 1,
    DECLINE = 2,
    REMOVE = 3
}
}

/// <summary>
/// Declared outside the CogNetwork namespace, so it lives in the global namespace.
/// </summary>
public enum ChatMessageType
{
    CHAT = 1,
    DIRECT = 3
}
