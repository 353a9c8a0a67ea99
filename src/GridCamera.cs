using UnityEngine;
using PelraRix.Grid;

// Handle moving camera in scene to match the size and direction of dungeon.
public class GridCamera : MonoBehaviour
{
    // Adjust position and orientation according to the dungeon that was generated. 
    public void OnDungeonGenerate(DD.DeepDarkness_BSP InBSP)
    {
        BaseGridGenerator gridGenerator = InBSP.GridGenerator;
        Vector2Int dungeonSize = DDDungeonSettings.Instance.GetDungeonStageSize(InBSP.CurrentStage);
        
        // Integer division truncates, so an odd size such as 15 gives 7 and the camera sits half a
        // cell left of center.
        int halfSizeX = dungeonSize.x / 2;
        int halfSizeY = dungeonSize.y / 2;
        
        Vector3 origin = gridGenerator.transform.position;
        Vector3 newPosition = gameObject.transform.position;
        newPosition.x = origin.x + halfSizeX;
        newPosition.y = origin.y + halfSizeY;
        // Placed 5 units back from the grid plane so the grid stays in front of the camera.
        newPosition.z = origin.z - 5;

        gameObject.transform.position = newPosition;
        gameObject.transform.rotation = gridGenerator.transform.rotation;
        
        // Orthographic size is half the view height, but here it comes from the width; non-square
        // dungeons may be cropped vertically.
        GetComponent<Camera>().orthographicSize = halfSizeX;
    }
}
