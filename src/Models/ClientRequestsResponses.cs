/*
 * Plain data classes for player accounts, challenges, battle lists and friends, most in request
 * and result pairs. Many requests carry a PlayerId and a Cookie, and most results carry a Success
 * flag. They hold only auto-properties and no logic, so nothing here checks that ids or cookies
 * are filled in. Collection properties stay null until assigned.
 */
using System.Collections.Generic;

namespace SelreNix.Core.Models
{
    public class RegisterPlayer
    {
        public string PlayerId { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Registration and logon results both return a Cookie string, the same kind of value that
    /// LogoffPlayer and the challenge, battle-list and friend requests carry.
    /// </summary>
    public class PlayerRegistrationResult
    {
        public bool Success { get; set; }
        public string Cookie { get; set; }
    }

    public class LogonPlayer
    {
        public string PlayerId { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Besides the Cookie, the logon result carries PlayerId and a PlayerInfo, the same type
    /// GetFriendsResult lists for each friend.
    /// </summary>
    public class PlayerLogonResult
    {
        public bool Success { get; set; }
        public string Cookie { get; set; }
        public string PlayerId { get; set; }
        public PlayerInfo PlayerInfo { get; set; }
    }

    public class LogoffPlayer
    {
        public string PlayerId { get; set; }
        public string Cookie { get; set; }
    }

    public class PlayerLogoffResult
    {
        public bool Success { get; set; }
    }

    public class RegisterNamedChallenge
    {
        public string PlayerId { get; set; }
        public string Cookie { get; set; }
        public string OtherPlayer { get; set; }
    }

    public class RegisterNamedChallengeResult
    {
        public bool Success { get; set; }
    }
    
    public class RegisterAnonChallenge
    {
        public string PlayerId { get; set; }
        public string Cookie { get; set; }
    }

    public class RegisterAnonChallengeResult
    {
        public bool Success { get; set; }
    }

    /// <summary>
    /// ChallengeId is a string, matching the type of Challenge.Id, and Accepted carries the
    /// player's answer.
    /// </summary>
    public class RespondToChallenge
    {
        public string PlayerId { get; set; }
        public string Cookie { get; set; }
        public string ChallengeId { get; set; }
        public bool Accepted { get; set; }
    }

    public class RespondToChallengeResult
    {
        public bool Success { get; set; }
    }

    public class GetChallengeList
    {
        public string PlayerId { get; set; }
        public string Cookie { get; set; }
    }

    /// <summary>
    /// Has no Success flag, unlike most results here, and Challenges is null until assigned.
    /// </summary>
    public class GetChallengeListResult
    {        
        public List<Challenge> Challenges { get; set; }
    }

    public class GetBattleList
    {
        public string PlayerId { get; set; }
        public string Cookie { get; set; }
    }

    public class GetBattleListResult
    {
        public List<Battle> Battles { get; set; }
    }

    public class AddFriend
    {
        public string PlayerId { get; set; }
        public string Cookie { get; set; }
        public string FriendEmail { get; set; }

    }

    /// <summary>
    /// Carries FriendEmail back together with Success.
    /// </summary>
    public class AddFriendResult
    {
        public string FriendEmail { get; set; }
        public bool Success { get; set; }
    }

    public class GetFriends
    {
        public string PlayerId { get; set; }
    }

    public class GetFriendsResult
    {
        public bool Success { get; set; }
        public List<PlayerInfo> Friends { get; set; }
    }

    /// <summary>
    /// Played, Wins and Losses are independent ints, and nothing here keeps Wins plus Losses at or
    /// below Played.
    /// </summary>
    public class PlayerInfo
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public bool Online { get; set; }
        public int Played { get; set; }
        public int Wins { get; set; }
        public int Losses { get; set; }
    }
}
