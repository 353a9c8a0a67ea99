public enum ERoomType
{
    Unknown,
    Spawn,
    Boss,
    Standard
}

public enum ERoomState
{
    Unvisited,
    Locked,
    Visited
}

public enum ERoomTileType
{
    BottomLeft,
    BottomRight,
    TopLeft,
    TopRight,
    LeftWall,
    RightWall,
    BottomWall,
    TopWall,
    Floor,
    Door,
    LockedTrapdoor,
    UnlockedTrapdoor
}

public enum ERoomNeighborSide
{
    Right,
    Bottom,
    Left,
    Top
}
