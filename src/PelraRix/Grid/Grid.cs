using UnityEngine;

namespace PelraRix.Grid
{
    /// <summary>
    /// A Width x Lenght grid of cells. It lies on world X and Z: cell (x, y) sits at
    /// OriginPosition + (x, 0, y).
    /// </summary>
    public class Grid
    {
        public int Width { get; }
        public int Lenght { get; }
        public Vector3 OriginPosition { get; }

        private readonly Cell[,] Cells;

        public Grid(int InWidth, int InLenght, Vector3 InOriginPosition)
        {
            Width = InWidth;
            Lenght = InLenght;
            OriginPosition = InOriginPosition;
            Cells = new Cell[Width, Lenght];
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Lenght; y++)
                {
                    Cells[x, y] = new Cell();
                }
            }
        }

        public bool TryGetCellByCoordinates(int x, int y, out Cell OutCell)
        {
            OutCell = null;
            if (x < 0 || y < 0 || x >= Width || y >= Lenght)
                return false;

            OutCell = Cells[x, y];
            return true;
        }
    }

    /// <summary>
    /// One cell of the grid and what stands on it.
    /// </summary>
    public class Cell
    {
        public GridObjectTemplate GridObject { get; internal set; }
    }
}
