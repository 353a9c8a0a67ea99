using PelraRix.Grid;
using PelraRix.ScriptableObjectDatabase;
using PelraRix.Utility;
using PelraRix.Utility.RandomService;
using UnityEngine;

/// <summary>
/// One node of BSP_Correction's split tree. A leaf gets a room on the grid; an inner node keeps
/// its first child's room, so corridors can join its two subtrees.
/// </summary>
public class Node : BSP_Node
{
    public RectInt _room;

    private readonly RandomService MyRandomService;
    private readonly BSP_Correction MyBSP;

    public Node(RandomService InRandomService, BSP_Correction InBSP, RectInt InArea) : this(InRandomService, InBSP, null, InArea, 0)
    {
    }

    private Node(RandomService InRandomService, BSP_Correction InBSP, Node InParent, RectInt InArea, int InDepth)
    {
        MyRandomService = InRandomService;
        MyBSP = InBSP;
        FillNode(InParent, InArea, InDepth);

        if (TrySplit())
            _room = ((Node)MyChildren[0])._room;
        else
            PlaceRoom();
    }

    private bool TrySplit()
    {
        for (int attempt = 0; attempt < MyBSP.MaxSplitAttempt; attempt++)
        {
            // As in DDBSPNode, a horizontal split cuts the width.
            bool bSplitHorizontally = MyRandomService.Chance(MyBSP.HorizontalSplitChance);
            float splitRatio = MyRandomService.Range(MyBSP.SplitRatio.x, MyBSP.SplitRatio.y);

            RectInt firstSplit, secondSplit;
            if (bSplitHorizontally)
            {
                int splitPosX = Mathf.RoundToInt(MyArea.width * splitRatio);
                firstSplit = new RectInt(MyArea.xMin, MyArea.yMin, splitPosX, MyArea.height);
                secondSplit = new RectInt(MyArea.xMin + splitPosX, MyArea.yMin, MyArea.width - splitPosX, MyArea.height);
            }
            else
            {
                int splitPosY = Mathf.RoundToInt(MyArea.height * splitRatio);
                firstSplit = new RectInt(MyArea.xMin, MyArea.yMin, MyArea.width, splitPosY);
                secondSplit = new RectInt(MyArea.xMin, MyArea.yMin + splitPosY, MyArea.width, MyArea.height - splitPosY);
            }

            if (!IsLeafSizeValid(firstSplit) || !IsLeafSizeValid(secondSplit))
                continue;

            MyChildren[0] = new Node(MyRandomService, MyBSP, this, firstSplit, MyDepth + 1);
            MyChildren[1] = new Node(MyRandomService, MyBSP, this, secondSplit, MyDepth + 1);
            return true;
        }

        return false;
    }

    private bool IsLeafSizeValid(RectInt InArea)
    {
        return InArea.width >= MyBSP.LeafMinSize.x && InArea.height >= MyBSP.LeafMinSize.y;
    }

    private void PlaceRoom()
    {
        // Range excludes its max, hence + 1; the room never outgrows its leaf.
        int width = MyRandomService.Range(MyBSP.RoomMinSize.x, Mathf.Min(MyBSP.RoomMaxSize.x, MyArea.width) + 1);
        int height = MyRandomService.Range(MyBSP.RoomMinSize.y, Mathf.Min(MyBSP.RoomMaxSize.y, MyArea.height) + 1);
        int x = MyRandomService.Range(MyArea.xMin, MyArea.xMax - width + 1);
        int y = MyRandomService.Range(MyArea.yMin, MyArea.yMax - height + 1);
        _room = new RectInt(x, y, width, height);
        bHasRoom = true;

        GridObjectTemplate template = ScriptableObjectDatabase.GetScriptableObject<GridObjectTemplate>("Room");
        for (int cellX = _room.xMin; cellX < _room.xMax; cellX++)
        {
            for (int cellY = _room.yMin; cellY < _room.yMax; cellY++)
            {
                if (MyBSP.GridGenerator.Grid.TryGetCellByCoordinates(cellX, cellY, out Cell cell))
                    MyBSP.GridGenerator.AddGridObjectToCell(cell, template, true);
            }
        }

        MyBSP.DebugDrawRect(_room, Color.green, 999999f);
    }

    /// <summary>
    /// Joins the rooms of the two children with an L-shaped corridor, then does the same below.
    /// </summary>
    public void ConnectSisters()
    {
        if (MyChildren[0] == null || MyChildren[1] == null)
            return;

        Node first = (Node)MyChildren[0];
        Node second = (Node)MyChildren[1];
        Vector2Int from = first._room.GetCenter();
        Vector2Int to = second._room.GetCenter();

        GridObjectTemplate template = ScriptableObjectDatabase.GetScriptableObject<GridObjectTemplate>("Corridor");
        for (int x = Mathf.Min(from.x, to.x); x <= Mathf.Max(from.x, to.x); x++)
            AddCorridorCell(x, from.y, template);
        for (int y = Mathf.Min(from.y, to.y); y <= Mathf.Max(from.y, to.y); y++)
            AddCorridorCell(to.x, y, template);

        first.ConnectSisters();
        second.ConnectSisters();
    }

    private void AddCorridorCell(int x, int y, GridObjectTemplate InTemplate)
    {
        // Rooms are kept: a corridor only fills empty cells.
        if (MyBSP.GridGenerator.Grid.TryGetCellByCoordinates(x, y, out Cell cell))
            MyBSP.GridGenerator.AddGridObjectToCell(cell, InTemplate, false);
    }
}
