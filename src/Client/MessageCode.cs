/*
 * Enumerates message codes; most request codes are directly followed by their reply code, for
 * example CreateBattle then BattleCreated and Logon then LogonResult.
 */
namespace SelreNix.Core.Client
{
    public enum MessageCode
    {
        /// <summary>
        /// Values are implicit and count up from zero, so inserting or reordering members changes
        /// every later number, which matters wherever codes are stored or sent as integers.
        /// </summary>
        OK,
        ERROR,
        PING,
        PONG,
        CreateBattle,
        BattleCreated,
        JoinBattle,
        JoinedBattle,
        BattleDoesNotExist,
        BattleIsFull,
        DoMoves,
        MovesCompleted,
        GetBattleState,
        BattleState,
        GetBattleStateSummary,
        BattleStateSummary,
        RegisterPlayer,
        RegisterPlayerResult,
        Logon,
        LogonResult,
        Logoff,
        LogonOffResult,
        RegisterAnonChallenge,
        RegisterAnonChallengeResult,
        RegisterNamedChallenge,
        RegisterNamedChallengeResult,
        ListBattles, // returns list of battles the player is part of
        ListBattlesResult,
        ListPlayers,
        ListPlayersResult,
        AddFriend,
        AddFriendResult,
        ListChallenges,
        ListChallengesResult,
        GetFriends,
        GetFriendsResult,
        RespondToChallenge,
        RespondToChallengeResult,
    }
}
