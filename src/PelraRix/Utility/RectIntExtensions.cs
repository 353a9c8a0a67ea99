using UnityEngine;

namespace PelraRix.Utility
{
    public static class RectIntExtensions
    {
        // Integer centre, rounded down.
        public static Vector2Int GetCenter(this RectInt InRect) => new Vector2Int(InRect.x + InRect.width / 2, InRect.y + InRect.height / 2);

        public static Vector2 GetFloatCenter(this RectInt InRect) => InRect.center;
    }
}
