/*
 * Plays the dungeon through input. The tests cover walking between rooms, fights that lock and
 * unlock rooms, the boss bar, and the trapdoor to the next stage. They also cover finishing after
 * stage three, the debug keys, HUD message timing and item pickup. The Game helpers WalkThrough,
 * GoTo and Fight move from room to room, and private fields of rooms, the player and the HUD are
 * read to check the results.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DD;
using DeepDarknessGame.Scripts.Enemies;
using DeepDarknessGame.Scripts.Items;
using DeepDarknessGame.Systems;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Jobs 2 to 7, played through the keys.
public class PlayTests : Game
{
    /// <summary>
    /// Read as IList, so the element type of the enemy list does not matter here.
    /// </summary>
    static IList EnemiesOf(DDRoom room) => Get<IList>(room, "activeEnemies");

    /// <summary>
    /// Takes the first neighbour of the spawn room, across all sides, that still has enemies, so
    /// entering it should lock it.
    /// </summary>
    DDRoom NeighbourWithEnemies() =>
        Neighbors(SpawnRoom).Values.SelectMany(n => n).First(r => EnemiesOf(r).Count > 0);

    [Fact]
    public void WalkingIntoAnOpenDoorEntersTheNeighbourRoomWhichLocks()
    {
        Start();
        DDRoom spawn = SpawnRoom, next = NeighbourWithEnemies();

        WalkThrough(DoorTo(spawn, next));

        Assert.Same(next, CurrentRoom);
        Assert.True(Inside(next, Player.transform.position));
        Vector3 camera = Get<Camera>(Player, "myCamera").transform.position;
        Assert.Equal(next.GetRoomArea().center, (Vector2)camera);
        Assert.Equal(ERoomState.Locked, next.State);

        // Trying to walk back out through the door of the locked room must leave the player inside
        // it.
        WalkThrough(DoorTo(next, spawn));
        Assert.Same(next, CurrentRoom);
    }

    [Fact]
    public void EnemiesChaseAndHurtAndTheirDeathUnlocksTheRoom()
    {
        Start();
        DDRoom next = NeighbourWithEnemies();
        WalkThrough(DoorTo(SpawnRoom, next));

        // 150 frames give the enemies time to reach and hurt the player; the health bar fill must
        // then equal Health / 100 to three places.
        EngineLoop.Run(150);
        Assert.True(Health < 100);
        Assert.Equal(Health / 100, BarFilled("HealthBarMask"), 3);

        Fight();
        Assert.Equal(ERoomState.Visited, next.State);
        Assert.Empty(EnemiesOf(next));
        // Once the room is cleared, every one of its neighbours must be active.
        Assert.All(Neighbors(next).Values.SelectMany(n => n), room => Assert.True(room.gameObject.activeSelf));
    }

    [Fact]
    public void TheBossBarFollowsTheBossAndItsDeathOpensTheNextStage()
    {
        Start();
        DDRoom boss = Rooms.Single(r => r.Type == ERoomType.Boss);
        GoTo(boss);
        // The boss bar stays hidden until the boss is first hit.
        EngineLoop.Run(100);
        Assert.False(Get<GameObject>(Hud, "BossBarParent").activeSelf);

        Press("Attack");
        Assert.True(Get<GameObject>(Hud, "BossBarParent").activeSelf);
        // One attack takes the boss from 2000 to 1950, so the bar is 0.975 full.
        Assert.Equal(1950f / 2000f, BarFilled("BossBarMask"), 3);

        Fight();
        Assert.False(Get<GameObject>(Hud, "BossBarParent").activeSelf);
        RectInt area = boss.GetRoomArea();
        // The trapdoor is the boss room's centre tile, indexed by half the room's width and
        // height.
        DDRoomTile trapdoor = Get<DDRoomTile[,]>(boss, "Tiles")[area.width / 2, area.height / 2];
        Assert.Equal(ERoomTileType.UnlockedTrapdoor, trapdoor.TileType);

        Player before = Player;
        WalkOnto(trapdoor);
        Assert.Equal(2, Bsp.CurrentStage);
        // Taking the trapdoor must replace the player object, destroy the old player and the old
        // boss room, and size the dungeon for stage 2.
        Assert.NotSame(before, Player);
        Assert.False(before);
        Assert.Equal("Stage: 2", HudText("StageText"));
        Assert.Equal(DDDungeonSettings.Instance.GetDungeonStageSize(2), Bsp.DungeonSize);
        Assert.False(boss);
    }

    void WalkOnto(DDRoomTile tile)
    {
        // Heads for the tile for up to 300 frames, stops as soon as the stage number changes, then
        // runs two more frames.
        int stage = Bsp.CurrentStage;
        for (int frame = 0; frame < 300 && Bsp.CurrentStage == stage; frame++)
        {
            InputAction.Press("Move", ((Vector2)tile.transform.position - (Vector2)Player.transform.position).normalized);
            EngineLoop.Step();
        }
        InputAction.Release("Move");
        EngineLoop.Run(2);
    }

    [Fact]
    public void ClearingTheLastStageBossRoomFinishesTheDungeon()
    {
        Start();
        // Stages 1 and 2 are passed by unlocking the boss room with the UnlockRoom key and taking
        // its centre trapdoor; unlocking the third boss room must show the finish message.
        for (int stage = 1; stage < 3; stage++)
        {
            DDRoom boss = Rooms.Single(r => r.Type == ERoomType.Boss);
            GoTo(boss);
            Press("UnlockRoom");
            RectInt area = boss.GetRoomArea();
            // Moves up for 15 frames before heading back to the centre tile.
            WalkAway();
            WalkOnto(Get<DDRoomTile[,]>(boss, "Tiles")[area.width / 2, area.height / 2]);
            Assert.Equal(stage + 1, Bsp.CurrentStage);
        }
        GoTo(Rooms.Single(r => r.Type == ERoomType.Boss));
        Press("UnlockRoom");
        Assert.Equal("You finished the dungeon!", HudText("MessageText"));
    }

    void WalkAway() => Hold("Move", new Vector2(0f, 1f), 15);

    [Fact]
    public void KeysToggleTheMapUnlockTheRoomAndForceHealth()
    {
        Start();
        Camera playerCamera = Get<Camera>(Player, "myCamera"), gridCamera = GameObject.Find("GridCamera").GetComponent<Camera>();
        // While ToggleMap is held, the grid camera replaces the player camera and the HUD hides;
        // releasing restores both without a further frame.
        InputAction.Press("ToggleMap", 1f);
        EngineLoop.Step();
        Assert.True(gridCamera.enabled);
        Assert.False(playerCamera.enabled);
        Assert.False(Hud.gameObject.activeSelf);
        InputAction.Release("ToggleMap");
        Assert.False(gridCamera.enabled);
        Assert.True(playerCamera.enabled);
        Assert.True(Hud.gameObject.activeSelf);

        DDRoom next = NeighbourWithEnemies();
        WalkThrough(DoorTo(SpawnRoom, next));
        Press("UnlockRoom");
        Assert.Equal(ERoomState.Visited, next.State);

        float health = Health;
        // A ForceUpdateHealth value of -1 takes 5 health; thirty presses of +1 could add up to
        // 150, yet health must end at 100 with a full bar.
        Hold("ForceUpdateHealth", -1f, 1);
        Assert.Equal(health - 5, Health);
        Assert.Equal(Health / 100, BarFilled("HealthBarMask"), 3);
        for (int i = 0; i < 30; i++) Hold("ForceUpdateHealth", 1f, 1);
        Assert.Equal(100, Health);
        Assert.Equal(1, BarFilled("HealthBarMask"), 3);
    }

    [Fact]
    public void AHudMessageClearsAfterItsTimeButNotANewerOne()
    {
        Start();
        // The text "first" gets 1 second, then "second" replaces it at frame 25; "second" must
        // survive the end of the first message's time, and 55 frames after it was set the text
        // must be empty.
        Player.UpdateMessageHUD("first", 1f);
        EngineLoop.Run(25);
        Assert.Equal("first", HudText("MessageText"));
        Player.UpdateMessageHUD("second", 1f);
        EngineLoop.Run(35);
        Assert.Equal("second", HudText("MessageText"));
        EngineLoop.Run(20);
        Assert.Equal("", HudText("MessageText"));
    }

    [Fact]
    public void TouchingAnItemCollectsIt()
    {
        Start();
        var collected = new List<(Item, int)>();
        void OnCollected(Item item, int quantity) => collected.Add((item, quantity));
        GameEvents.ItemCollected += OnCollected;
        try
        {
            // The Os pickup is placed 1.2 to the right; moving right for 15 frames must touch it,
            // raise one event for the Os item with quantity 1, and destroy it.
            GameObject pickup = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Os"), Player.transform.position + new Vector3(1.2f, 0f, 0f), Quaternion.identity);
            Hold("Move", new Vector2(1f, 0f), 15);
            Assert.Equal((Resources.Load<Item>("Items/Os"), 1), Assert.Single(collected));
            Assert.False(pickup);
        }
        finally
        {
            // Unsubscribes even on failure, so later tests do not add to this list.
            GameEvents.ItemCollected -= OnCollected;
        }
    }
}
