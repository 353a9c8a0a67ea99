/*
 * Starts the default generator and checks the result after two frames. It expects several rooms,
 * one spawn room holding the player, and boss rooms with one link each. Doors must pair both ways
 * across matching sides, and only the spawn and its neighbours may be active. The grid camera
 * position and the stage text are checked last.
 */
using System.Collections;
using System.Linq;
using DD;
using UnityEngine;
using Xunit;

// Job 1: generating a dungeon from the generator's Start.
public class DungeonTests : Game
{
    [Fact]
    public void StartGeneratesAPlayableDungeon()
    {
        Start();
        EngineLoop.Run(2);

        Assert.True(Rooms.Count > 1);
        DDRoom spawn = Rooms.Single(r => r.Type == ERoomType.Spawn);
        Assert.True(Inside(spawn, Player.transform.position));
        Assert.Same(spawn, CurrentRoom);
        Assert.All(Rooms.Where(r => r.Type == ERoomType.Boss), boss => Assert.Equal(1, boss.LinksCount));

        foreach (DDRoom room in Rooms)
        {
            foreach (var (side, doors) in Doors(room))
            {
                foreach (DDRoomTile door in doors)
                {
                    // Each door's destination must lie in a neighbour on the same side, be filed
                    // among that room's doors on the reverse side, and point back to this door.
                    DDRoomTile far = Destination(door);
                    Assert.Contains(RoomOf(far), Neighbors(room)[side]);
                    Assert.Contains(far, Doors(RoomOf(far))[DDRoom.ReverseNeighborSide(side)]);
                    Assert.Same(door, Destination(far));
                }
            }
        }

        Assert.Equal(ERoomState.Visited, spawn.State);
        // Only the spawn room and its direct neighbours may be active; every other room must be
        // inactive.
        var open = Neighbors(spawn).Values.SelectMany(n => n).Append(spawn).ToList();
        Assert.All(Rooms, room => Assert.Equal(open.Contains(room), room.gameObject.activeSelf));

        Transform gridCamera = GameObject.Find("GridCamera").transform;
        Vector2Int size = Bsp.DungeonSize;
        // Integer division centres the camera; a 32 by 32 dungeon puts it at (16, 16, -5).
        Assert.Equal(new Vector3(size.x / 2, size.y / 2, -5), gridCamera.position);
        Assert.Equal("Stage: 1", HudText("StageText"));
    }
}
