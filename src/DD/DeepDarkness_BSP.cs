/*
 * Builds a dungeon stage by binary space partitioning and tracks progress through its stages.
 * ApplyGeneration resets to the start stage taken from the DDDungeonSettings singleton and then
 * generates. NextStage moves up one stage and regenerates at that stage's size. GenerateDungeon
 * clears the previous rooms and player, splits a root DDBSPNode over the grid rectangle and
 * connects the nodes. It then types the rooms in RoomsRegistered, builds and links them, and
 * leaves only the spawn room active. PlaceRoom is the only code here that adds to RoomsRegistered,
 * and SpawnPlayer is separate from generation, so no player exists after GenerateDungeon until
 * SpawnPlayer is called.
 */
using DeepDarknessGame.Systems;
using System;
using System.Threading;
using System.Linq;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Unity.VisualScripting;
using System.Collections.Generic;
using Components.ProceduralGeneration;


namespace DD
{
    [CreateAssetMenu(menuName = "Procedural Generation Method/DeepDarkness_BSP")]
    public class DeepDarkness_BSP : ProceduralGenerationMethod
    {
        [Header("Split Parameters")]
        [Range(0, 1), SerializeField] 
        public float                                                                                    HorizontalSplitChance = 0.5f;
        [SerializeField] 
        public Vector2                                                                                  SplitRatio = new Vector2(0.3f, 0.7f);
        [SerializeField] 
        public int                                                                                      MaxSplitAttempt = 5;
        
        [Header("Leafs Parameters")]
        [SerializeField]
        public Vector2Int                                                                               LeafMinSize = new Vector2Int(8, 8);
        [SerializeField]
        public Vector2Int                                                                               RoomMaxSize = new Vector2Int(7, 7);
        [SerializeField]
        public Vector2Int                                                                               RoomMinSize = new Vector2Int(5, 5);
        /// <summary>
        /// Assigned only in FreshStart, so NextStageAvailable and NextStage need ApplyGeneration to
        /// have run first.
        /// </summary>
        public DDDungeonSettings                                                                        DungeonSettingsAsset { get; private set; }
        
        [Header("Room Parameters")]
        [SerializeField] 
        public GameObject                                                                               PlayerPrefab;
        public Player                                                                                   Player {get; private set;}
        public GridCamera                                                                               GridCamera { get; private set; }
        public int                                                                                      CurrentStage { get; private set; }
        public Vector2Int                                                                               DungeonSize { get; private set; }

        /// <summary>
        /// Rooms of the current stage: created by the first OnDungeonGenerate, emptied by each
        /// later one, and filled only by PlaceRoom.
        /// </summary>
        private List<DDRoom>                                                                            RoomsRegistered;

        public bool NextStageAvailable()
        {
            // With StartStage 1 and LastStage 3, stages 1 and 2 return true and stage 3 returns
            // false.
            return CurrentStage < DungeonSettingsAsset.LastStage;
        }

        protected override async UniTask ApplyGeneration(CancellationToken cancellationToken)
        {
            // Each full generation restarts at StartStage, dropping any stage reached through
            // NextStage.
            FreshStart();
            
            DungeonSize = DungeonSettingsAsset.GetDungeonStageSize(CurrentStage);
            await GenerateDungeon(DungeonSize);
        }

        public void SpawnPlayer(DDRoom SpawnRoom)
        {
            // The player is created at the centre of the room's area, its Player component is read
            // from the new instance, and it is told it is in SpawnRoom.
            GameObject go = Instantiate(PlayerPrefab, SpawnRoom.GetRoomArea().center, Quaternion.identity);
            
            Player = go.GetComponent<Player>();
            Player.OnEnterToRoom(SpawnRoom);
        }

        public async UniTask NextStage()
        {
            // At the last stage this returns without regenerating, so the current dungeon stays as
            // it is.
            if (!NextStageAvailable())
                return;
            ++CurrentStage;
            DungeonSize = DungeonSettingsAsset.GetDungeonStageSize(CurrentStage);
            await GenerateDungeon(DungeonSize);
        }

        private void FreshStart()
        {
            DungeonSettingsAsset = DDDungeonSettings.Instance;
            CurrentStage = DungeonSettingsAsset.StartStage;
        }

        public void OnDungeonFinished()
        {
            Player?.UpdateMessageHUD("You finished the dungeon!", 5);
            Debug.Log("Dungeon is finished!");
        }

