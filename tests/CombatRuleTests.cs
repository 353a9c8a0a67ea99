/*
 * Each test starts the dungeon, places enemies or trapdoor tiles relative to the player, and
 * drives the engine by frames and key presses. It then reads private state through the base class
 * helpers to check four combat rules: attack reach, a single death on overkill, no contact damage
 * while attacking, and a trapdoor that stays locked under the player.
 */
using DeepDarknessGame.Scripts.Enemies;
using DeepDarknessGame.Systems;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The rules fights and the trapdoor rest on.
public class CombatRuleTests : Game
{
    /// <summary>
    /// Loads a prefab from Resources under Prefabs and places it at an offset from the player's
    /// current position, so every offset in these tests is relative to the player.
    /// </summary>
    EnemyActor Spawn(string prefab, Vector3 offset) =>
        Object.Instantiate(Resources.Load<GameObject>("Prefabs/" + prefab), Player.transform.position + offset, Quaternion.identity).GetComponent<EnemyActor>();

    static int HealthOf(EnemyActor enemy) => Get<int>(enemy, "currentHealth");

    [Fact]
    public void AnAttackReachesOnlyEnemiesInFrontWithinRange()
    {
        Start();
        // Near is 1.2 ahead on x, behind is 1.2 the other way and far is 2.5 ahead; only near is
        // expected to be hurt, so the attack reaches forward past 1.2 but not to 2.5.
        EnemyActor near = Spawn("Goblin", new Vector3(1.2f, 0f, 0f));
        EnemyActor behind = Spawn("Goblin", new Vector3(-1.2f, 0f, 0f));
        EnemyActor far = Spawn("Goblin", new Vector3(2.5f, 0f, 0f));
        // One frame lets the new goblins start up before the attack key is pressed.
        EngineLoop.Step();
        Press("Attack");

        // Health goes from 150 to 100, so one press deals 50 to each enemy it reaches.
        Assert.Equal(100, HealthOf(near));
        Assert.Equal(150, HealthOf(behind));
        Assert.Equal(150, HealthOf(far));
    }

    [Fact]
    public void TwoKillingHitsInOneFrameKillOnce()
    {
        Start();
        EnemyActor goblin = Spawn("Goblin", new Vector3(1.2f, 0f, 0f));
        int kills = 0;
        void OnKilled(Enemy enemy) => kills++;
        GameEvents.EnemyKilled += OnKilled;
        try
        {
            // Two 150-point hits on a goblin with 150 health land before any frame runs, yet the
            // listener must count a single kill.
            goblin.TakeDamage(150);
            goblin.TakeDamage(150);
            EngineLoop.Step();
            Assert.Equal(1, kills);
            // Unity's bool conversion of a destroyed object is false, so this checks the goblin
            // was removed after the step.
            Assert.False(goblin);
        }
        finally
        {
            // Unsubscribing in finally keeps the static event from counting kills in later tests
            // even when an assert fails.
            GameEvents.EnemyKilled -= OnKilled;
        }
    }

    [Fact]
    public void EnemiesHurtOnContactButNotWhileThePlayerAttacks()
    {
        Start();
        Spawn("Slime", Vector3.zero);
        // Attack is held for all 60 frames while the slime sits on the player, and health must
        // stay at 100.
        InputAction.Press("Attack", 1f);
        EngineLoop.Run(60);
        InputAction.Release("Attack");
        Assert.Equal(100, Health);

        // A second slime with no attack held must bring health from 100 to 90 within 60 frames.
        Spawn("Slime", Vector3.zero);
        EngineLoop.Run(60);
        Assert.Equal(90, Health);
    }

    [Fact]
    public void ATrapdoorStaysLockedWhileThePlayerStandsOnIt()
    {
        Start();
        RectInt area = SpawnRoom.GetRoomArea();
        var tiles = Get<DDRoomTile[,]>(SpawnRoom, "Tiles");
        // Under is the centre tile of the spawn room, where the test expects the player to stand;
        // aside is tile (1, 1).
        DDRoomTile under = tiles[area.width / 2, area.height / 2], aside = tiles[1, 1];
        under.RedefinedTileType(ERoomTileType.LockedTrapdoor);
        aside.RedefinedTileType(ERoomTileType.LockedTrapdoor);
        // Locking the occupied tile leaves it LockedTrapdoor, while the unoccupied one turns
        // straight into UnlockedTrapdoor.
        Assert.Equal(ERoomTileType.LockedTrapdoor, under.TileType);
        Assert.Equal(ERoomTileType.UnlockedTrapdoor, aside.TileType);

        EngineLoop.Step();
        Assert.Equal(1, Bsp.CurrentStage);
        // Moving up for 20 frames takes the player off the tile, which then unlocks; the stage
        // stays 1 because the player never steps back on.
        Hold("Move", new Vector2(0f, 1f), 20);
        Assert.Equal(ERoomTileType.UnlockedTrapdoor, under.TileType);
        Assert.Equal(1, Bsp.CurrentStage);
    }
}
