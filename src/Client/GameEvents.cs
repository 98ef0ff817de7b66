/*
 * Defines the game-event callback signature and the four battle event kinds.
 */
namespace SelreNix.Core.Client
{
    public delegate void GameEventHandler(object sender, GameEventArgs args);

    public enum GameEventType
    {
        BattleCreated,
        BattleJoined,
        BattleCompleted,
        BattleStarted
    }
}