        public void PlaceRoom(DDBSPNode node)
        {
            // The room size is drawn per axis with RoomMinSize and RoomMaxSize + 1 as the bounds,
            // regardless of how large the node is.
            int width = RandomService.Range(RoomMinSize.x, RoomMaxSize.x + 1);
            int height = RandomService.Range(RoomMinSize.y, RoomMaxSize.y + 1);
    
            // Only width and height change and the node keeps its corner, so a node at (10, 4)
            // given a 6 by 5 room spans x 10 to 16 and y 4 to 9.
            RectInt roomArea = node.NodeArea;
            roomArea.width = width;
            roomArea.height = height;
            node.SetArea(ref roomArea);
            
            // RoomID is incremented for each placed room and is not reset in this class, so the
            // numbering continues across stages.
            GameObject go = new GameObject($"Room {DDRoom.RoomID++}");
            // The GameObject sits at the room's centre: for the 6 by 5 room at (10, 4) that is
            // (13, 6.5, 0).
            Vector3 position = new Vector3(
                node.NodeArea.x + (node.NodeArea.width * 0.5f),
                node.NodeArea.y + (node.NodeArea.height * 0.5f),
                0f
            );
            go.transform.position = position;

            DDRoom room = go.AddComponent<DDRoom>();
            // The room and its node reference each other, and registering the room lets the later
            // passes in GenerateDungeon reach it.
            room.InitializeRoom(node.NodeArea, node);
            node.SetRoom(room);
            RoomsRegistered.Add(room);
        }

        public void SetTypeOfAllRooms()
        {
            bool spawnNotFound = true;
            bool bossNotFound = true;

            // A coin flip picks the scan direction, so the boss and spawn rooms are not always
            // taken from the same end of the list.
            bool leftToRight = RandomService.Chance(0.5f);
            // On an empty list both directions give start equal to end, so the loop does not run
            // and neither flag clears.
            int start = leftToRight ? 0 : RoomsRegistered.Count - 1;
            int end = leftToRight ? RoomsRegistered.Count : -1;
            int step = leftToRight ? 1 : -1;

            for (int i = start; i != end; i += step)
            {
                DDRoom room = RoomsRegistered[i];
    
                // The first room with exactly one link becomes the boss, the first other room
                // becomes the spawn, and every room after that is standard. Scanning A (2 links),
                // B (1 link), C (1 link) makes A the spawn, B the boss and C standard. If no room
                // has exactly one link, there is no boss.
                if (bossNotFound && room.LinksCount == 1)
                {
                    room.SetRoomType(ERoomType.Boss);
                    bossNotFound = false;
                }
                else if (spawnNotFound)
                {
                    room.SetRoomType(ERoomType.Spawn);
                    spawnNotFound = false;
                }
                else
                {
                    room.SetRoomType(ERoomType.Standard);
                }
            }
            // Reports whether each special room was assigned.
            Debug.Log($"Boss room created: {!bossNotFound}, Spawn room created: {!spawnNotFound}");
        }

        public async UniTask GenerateDungeon(Vector2Int GridSize)
        {            
            // Clears the previous stage's rooms and player before anything new is placed.
            OnDungeonGenerate();
            
            // The dungeon rectangle starts at the grid origin truncated to integers and spans
            // GridSize cells.
            RectInt dungeon = new RectInt((int)(Grid.OriginPosition.x), (int)(Grid.OriginPosition.y), GridSize.x, GridSize.y);
                        
            DDBSPNode root = new DDBSPNode(this, dungeon);
            
            await root.Split();
            
            root.ConnectSisters();

            // Typing reads LinksCount, so it comes after the split and ConnectSisters.
            SetTypeOfAllRooms();
            
            foreach (DDRoom room in RoomsRegistered)
            {
                 room.OnConstructRoom();
            }
            
            foreach (DDRoom room in RoomsRegistered)
            {
                // Doors are linked in a second pass, after every room has been constructed.
                room.LinkDoors();
            }
            Player?.UpdateStageHUD(CurrentStage);
            // Every room except the spawn room is deactivated; if no spawn room was assigned, all
            // rooms end up inactive.
            foreach (DDRoom room in RoomsRegistered.Where(Room => Room.Type != ERoomType.Spawn))
            {
                room.gameObject.SetActive(false);
            }
            
            // Every room gets the finish call, including the ones just deactivated.
            foreach (DDRoom room in RoomsRegistered)
            {
                room.OnDungeonGenerationFinished();
            }
        }

        public void OnDungeonGenerate()
        {
            if (RoomsRegistered != null)
            {
                foreach (DDRoom room in RoomsRegistered)
                { 
                    // The Unity null check skips rooms whose GameObject is already destroyed;
                    // Destroy itself only takes effect at the end of the frame.
                    if (room) 
                        Destroy(room.gameObject);
                }
                RoomsRegistered.Clear();
            }
            else
                RoomsRegistered = new List<DDRoom>();

            if (Player)
                Destroy(Player.gameObject);
            
            if (!GridCamera)
            {
                // The camera is looked up once among the grid generator's children and cached for
                // later stages.
                GridCamera = GridGenerator.gameObject.GetComponentInChildren<GridCamera>();
                if (!GridCamera)
                {
                    Debug.LogError("No GridCamera found, be sure have grid camera attach to the grid generator (BSP/PGG)");
                    // Without a camera this only logs an error and returns, and GenerateDungeon
                    // still carries on building the stage.
                    return;
                }
            }
            
            GridCamera.OnDungeonGenerate(this);
        }
    }
}
