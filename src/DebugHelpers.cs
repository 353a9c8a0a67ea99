/*
 * Offers two debugging aids. One logs the value a Unity object holds in its private m_CachedPtr
 * field, which it reads by reflection. The other spawns a yellow world-space TextMeshPro label
 * that destroys itself after a delay.
 */
using TMPro;
using UnityEngine;

// Object functions only for debugging.
public static class DebugHelpers
{
    public static void LogPtr(Object obj, string label = null)
    {
        // Unity's overloaded == also treats destroyed objects as null, so those are reported here
        // instead of reaching reflection.
        if (obj == null) {
            Debug.Log($"{label ?? "Object"} is null");
            return;
        }

        // XRef: https://discussions.unity.com/t/how-to-get-the-reference-to-the-actual-unity-object-via-the-pointer/1310399
        var field = typeof(Object).GetField("m_CachedPtr", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var ptr = (System.IntPtr)field.GetValue(obj);
        // The label falls back to the object's name, and the value is printed as uppercase hex,
        // e.g. 0x1A2B.
        Debug.Log($"{label ?? obj.name} cachedPtr = 0x{ptr.ToString("X")}");
    }
    
    // Add floating text to world space that fades out over time.
    public static GameObject AddFlotatingDebugText(string text, Vector3 worldPosition, float duration = 2f)
    {
        var go = new GameObject("DebugText2D");
        go.transform.position = worldPosition;

        var tmp = go.AddComponent<TextMeshPro>();
        tmp.text = text;
        tmp.fontSize = 50;
        tmp.color = Color.yellow;
        tmp.alignment = TextAlignmentOptions.Center;

        tmp.sortingOrder = 999;

        // Font size 50 at a scale of 0.1 keeps the text small in world units.
        go.transform.localScale = Vector3.one * 0.1f;
        
        // Destruction is scheduled at creation, so the caller need not clean up, and the returned
        // object becomes invalid after duration seconds.
        Object.Destroy(go, duration);
        return go;
    }
}
