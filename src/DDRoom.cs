/*
 * A rectangular dungeon room tied to a BSP node, owning a grid of tile objects, neighbour lists
 * per side, door tiles per side and the enemies it spawned. Neighbours must be added before
 * OnConstructRoom, because door counts come from them, and Type should be set first too, because
 * spawning reads it. Every linked room must be constructed before LinkDoors reads its door tiles.
 * During play the room goes from Unvisited to Locked when the player enters, and to Visited once
 * no tracked enemy remains. Visited opens its doors and, in a boss room, ends the stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DD;
using DeepDarknessGame.Scripts;
using DeepDarknessGame.Scripts.Enemies;
using Unity.VisualScripting;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = System.Random;
using Vector2 = UnityEngine.Vector2;
using Vector2Int = UnityEngine.Vector2Int;
using Vector3 = UnityEngine.Vector3;

public class DDRoom : MonoBehaviour
{
    [field: SerializeField] public ERoomType Type { get; private set; } = ERoomType.Unknown;
    [SerializeField] private RectInt roomArea;
    /// <summary>
    /// Set by InitializeRoom. GetBSP and a Spawn type dereference it, while spawning is skipped
    /// when it is null.
    /// </summary>
    [DoNotSerialize] private DDBSPNode MyNode;
    [field: SerializeField] public int LinksCount { get; private set; }
    [field: SerializeField] public ERoomState State { get; private set; }

    /// <summary>
    /// Neighbour rooms per side in insertion order; the i-th neighbour on a side is paired with the
    /// i-th door tile on that side.
    /// </summary>
    private Dictionary<ERoomNeighborSide, List<DDRoom>> Neighbors =
        new Dictionary<ERoomNeighborSide, List<DDRoom>>();

    /// <summary>
    /// Door tiles per side in placement order, filled by ConstructDoorsForSide and also read by
    /// neighbouring rooms in their LinkSideNeighbors.
    /// </summary>
    private Dictionary<ERoomNeighborSide, List<DDRoomTile>> DoorTiles =
        new Dictionary<ERoomNeighborSide, List<DDRoomTile>>();

    /// <summary>
    /// Only spawned objects carrying EnemyActor are tracked, and the room stays locked while this
    /// list is non-empty.
    /// </summary>
    private List<EnemyActor> activeEnemies = new List<EnemyActor>();


    /// <summary>
    /// Indexed [x, y] in local cells and sized to the room area by OnConstructRoom; null before
    /// that.
    /// </summary>
    private DDRoomTile[,] Tiles;

    public static int RoomID;

    public RectInt GetRoomArea() => roomArea;
    public DeepDarkness_BSP GetBSP() => MyNode.GetBSP();

    public void IncreaseLinksCount() => LinksCount++;

    public Vector2Int GetBottomLeftCorner() => new Vector2Int(roomArea.x, roomArea.y);

    public void SetRoomState(ERoomState InState) => State = InState;

    public int GetNeighborsCountOfSide(ERoomNeighborSide Side)
    {
        if (!Neighbors.TryGetValue(Side, out var list))
            return 0;
        return list.Count;
    }

    public void InitializeRoom(RectInt InRoomArea, DDBSPNode InParentNode)
    {
        roomArea = InRoomArea;
        MyNode = InParentNode;
    }

    public void SetRoomType(ERoomType InType)
    {
        Type = InType;
        // Any type change resets the state to Unvisited, and a Spawn type also asks the BSP to
        // place the player here at once.
        State = ERoomState.Unvisited;

        switch (Type)
        {
            case ERoomType.Spawn:
                MyNode.GetBSP().SpawnPlayer(this);
                break;
            case ERoomType.Boss:
                break;
        }
    }

    /// <summary>
    /// Doors are placed only after every tile exists, and spawning runs last; a room whose type is
    /// still a non-special value spawns as an ordinary room.
    /// </summary>
    public void OnConstructRoom()
    {
        int WidthX = roomArea.width;
        int HeightY = roomArea.height;
        Tiles = new DDRoomTile[WidthX, HeightY];

        // Instantiate tiles
        for (int Y = 0; Y < HeightY; Y++)
        {
            for (int X = 0; X < WidthX; X++)
            {
                // Create new object with component
                var tile = new GameObject().AddComponent<DDRoomTile>();
                tile.InitializeTile(new Vector2Int(X, Y), this);

                Tiles[X, Y] = tile;
            }
        }

        // Door tiles
        ConstructDoorsForSide(ERoomNeighborSide.Right);
        ConstructDoorsForSide(ERoomNeighborSide.Bottom);
        ConstructDoorsForSide(ERoomNeighborSide.Left);
        ConstructDoorsForSide(ERoomNeighborSide.Top);

        SpawnObjectsInRoom();
    }

    public void LinkDoors()
    {
        // Each door tile is linked both ways, so whichever of two neighbouring rooms runs this
        // first links the pair and the other finds those tiles already done.
        LinkSideNeighbors(ERoomNeighborSide.Right);
        LinkSideNeighbors(ERoomNeighborSide.Bottom);
        LinkSideNeighbors(ERoomNeighborSide.Left);
        LinkSideNeighbors(ERoomNeighborSide.Top);
    }

    private void OnBossRoomCompleted()
    {
        if (GetBSP().NextStageAvailable())
        {
            // Integer halves pick the centre cell, e.g. a 9 by 7 room gets the trapdoor at local
            // (4, 3).
            Tiles[roomArea.width / 2, roomArea.height / 2].RedefinedTileType(ERoomTileType.LockedTrapdoor);
        }
        else
        {
            GetBSP().OnDungeonFinished();
        }
    }

    private void ConstructDoorsForSide(ERoomNeighborSide side)
    {
        int doorCount = GetNeighborsCountOfSide(side);

        Debug.Log(
            $"<color=cyan>[ConstructDoorsForSide]</color> Room '{name}' | Side: {side} | Doors needed: {doorCount} | LinksCount: {LinksCount}");

        // At most two doors are placed per side. Neighbours past the second still stay in the
        // list; LinkSideNeighbors stops once the door list is used up.
        if (doorCount > 2)
        {
            Debug.LogError($"Too many doors on the {side} side!");
            doorCount = 2;
        }

        if (doorCount <= 0) return;

        var (dimension, getTile) = GetSideDoorParameters(side);

        // The first door sits at dimension / (doorCount + 1) and a second one two cells further,
        // e.g. a side 10 long gets one door at 5, or two at 3 and 5.
        int baseSpacing = dimension / (doorCount + 1);

        int offset = 0;
        for (int i = 1; i <= doorCount; i++)
        {
            int pos = baseSpacing + offset;
            var tile = getTile(pos);
            offset += 2;

            tile.RedefinedTileType(ERoomTileType.Door);
            AddDoorTile(side, tile);
        }
    }

    private (int dimension, Func<int, DDRoomTile> getTile) GetSideDoorParameters(ERoomNeighborSide side)
    {
        switch (side)
        {
            case ERoomNeighborSide.Right:
                return (
                    roomArea.height,
                    pos => Tiles[roomArea.width - 1, pos]
                );
            case ERoomNeighborSide.Bottom:
                return (
                    roomArea.width,
                    pos => Tiles[pos, 0]
                );
            case ERoomNeighborSide.Left:
                return (
                    roomArea.height,
                    pos => Tiles[0, pos]
                );
            case ERoomNeighborSide.Top:
                return (
                    roomArea.width,
                    pos => Tiles[pos, roomArea.height - 1]
                );
            default:
                throw new ArgumentException($"Unknown side: {side}");
        }
    }

    private void LinkSideNeighbors(ERoomNeighborSide NeighborSide)
    {
        // Landing points sit 1.5 tiles past a door and one unit lower in z than the door tile.
        Vector2 Offset = (Vector2)DDDungeonSettings.TileSize * 1.5f;

        Func<ERoomNeighborSide, Vector3> GetOffsetVec = side =>
        {
            switch (side)
            {
                case ERoomNeighborSide.Right: return new Vector3(Offset.x, 0f, -1f);
                case ERoomNeighborSide.Left: return new Vector3(-Offset.x, 0f, -1f);
                case ERoomNeighborSide.Top: return new Vector3(0f, Offset.y, -1f);
                case ERoomNeighborSide.Bottom: return new Vector3(0f, -Offset.y, -1f);
                default: return Vector3.zero;
            }
        };

        TryGetNeighbors(NeighborSide, out var NeighborList);

        int currentTile = 0;

        foreach (var NeighborRoom in NeighborList)
        {
            if (currentTile >= DoorTiles[NeighborSide].Count)
                break;
            DDRoomTile MyTile = DoorTiles[NeighborSide][currentTile];

            // A tile already linked from the neighbour's side is skipped but still uses up its
            // index.
            if (!MyTile.bNeedToLinkDoor)
            {
                currentTile++;
                continue;
            }

            // MyPos is where a player lands when arriving from the neighbour, moved from this door
            // toward this room's interior; e.g. a Right door at x 10.5 and z 1 gives a landing
            // point of x 9.0 and z 0.
            ERoomNeighborSide NeighborRoomSide = ReverseNeighborSide(NeighborSide);
            Vector3 MyPos = MyTile.transform.position;
            MyPos += GetOffsetVec(NeighborRoomSide);

            // When the neighbour lacks a matching door, currentTile is not advanced, so the next
            // neighbour is tried against the same door tile.
            if (!NeighborRoom.DoorTiles.ContainsKey(NeighborRoomSide) ||
                NeighborRoom.DoorTiles[NeighborRoomSide].Count <= currentTile)
            {
                continue;
            }

            DDRoomTile NeighborTile = NeighborRoom.DoorTiles[NeighborRoomSide][currentTile];

            Vector3 NeighborPos = NeighborTile.transform.position;
            NeighborPos += GetOffsetVec(NeighborSide);

            // Each tile stores the other tile and the landing point in the other room;
            // SetDestinationRoom ignores a tile whose link flag is already cleared.
            MyTile.SetDestinationRoom(NeighborTile, NeighborPos);
            NeighborTile.SetDestinationRoom(MyTile, MyPos);

            currentTile++;
        }
    }

    /// <summary>
    /// Creates the side's list on first use and returns false, adding nothing, when the same room
    /// is already listed on that side.
    /// </summary>
    public bool AddNeighbor(ERoomNeighborSide Side, DDRoom InNeighbor)
    {
        if (!Neighbors.ContainsKey(Side))
        {
            Neighbors.Add(Side, new List<DDRoom>());
        }

        // Check for duplicates
        if (Neighbors[Side].Contains(InNeighbor))
        {
            Debug.LogWarning(
                $"<color=yellow>[AddNeighbor DUPLICATE]</color> Room '{name}' already has neighbor '{InNeighbor.name}' on side {Side}. Skipping duplicate.");
            return false;
        }

        Neighbors[Side].Add(InNeighbor);
        Debug.Log(
            $"<color=lime>[AddNeighbor SUCCESS]</color> Room '{name}' ← {Side} → Room '{InNeighbor.name}' | Total neighbors on {Side}: {Neighbors[Side].Count}");

        return true;
    }

    /// <summary>
    /// Top and any other value fall through to Bottom.
    /// </summary>
    public static ERoomNeighborSide ReverseNeighborSide(ERoomNeighborSide side)
    {
        switch (side)
        {
            case ERoomNeighborSide.Right:
                return ERoomNeighborSide.Left;
            case ERoomNeighborSide.Bottom:
                return ERoomNeighborSide.Top;
            case ERoomNeighborSide.Left:
                return ERoomNeighborSide.Right;
            default:
                return ERoomNeighborSide.Bottom;
        }
    }

    public bool TryGetNeighbors(ERoomNeighborSide Side, out List<DDRoom> OutNeighbors)
    {
        // On success the caller gets the room's own list, not a copy; otherwise an empty new list
        // and false, so callers can iterate without a null check.
        OutNeighbors = new List<DDRoom>();
        if (Neighbors.TryGetValue(Side, out var list))
        {
            OutNeighbors = list;
            return true;
        }

        return false;
    }

    public void AddDoorTile(ERoomNeighborSide Side, DDRoomTile InDoorTile)
    {
        if (!DoorTiles.ContainsKey(Side))
        {
            DoorTiles.Add(Side, new List<DDRoomTile>());
        }

        DoorTiles[Side].Add(InDoorTile);
    }

    public void OnPlayerEnterInRoom(Player player)
    {
        Debug.Log("Player entered the room!");

        // Spawn rooms never lock on entry, and rooms already Visited stay Visited.
        if (State == ERoomState.Unvisited && Type != ERoomType.Spawn)
        {
            State = ERoomState.Locked;
        }

        foreach (var enemy in activeEnemies)
        {
            if (enemy != null) enemy.SetTarget(player.transform);
        }

        // An entered room with no tracked enemies unlocks at once.
        TryAutoUnlock();
    }

    public void OnPlayerLeaveRoom()
    {
        Debug.Log("Player left the room.");
    }

    public void UnlockRoom()
    {
        // Only a Locked room unlocks, so repeated calls do nothing.
        if (State != ERoomState.Locked) return;
        Debug.Log("Player unlocked the room.");
        State = ERoomState.Visited;

        // Enabling a link activates the destination room's GameObject and refreshes the door
        // sprite, which until now kept its wall sprite.
        var neighborDoorTiles = DoorTiles.Values.SelectMany(tiles => tiles);
        foreach (var tile in neighborDoorTiles)
        {
            tile.EnableDoorLink();
        }

        // Win game if is boss room
        if (Type == ERoomType.Boss)
        {
            OnBossRoomCompleted();
        }
    }

    public void OnDungeonGenerationFinished()
    {
        if (Type == ERoomType.Spawn)
        {
            // The spawn room is forced through Locked because UnlockRoom acts only on that state
            // and TryAutoUnlock never unlocks a spawn room.
            if (State == ERoomState.Unvisited)
            {
                State = ERoomState.Locked;
            }

            UnlockRoom();
        }
    }

    private void SpawnObjectsInRoom()
    {
        // Spawning is silently skipped without a node, a BSP or a settings asset.
        if (MyNode == null) return;

        DeepDarkness_BSP bsp = MyNode.GetBSP();
        if (bsp == null) return;

        DDDungeonSettings settings = bsp.DungeonSettingsAsset;
        if (settings == null) return;

        List<GameObject> enemies = settings.EnemyPrefabs ?? new List<GameObject>();
        List<GameObject> items = settings.ItemPrefabs ?? new List<GameObject>();
        int maxEnemies = Mathf.Max(0, settings.MaxEnemiesPerRoom);
        float itemChance = Mathf.Clamp01(settings.ItemSpawnChance);

        // The boss is the first prefab whose name contains boss in any letter case, else the first
        // list entry; whichever it is never appears in ordinary rooms.
        GameObject bossPrefab = enemies.FirstOrDefault(ep => ep != null && ep.name.ToLower().Contains("boss"));
        if (!bossPrefab && enemies.Count > 0) bossPrefab = enemies[0];

        var floorTiles = new List<DDRoomTile>();
        // Cells are gathered row by row from the bottom, and only Floor cells are kept, so every
        // edge tile, doors included, is left out.
        for (int y = 0; y < roomArea.height; y++)
        {
            for (int x = 0; x < roomArea.width; x++)
            {
                DDRoomTile tile = Tiles[x, y];
                if (tile != null && tile.TileType == ERoomTileType.Floor) floorTiles.Add(tile);
            }
        }

        if (floorTiles.Count == 0) return;
        if (Type == ERoomType.Spawn) return;

        if (Type == ERoomType.Boss)
        {
            if (!bossPrefab)
            {
                Debug.LogWarning("[BossSpawn] Aucun prefab boss détecté (nom contenant 'Boss').");
                return;
            }

            // The boss takes the middle of the floor list, e.g. a 6 by 6 room has 16 floor cells
            // and index 8 is local cell (1, 3).
            DDRoomTile spawnTile = floorTiles[floorTiles.Count / 2];
            if (spawnTile)
            {
                Vector3 spawnPos = spawnTile.transform.position;
                spawnPos.z = 0f;
                EnemyActor bossActor = Instantiate(bossPrefab, spawnPos, Quaternion.identity, transform)
                    .GetComponent<EnemyActor>();
                if (bossActor != null)
                {
                    bossActor.ParentRoom = this;
                    activeEnemies.Add(bossActor);
                }
            }

            return;
        }

        var normalEnemies = enemies.Where(ep => ep != null && ep != bossPrefab).ToList();
        if (normalEnemies.Count == 0) return;

        // Holds indexes into floorTiles so that enemies and the item each take a distinct cell.
        var occupied = new HashSet<int>();
        int enemiesToSpawn = bsp.RandomService.Range(0, maxEnemies + 1);

        for (int i = 0; i < enemiesToSpawn; i++)
        {
            if (occupied.Count >= floorTiles.Count) break;

            int tileIndex = bsp.RandomService.Range(0, floorTiles.Count);
            // A taken cell is redrawn up to 20 times; if every attempt hits a taken cell, no
            // further enemies are placed.
            for (int attempts = 0; occupied.Contains(tileIndex) && attempts < 20; attempts++)
            {
                tileIndex = bsp.RandomService.Range(0, floorTiles.Count);
            }

            if (occupied.Contains(tileIndex)) break;

            DDRoomTile spawnTile = floorTiles[tileIndex];
            // A null tile or prefab skips this enemy but still uses up one of the drawn count.
            if (!spawnTile) continue;

            GameObject toSpawn = normalEnemies[bsp.RandomService.Range(0, normalEnemies.Count)];
            if (!toSpawn) continue;

            Vector3 enemyPos = spawnTile.transform.position;
            // Enemies and items are placed at z 0, while tiles sit at TileZLevel.
            enemyPos.z = 0f;
            GameObject spawned = Instantiate(toSpawn, enemyPos, Quaternion.identity, transform);

            Vector3 pos2 = spawned.transform.position;
            pos2.z = 0f;
            spawned.transform.position = pos2;

            EnemyActor actor = spawned.GetComponent<EnemyActor>();
            if (actor != null)
            {
                actor.ParentRoom = this;
                activeEnemies.Add(actor);
            }

            occupied.Add(tileIndex);
        }

        // At most one item is placed, only when the chance roll passes and a floor cell is still
        // free; it follows the same 20-redraw rule and is dropped if no free cell comes up.
        if (items.Count > 0 && bsp.RandomService.Chance(itemChance) && occupied.Count < floorTiles.Count)
        {
            int itemTileIndex = bsp.RandomService.Range(0, floorTiles.Count);
            for (int attempts = 0; occupied.Contains(itemTileIndex) && attempts < 20; attempts++)
            {
                itemTileIndex = bsp.RandomService.Range(0, floorTiles.Count);
            }

            if (!occupied.Contains(itemTileIndex) && itemTileIndex >= 0 && itemTileIndex < floorTiles.Count)
            {
                GameObject itemToSpawn = items[bsp.RandomService.Range(0, items.Count)];
                if (itemToSpawn != null)
                {
                    DDRoomTile itemTile = floorTiles[itemTileIndex];
                    if (itemTile != null)
                    {
                        Vector3 itemPos = itemTile.transform.position;
                        itemPos.z = 0f;
                        GameObject item = Instantiate(itemToSpawn, itemPos, Quaternion.identity, transform);
                        Vector3 itemPos2 = item.transform.position;
                        itemPos2.z = 0f;
                        item.transform.position = itemPos2;
                        occupied.Add(itemTileIndex);
                    }
                }
            }
        }
    }

    private void TryAutoUnlock()
    {
        // Spawn rooms are unlocked only through OnDungeonGenerationFinished.
        if (Type == ERoomType.Spawn) return;
        if (activeEnemies.Count == 0)
        {
            UnlockRoom();
        }
    }

    public void OnEnemyActorDied(EnemyActor actor)
    {
        // Removing the dead actor can empty the list and unlock the room, which in a boss room
        // completes it; a boss death also hides the player's boss health bar.
        if (actor != null) activeEnemies.Remove(actor);
        if (actor != null && actor.IsBoss())
        {
            GetBSP().Player.HideBossBarHUD();
        }

        TryAutoUnlock();
    }
}
