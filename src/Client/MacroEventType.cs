/*
 * Lists completion events for client operations such as logon, registration, friends, challenges
 * and battle lists.
 */
namespace SelreNix.Core.Client
{
    public enum MacroEventType
    {
        LogonCompleted,
        RegistrationCompleted,
        AddFriendCompleted,
        GetFriendsCompleted,
        RegisterAnonChallengeCompleted,
        RegisterNamedChallengeCompleted,
        GetBattleListCompleted,
        GetChallengeListCompleted,
        RespondToChallengeCompleted
    }
}
