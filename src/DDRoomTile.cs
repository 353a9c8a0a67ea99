/*
 * One cell of a room's grid as its own GameObject, typed by its position in the room, drawn with a
 * sprite from the dungeon settings, and given a solid box collider unless it is floor. The room
 * later turns edge cells into doors, linked pairwise with a neighbour's door, or its centre into a
 * trapdoor. A door moves a touching player to its stored landing point unless its room is Locked.
 * An unlocked trapdoor sends the player to the next stage through the BSP.
 */
using DD;
using DeepDarknessGame.Scripts;
using DeepDarknessGame.Scripts.Enemies;
using UnityEngine;

public class DDRoomTile : MonoBehaviour
{
    private DDRoom MyRoom;

    private SpriteRenderer MySpriteRenderer;

    // Store tile collision if needed
    private BoxCollider2D MyBoxCollider;

    public ERoomTileType TileType { get; private set; }

    private DDRoomTile DestinationTile;
    private Vector3 DestinationPos = Vector3.zero;

    private bool bTrapdoorIsLocked;
    /// <summary>
    /// Set when a tile becomes a door with no destination; SetDestinationRoom clears it so each
    /// pair is linked once.
    /// </summary>
    public bool bNeedToLinkDoor = false;

    public bool TileNeedACollider()
    {
        return !(TileType == ERoomTileType.Floor);
    }

    public void InitializeTile(Vector2Int LocalPosOffset, DDRoom Room)
    {
        if (!gameObject)
        {
            Debug.LogError("DDRoomTile need to be attached on a gameObject, init aborted!");
            return;
        }

        MyRoom = Room;
        RectInt RoomArea = Room.GetRoomArea();

        DefineRoomTileType(LocalPosOffset, RoomArea);

        // When no sprite comes back, the tile keeps its type but gets no parent, position,
        // renderer or collider.
        Sprite TileSprite = DDDungeonSettings.Instance.GetSpriteOfTile(TileType);

        if (TileSprite)
        {
            gameObject.name = $"{TileType.ToString()}_{LocalPosOffset.x}_{LocalPosOffset.y}";
            gameObject.transform.SetParent(Room.transform, false);
            // Cell centre in world space, e.g. a room corner at (10, 4) and local cell (2, 3) give
            // (12.5, 7.5, 1).
            Vector3 tilePosition =
                new Vector3(Room.GetBottomLeftCorner().x + LocalPosOffset.x + DDDungeonSettings.TileHalfSize.x,
                    Room.GetBottomLeftCorner().y + LocalPosOffset.y + DDDungeonSettings.TileHalfSize.y,
                    DDDungeonSettings.TileZLevel);
            gameObject.transform.position = tilePosition;

            // Set sprite
            MySpriteRenderer = gameObject.AddComponent<SpriteRenderer>();
            MySpriteRenderer.sprite = TileSprite;

            // Edge tiles get a non-trigger collider here, which is what later lets a door receive
            // OnCollisionEnter2D.
            if (TileNeedACollider())
                MyBoxCollider = gameObject.AddComponent<BoxCollider2D>();
        }
    }

    /// <summary>
    /// Corners are tested before walls so each corner cell gets its corner type, and any cell off
    /// the edge is floor.
    /// </summary>
    private void DefineRoomTileType(Vector2Int LocalPosOffset, RectInt RoomArea)
    {
        // Bottom left corner
        if (LocalPosOffset.x == 0 && LocalPosOffset.y == 0)
        {
            TileType = ERoomTileType.BottomLeft;
        }
        // Bottom right corner
        else if (LocalPosOffset.x == RoomArea.width - 1 && LocalPosOffset.y == 0)
        {
            TileType = ERoomTileType.BottomRight;
        }
        // Top left corner
        else if (LocalPosOffset.x == 0 && LocalPosOffset.y == RoomArea.height - 1)
        {
            TileType = ERoomTileType.TopLeft;
        }
        // Top right corner
        else if (LocalPosOffset.x == RoomArea.width - 1 && LocalPosOffset.y == RoomArea.height - 1)
        {
            TileType = ERoomTileType.TopRight;
        }
        // Vertical left wall
        else if (LocalPosOffset.x == 0)
        {
            TileType = ERoomTileType.LeftWall;
        }
        // Vertical right wall
        else if (LocalPosOffset.x == RoomArea.width - 1)
        {
            TileType = ERoomTileType.RightWall;
        }
        // Horizontal bottom wall
        else if (LocalPosOffset.y == 0)
        {
            TileType = ERoomTileType.BottomWall;
        }
        // Horizontal top wall
        else if (LocalPosOffset.y == RoomArea.height - 1)
        {
            TileType = ERoomTileType.TopWall;
        }
        // floor
        else
        {
            TileType = ERoomTileType.Floor;
        }
    }

