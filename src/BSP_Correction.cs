/*
 * Builds a level layout as a binary space partition over the whole grid. ApplyGeneration creates a
 * root Node covering the grid, records it in Tree, spawns the Test prefab above the root's room,
 * then calls ConnectSisters on the root. Each Node receives this asset and the shared
 * RandomService, so the split and size settings declared here are reachable from it. Two debug
 * helpers draw the grid and rectangles as timed lines in the scene view.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Components.ProceduralGeneration;
using Cysharp.Threading.Tasks;
using UnityEngine;

[CreateAssetMenu(menuName = "Procedural Generation Method/BSP_Correction")]
public class BSP_Correction : ProceduralGenerationMethod
{
    
    /// <summary>
    /// Nothing in this class reads these settings; Node gets them through the reference passed in
    /// ApplyGeneration.
    /// </summary>
    [Header("Split Parameters")]
    [Range(0f, 1f)] public float HorizontalSplitChance =0.5f;
    public Vector2 SplitRatio = new Vector2(0.3f,0.7f);
    public int MaxSplitAttempt = 5 ;
    
    [Header("Leafs Parameters")]
    public Vector2Int LeafMinSize = new Vector2Int(8, 8);
    public Vector2Int RoomMaxSize = new Vector2Int(7, 7);
     public Vector2Int RoomMinSize = new Vector2Int(5,5);

    public GameObject Test; 
     
    
    [Header("test sprite")]
    public Sprite TestSpriteTop;
    public Sprite TestSpriteBottom;
    public Sprite TestSpriteLeft;
    public Sprite TestSpriteRight;

    [Header("Debug")]
    public List<Node> Tree;
    [SerializeField]
    public bool bDebugLeaf;
    [SerializeField] private bool bDebugDrawGrid;
    
    protected override async UniTask ApplyGeneration(CancellationToken cancellationToken)
    {
         // Tree is replaced on every generation, so nodes from an earlier run are dropped.
         Tree = new List<Node>();
         // Debug
         if(bDebugDrawGrid) DebugDrawGrid();
        
        // The area starts at 0,0 in grid cells rather than at Grid.OriginPosition; a 20 by 30 grid
        // gives x 0..20 and y 0..30.
        RectInt TotalArea = new RectInt(0, 0, Grid.Width, Grid.Lenght);
        Node root = new Node(RandomService, this, TotalArea);
        Tree.Add(root);
        // The room's x and y map to world x and z, with the prefab raised to height 10.
        Instantiate(Test, new Vector3(root._room.x, 10, root._room.y), default(Quaternion));
        root.ConnectSisters();
    }

    void DebugDrawGrid()
        {
            // A height of -1 puts the lines just under ground level. Both loops run to Width and
            // Lenght inclusive, so a 10 wide grid gets 11 vertical lines and both borders are
            // drawn.
            float gridY = -1f;
            Color gridColor = new Color(0.15f, 0.15f, 0.15f, 0.5f);
            // The very long duration keeps the lines visible for the rest of the session.
            float gridDuration = 999999f;
            
            // Ligne verticale
            for (int displayX = 0; displayX <= Grid.Width; displayX++)
            {
                // On ajoute les decals pour qu'elles suivent les positions de la Grid
                Vector3 start = new Vector3(displayX + Grid.OriginPosition.x, gridY, Grid.OriginPosition.z);
                Vector3 end = new Vector3(displayX + Grid.OriginPosition.x, gridY, Grid.Lenght + Grid.OriginPosition.z);
                Debug.DrawLine(start, end, gridColor, gridDuration);
            }

            // Ligne horizontale
            for (int displayY = 0; displayY <= Grid.Lenght; displayY++)
            {
                Vector3 start = new Vector3(Grid.OriginPosition.x, gridY, displayY + Grid.OriginPosition.z);
                Vector3 end = new Vector3(Grid.Width + Grid.OriginPosition.x, gridY, displayY + Grid.OriginPosition.z);
                Debug.DrawLine(start, end, gridColor, gridDuration);
            }
        }

    public void DebugDrawRect(RectInt area, Color color, float duration, float yLevel = 0f)
    {
        // Returns early unless leaf debugging is on, so callers can call this unconditionally.
        if (!bDebugLeaf)
            return;
        
        // Area x maps to world x and area y to world z. The four corners are joined in order to
        // close the outline.
        Vector3 BottomLeft = new Vector3(area.xMin, yLevel, area.yMin);
        Vector3 BottomRight = new Vector3(area.xMax, yLevel, area.yMin);
        Vector3 TopRight = new Vector3(area.xMax, yLevel, area.yMax);
        Vector3 TopLeft = new Vector3(area.xMin, yLevel, area.yMax);

        Debug.DrawLine(BottomLeft, BottomRight, color, duration);
        Debug.DrawLine(BottomRight, TopRight, color, duration);
        Debug.DrawLine(TopRight, TopLeft, color, duration);
        Debug.DrawLine(TopLeft, BottomLeft, color, duration);
    }
}
