// Stand-in for Unity's UnityEngine.UI package: the RectMask2D that clips the HUD's bars.
namespace UnityEngine.UI
{
    public class RectMask2D : Behaviour
    {
        public Vector4 padding;
        // Set in the prefab: the bar's full size.
        public Rect canvasRect;
    }
}
