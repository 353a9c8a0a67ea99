/*
 * Checks the room generator's rules in four tests. Every linked neighbour must lie on the side it
 * is filed under, with doors on that wall. A crowded side links its doors to the first neighbours
 * added. Stage sizes and tile sprites fall back. One seed always gives the same layout. The first
 * and last tests run the full start, the second builds rooms by hand and calls their setup methods
 * directly, and the third edits the settings instance.
 */
using System.Collections;
using System.Linq;
using DD;
using UnityEngine;
using Xunit;

// The rules generation rests on: sides, doors, fallbacks and the seed.
public class DungeonRuleTests : Game
{
    [Fact]
    public void NeighboursLieOnTheSideTheyAreLinkedOnThroughDoorsOnThatWall()
    {
        // Seed 7 fixes the dungeon, so the side checks run on the same layout every time.
        Start(seed: 7);
        foreach (DDRoom room in Rooms)
        {
            RectInt area = room.GetRoomArea();
            foreach (var (side, neighbours) in Neighbors(room))
            {
                foreach (DDRoom neighbour in neighbours)
                {
                    // The expected side comes from the dominant axis of the centre-to-centre
                    // vector; a neighbour 10 right and 3 up gives (10, 3), which is horizontal
                    // with positive x, so Right.
                    Vector2 direction = neighbour.GetRoomArea().center - area.center;
                    bool horizontal = Mathf.Abs(direction.x) > Mathf.Abs(direction.y);
                    ERoomNeighborSide expected = horizontal
                        ? (direction.x > 0 ? ERoomNeighborSide.Right : ERoomNeighborSide.Left)
                        : (direction.y > 0 ? ERoomNeighborSide.Top : ERoomNeighborSide.Bottom);
                    Assert.Equal(expected, side);
                }

                var doors = Doors(room)[side];
                // A side holds at most two doors: one neighbour gives one door, while three
                // neighbours still give two.
                Assert.Equal(Mathf.Min(2, neighbours.Count), doors.Count);
                foreach (DDRoomTile door in doors)
                {
                    Assert.Equal(ERoomTileType.Door, door.TileType);
                    Vector3 p = door.transform.position;
                    // The door's centre must sit half a tile inside its wall; on Right, a room
                    // with xMax 20 puts the door at x 19.5.
                    float wall = side switch
                    {
                        ERoomNeighborSide.Right => area.xMax - 0.5f - p.x,
                        ERoomNeighborSide.Left => area.xMin + 0.5f - p.x,
                        ERoomNeighborSide.Top => area.yMax - 0.5f - p.y,
                        _ => area.yMin + 0.5f - p.y
                    };
                    Assert.Equal(0f, wall);
                }
            }
        }
    }

    [Fact]
    public void ASideWithMoreNeighboursThanDoorsLinksTheDoorsItHas()
    {
        // Builds a 6 by 9 room at the given x on row 0 with a null second argument; at x 0, 6, 12,
        // 18 and 24 the rooms touch edge to edge.
        DDRoom Room(int x)
        {
            var room = new GameObject().AddComponent<DDRoom>();
            room.InitializeRoom(new RectInt(x, 0, 6, 9), null);
            return room;
        }
        DDRoom a = Room(0), b = Room(6), c = Room(12), d = Room(18), e = Room(24);
        // Room a gets b, c and d on its Right side, in that order.
        foreach (DDRoom right in new[] { b, c, d })
            a.AddNeighbor(ERoomNeighborSide.Right, right);
        b.AddNeighbor(ERoomNeighborSide.Left, a);
        // Room c lists e ahead of a on its Left side, so the link from a to c must be found even
        // though a is not c's first Left neighbour.
        c.AddNeighbor(ERoomNeighborSide.Left, e);
        c.AddNeighbor(ERoomNeighborSide.Left, a);
        d.AddNeighbor(ERoomNeighborSide.Left, a);
        // Every room is constructed before linking, so each has its door tiles ready.
        foreach (DDRoom room in new[] { a, b, c, d, e }) room.OnConstructRoom();

        // Only a links; its two Right doors must go to b and c, the first two added, which leaves
        // d without a door from a.
        a.LinkDoors();

        var doors = Doors(a)[ERoomNeighborSide.Right];
        Assert.Same(b, RoomOf(Destination(doors[0])));
        Assert.Same(c, RoomOf(Destination(doors[1])));
    }

    [Fact]
    public void StageSizesAndTileSpritesFallBack()
    {
        DDDungeonSettings settings = DDDungeonSettings.Instance;
        // A stage past the last falls back to 24 by 24, while the last stage itself is 32 by 32.
        Assert.Equal(new Vector2Int(24, 24), settings.GetDungeonStageSize(settings.LastStage + 1));
        Assert.Equal(new Vector2Int(32, 32), settings.GetDungeonStageSize(settings.LastStage));

        Assert.Equal("Door", settings.GetSpriteOfTile(ERoomTileType.Door).name);
        // The private TileSprites map is edited in place through the non-generic IDictionary
        // interface.
        var sprites = Get<IDictionary>(settings, "TileSprites");
        sprites[ERoomTileType.Door] = null;
        sprites.Remove(ERoomTileType.Floor);
        // A null entry gives the sprite named Fallback, while a removed key gives null.
        Assert.Equal("Fallback", settings.GetSpriteOfTile(ERoomTileType.Door).name);
        Assert.Null(settings.GetSpriteOfTile(ERoomTileType.Floor));
    }

    [Fact]
    public void TheSameSeedGivesTheSameDungeon()
    {
        string Layout()
        {
            Start(seed: 11);
            // The fingerprint joins each room's area, type and link count in registration order,
            // so any change in order also fails the test.
            return string.Join(";", Rooms.Select(r => $"{r.GetRoomArea()} {r.Type} {r.LinksCount}"));
        }
        string first = Layout();
        // Clearing between the two starts makes the second generation run on an empty scene with
        // the same seed 11.
        EngineLoop.Clear();
        Assert.Equal(first, Layout());
    }
}