    public void RedefinedTileType(ERoomTileType NewType)
    {
        TileType = NewType;

        if (NewType == ERoomTileType.Door)
        {
            // A new door without a destination returns before RefreshSprite, so it keeps its wall
            // sprite until EnableDoorLink refreshes it.
            if (!DestinationTile) // No need to link when tile already have a destination
            {
                bNeedToLinkDoor = true;
                return;
            }
        }
        else if (NewType == ERoomTileType.LockedTrapdoor)
        {
            // The room centre is a floor cell with no collider, so a trigger collider is added for
            // the trapdoor.
            if (!MyBoxCollider)
            {
                MyBoxCollider = gameObject.AddComponent<BoxCollider2D>();
                MyBoxCollider.isTrigger = true;
            }

            Vector2 TileSize = DDDungeonSettings.TileSize;
            Vector2 TileWorldPosition = transform.position;

            // If the player already stands on the cell, the trapdoor stays locked until
            // OnTriggerExit2D, so it cannot fire as it appears beneath them; otherwise it unlocks
            // at once.
            Collider2D[] OverlapedColliders =
                Physics2D.OverlapBoxAll(TileWorldPosition, TileSize, 0.0f);

            bool bPlayerIsInTrapdoor = false;

            foreach (Collider2D CurCollider in OverlapedColliders)
            {
                if (CurCollider.CompareTag("Player"))
                {
                    bPlayerIsInTrapdoor = true;
                    break;
                }
            }

            if (!bPlayerIsInTrapdoor)
            {
                RedefinedTileType(ERoomTileType.UnlockedTrapdoor);
            }
        }

        RefreshSprite();
    }

    public void RefreshSprite()
    {
        MySpriteRenderer.sprite = DDDungeonSettings.Instance.GetSpriteOfTile(TileType);
    }

    public void EnableDoorLink()
    {
        DestinationTile.MyRoom.gameObject.SetActive(true);

        RefreshSprite();
    }

    public void SetDestinationRoom(DDRoomTile InDestinationTile, Vector3 InDestinationPos)
    {
        if (!bNeedToLinkDoor) return;


        DestinationTile = InDestinationTile;
        DestinationPos = InDestinationPos;

        // Prevent double checking when room is loading
        bNeedToLinkDoor = false;
    }


    private void OnCollisionEnter2D(Collision2D other)
    {
        // Doors of a Locked room do nothing, which keeps the player inside until its tracked
        // enemies are gone.
        if (TileType != ERoomTileType.Door || MyRoom.State == ERoomState.Locked) return;

        Player player = other.gameObject.GetComponent<Player>();

        if (player)
        {
            player.transform.position = DestinationPos;
            MyRoom.OnPlayerLeaveRoom();
            player.OnEnterToRoom(DestinationTile.MyRoom);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // A LockedTrapdoor ignores trigger entries, including the one raised when its collider
        // appears under the player.
        if (TileType != ERoomTileType.UnlockedTrapdoor) return;

        var player = other.gameObject.GetComponent<Player>();

        if (!player) return;

        DeepDarkness_BSP OwnerBSP = MyRoom.GetBSP();

        OwnerBSP.NextStage();
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        // Only the player leaving the cell unlocks a trapdoor that appeared under them.
        if (TileType != ERoomTileType.LockedTrapdoor || !other.gameObject.CompareTag("Player")) return;

        RedefinedTileType(ERoomTileType.UnlockedTrapdoor);
    }
}
