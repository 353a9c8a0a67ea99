using System;

namespace DeepDarknessGame.Systems
{
    /// <summary>
    /// Gameplay events raised by actors and pickups, listened to by quests.
    /// </summary>
    public static class GameEvents
    {
        public static event Action<Item, int> ItemCollected;
        public static event Action<Enemy> EnemyKilled;

        public static void RaiseItemCollected(Item item, int quantity) => ItemCollected?.Invoke(item, quantity);

        public static void RaiseEnemyKilled(Enemy enemy) => EnemyKilled?.Invoke(enemy);
    }
}
