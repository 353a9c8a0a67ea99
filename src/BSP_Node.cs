/*
 * Stores one partition node's parent, depth, area, two child slots and room flag; FillNode sets
 * parent, area and depth together.
 */
using UnityEngine;

public class BSP_Node
{
    public BSP_Node MyParent;
    
    /// <summary>
    /// Stays -1 until FillNode assigns a depth.
    /// </summary>
    public int MyDepth = -1;

    public RectInt MyArea;
    
    public BSP_Node[] MyChildren = new BSP_Node[2];

    public void FillNode(BSP_Node InParent, RectInt InArea, int InDepth)
    {
        MyParent = InParent;
        MyArea = InArea;
        MyDepth = InDepth;
    }

    public bool bHasRoom;
}
