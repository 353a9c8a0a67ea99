/*
 * Base class for every test here. The constructor clears the engine and sends the error stream
 * into Log. Start builds the generator, grid camera and quest objects, then steps one frame, and
 * Dispose clears the engine again. The properties reach into the generated dungeon through Get,
 * which reads fields by reflection, and the input helpers press, step and release so a key is held
 * for an exact number of frames. Tests run one at a time because the engine loop, input and events
 * are all used through static members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Components.ProceduralGeneration;
using DD;
using DeepDarknessGame.Scripts.Quest;
using PelraRix.Grid;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Builds the scene the way the start does, on a cleared engine, and drives it by frames and keys.
public abstract class Game : IDisposable
{
    /// <summary>
    /// Collects everything written to the console error stream; ToolTests read DrawLine and pointer
    /// lines from it.
    /// </summary>
    protected readonly StringWriter Log = new StringWriter();
    protected BaseGridGenerator Generator;
    protected Quest Quest;

    protected Game()
    {
        // Clearing first gives each test an empty scene, whatever the previous test left behind.
        EngineLoop.Clear();
        Console.SetError(Log);
    }

    public void Dispose() => EngineLoop.Clear();

    /// <summary>
    /// All objects are attached before the single Step, so their startup runs in one frame with all
    /// of them present; the grid camera is a child of the generator and starts disabled.
    /// </summary>
    protected void Start(string method = "DeepDarkness_BSP", int seed = 42)
    {
        var generatorObject = new GameObject("GridGenerator");
        Generator = generatorObject.AddComponent<BaseGridGenerator>();
        Generator.GenerationMethod = Resources.Load<ProceduralGenerationMethod>(method);
        Generator.Seed = seed;
        var gridCameraObject = new GameObject("GridCamera");
        gridCameraObject.transform.SetParent(generatorObject.transform);
        gridCameraObject.AddComponent<Camera>().enabled = false;
        gridCameraObject.AddComponent<GridCamera>();
        var questObject = new GameObject("Quest");
        Quest = questObject.AddComponent<Quest>();
        Quest.questText = questObject.AddComponent<TextMeshProUGUI>();
        EngineLoop.Step();
    }

    /// <summary>
    /// The cast throws unless Start was given a DeepDarkness_BSP method; ToolTests cast to
    /// BSP_Correction instead and avoid these properties.
    /// </summary>
    protected DeepDarkness_BSP Bsp => (DeepDarkness_BSP)Generator.GenerationMethod;
    protected Player Player => Bsp.Player;
    protected List<DDRoom> Rooms => Get<List<DDRoom>>(Bsp, "RoomsRegistered");
    protected DDRoom SpawnRoom => Rooms.Single(r => r.Type == ERoomType.Spawn);
    protected DDRoom CurrentRoom => Get<DDRoom>(Player, "CurrentRoom");
    protected float Health => Get<float>(Player, "HealthPoints");

    // Reads a private field: tests look, they never set.
    protected static T Get<T>(object target, string field)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (info != null) return (T)info.GetValue(target);
        }
        throw new MissingFieldException(field);
    }

    protected static Dictionary<ERoomNeighborSide, List<DDRoom>> Neighbors(DDRoom room) => Get<Dictionary<ERoomNeighborSide, List<DDRoom>>>(room, "Neighbors");
    protected static Dictionary<ERoomNeighborSide, List<DDRoomTile>> Doors(DDRoom room) => Get<Dictionary<ERoomNeighborSide, List<DDRoomTile>>>(room, "DoorTiles");
    protected static DDRoomTile Destination(DDRoomTile door) => Get<DDRoomTile>(door, "DestinationTile");
    protected static DDRoom RoomOf(DDRoomTile tile) => Get<DDRoom>(tile, "MyRoom");

    /// <summary>
    /// Presses, runs the given number of frames, then releases; Press below is a one-frame hold
    /// with value 1.
    /// </summary>
    protected void Hold(string action, object value, int frames)
    {
        InputAction.Press(action, value);
        EngineLoop.Run(frames);
        InputAction.Release(action);
    }

    protected void Press(string action) => Hold(action, 1f, 1);

    // Walks toward the door that leads to the neighbour room until the player is in that room.
    protected void WalkThrough(DDRoomTile door)
    {
        DDRoom from = CurrentRoom;
        // Runs at most 300 frames and stops once CurrentRoom changes; the direction is recomputed
        // each frame from the player's position.
        for (int frame = 0; frame < 300 && CurrentRoom == from; frame++)
        {
            Vector2 toDoor = (Vector2)door.transform.position - (Vector2)Player.transform.position;
            InputAction.Press("Move", toDoor.normalized);
            EngineLoop.Step();
        }
        InputAction.Release("Move");
        // Thirty frames after release let the entry into the new room settle.
        EngineLoop.Run(30);
    }

    // Follows the links from the current room to the target, clearing each locked room on the way.
    protected void GoTo(DDRoom target)
    {
        // Breadth-first search over neighbour lists; cameFrom keeps the room each one was first
        // reached from, and the start maps to null so the path walk stops there.
        var cameFrom = new Dictionary<DDRoom, DDRoom> { [CurrentRoom] = null };
        var queue = new Queue<DDRoom>(new[] { CurrentRoom });
        while (queue.Count > 0)
        {
            DDRoom room = queue.Dequeue();
            foreach (DDRoom next in Neighbors(room).Values.SelectMany(n => n))
                if (cameFrom.TryAdd(next, room)) queue.Enqueue(next);
        }
        var path = new List<DDRoom>();
        // Walks back from the target to the start, inserting at the front; a target that was never
        // reached throws KeyNotFoundException.
        for (DDRoom room = target; room != null; room = cameFrom[room]) path.Insert(0, room);
        // Skip(1) drops the current room, and each room is fought until unlocked before the player
        // walks through its door.
        foreach (DDRoom next in path.Skip(1))
        {
            Fight();
            WalkThrough(DoorTo(CurrentRoom, next));
        }
    }

    // Holds Attack until the current room is no longer locked.
    protected void Fight()
    {
        // Holds Attack for up to 3000 frames, stopping as soon as the room's state leaves Locked.
        for (int frame = 0; frame < 3000 && CurrentRoom.State == ERoomState.Locked; frame++)
        {
            InputAction.Press("Attack", 1f);
            EngineLoop.Step();
        }
        InputAction.Release("Attack");
    }

    protected DDRoomTile DoorTo(DDRoom from, DDRoom to) =>
        Doors(from).Values.SelectMany(d => d).First(d => Destination(d) != null && RoomOf(Destination(d)) == to);

    protected static bool Inside(DDRoom room, Vector3 position)
    {
        RectInt area = room.GetRoomArea();
        // The comparisons are strict, so a point on the room's edge counts as outside.
        return position.x > area.xMin && position.x < area.xMax && position.y > area.yMin && position.y < area.yMax;
    }

    protected PlayerHUD Hud => Get<PlayerHUD>(Player, "MyPlayerHUD");
    protected string HudText(string field) => Get<TextMeshProUGUI>(Hud, field).text;

    // How much of a HUD bar shows, from 0 to 1.
    protected float BarFilled(string field)
    {
        var mask = Get<UnityEngine.UI.RectMask2D>(Hud, field);
        // padding.z is the mask's right padding; a width of 200 with padding 50 gives 1 - 0.25 =
        // 0.75 shown.
        return 1f - mask.padding.z / mask.canvasRect.width;
    }
}
