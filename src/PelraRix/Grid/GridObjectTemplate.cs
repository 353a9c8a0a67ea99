using UnityEngine;

namespace PelraRix.Grid
{
    /// <summary>
    /// What a generator places on a cell, such as a room floor or a corridor.
    /// </summary>
    [CreateAssetMenu(menuName = "Grid/GridObjectTemplate")]
    public class GridObjectTemplate : ScriptableObject
    {
    }
}
