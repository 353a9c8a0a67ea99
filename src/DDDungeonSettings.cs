/*
 * Project-wide dungeon configuration asset. It holds fixed tile geometry as static values, and
 * serialized sprites per tile type, per-stage dungeon sizes, spawn prefabs and balancing numbers.
 * Code reads it through the lazily loaded Instance or through a held reference, mainly for tile
 * sprites and stage sizes.
 */
using System;
using System.Collections.Generic;
using AYellowpaper.SerializedCollections;
using UnityEngine;

[CreateAssetMenu(fileName = "DDDungeonSettings", menuName = "Scriptable Objects/DDDungeonSettings")]
public class DDDungeonSettings : ScriptableObject
{
    [HeaderAttribute("Tiles Settings")] public static readonly Vector2Int TileSize = new Vector2Int(1, 1);
    /// <summary>
    /// Derived from TileSize, so with 1 by 1 tiles this is (0.5, 0.5), the offset from a cell
    /// corner to its centre.
    /// </summary>
    public static readonly Vector2 TileHalfSize = new Vector2(TileSize.x * 0.5f, TileSize.y * 0.5f);
    /// <summary>
    /// Used as the z of every placed tile.
    /// </summary>
    public static readonly int TileZLevel = 1;

    [HeaderAttribute("Tiles Sprites")] [SerializeField]
    private SerializedDictionary<ERoomTileType, Sprite> TileSprites = new SerializedDictionary<ERoomTileType, Sprite>();

    [Header("Dungeon Settings")] [SerializeField]
    private List<Vector2Int> DungeonStageSize;

    [SerializeField] public int StartStage = 1;
    [SerializeField] public int LastStage = 3;
    [SerializeField] public List<GameObject> EnemyPrefabs = new List<GameObject>();
    [SerializeField] public List<GameObject> ItemPrefabs = new List<GameObject>();

    [SerializeField] public int MaxEnemiesPerRoom = 4;

    [SerializeField] [Range(0f, 1f)] public float ItemSpawnChance = 0.5f;

    [Header("Combat Balancing")]
    [SerializeField, Range(0f, 2f)] public float EnemyHealthStageGrowth = 0.25f;
    [SerializeField, Range(1f, 10f)] public float BossHealthMultiplier = 3f;
    
    

    [SerializeField] public Sprite FallbackSprite;

    static DDDungeonSettings _instance;

    public static DDDungeonSettings Instance
    {
        get
        {
            // Loads from Resources on first access. If the asset is missing, the error is logged,
            // null is returned and the load is tried again on the next access.
            if (_instance == null)
            {
                _instance = Resources.Load<DDDungeonSettings>("DDDungeonSettings");
                if (_instance == null)
                {
                    Debug.LogError(
                        "DDDungeonSettings not found in Resources! Make sure it exists at: Assets/Resources/DDDungeonSettings.asset");
                }
            }

            return _instance;
        }
    }


    public Sprite GetSpriteOfTile(ERoomTileType tileType)
    {
        // A tile type absent from the dictionary returns null; FallbackSprite only replaces an
        // entry that exists but holds no sprite.
        if (TileSprites.TryGetValue(tileType, out var sprite))
        {
            if (!sprite)
            {
                sprite = FallbackSprite;
            }
        }

        return sprite;
    }

    public Vector2Int GetDungeonStageSize(int InStage)
    {
        // Stage indexes the list from zero; any stage at or past its count gets a 24 by 24 size.
        if (InStage < DungeonStageSize.Count)
        {
            return DungeonStageSize[InStage];
        }

        Debug.LogWarning("Unknown dungeon stage size, fallback to default size.");
        return new Vector2Int(24, 24);
    }
}
