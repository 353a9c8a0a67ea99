/*
 * Exercises three tools: BSP_Correction generation on the grid, SimpleSpawner and DebugHelpers.
 * Only the BSP tests use Start; the spawner and helper tests build their objects by hand and step
 * the engine. Grid checks use a flood fill over occupied cells and the leaves of the BSP tree, and
 * log output is read from the base class's Log writer.
 */
using System.Collections.Generic;
using System.Linq;
using DeepDarknessGame.Scripts.Enemies;
using DeepDarknessGame.Scripts.Items;
using DeepDarknessGame.Scripts.World;
using PelraRix.Grid;
using TMPro;
using UnityEngine;
using Xunit;

// Jobs 9 to 11: BSP_Correction, SimpleSpawner and DebugHelpers.
public class ToolTests : Game
{
    /// <summary>
    /// A node whose first child is null is a leaf; otherwise the function recurses into all of its
    /// children.
    /// </summary>
    static IEnumerable<Node> Leaves(Node node) =>
        node.MyChildren[0] == null ? new[] { node } : node.MyChildren.Cast<Node>().SelectMany(Leaves);

    [Fact]
    public void BSPCorrectionLaysJoinedRoomsOnTheGrid()
    {
        Start("BSP_Correction", 3);
        var bsp = (BSP_Correction)Generator.GenerationMethod;
        Grid grid = Generator.Grid;
        Node root = Assert.Single(bsp.Tree);

        // Every cell of every room is a Room; every room is reached from the first through rooms
        // and corridors.
        var reached = new HashSet<Vector2Int> { root._room.position };
        var queue = new Queue<Vector2Int>(reached);
        while (queue.Count > 0)
        {
            Vector2Int cell = queue.Dequeue();
            foreach (var next in new[] { new Vector2Int(cell.x + 1, cell.y), new Vector2Int(cell.x - 1, cell.y), new Vector2Int(cell.x, cell.y + 1), new Vector2Int(cell.x, cell.y - 1) })
                if (grid.TryGetCellByCoordinates(next.x, next.y, out Cell c) && c.GridObject != null && reached.Add(next)) queue.Enqueue(next);
        }
        foreach (Node leaf in Leaves(root))
        {
            // The corner cell of each leaf room must hold an object named Room.
            Assert.True(grid.TryGetCellByCoordinates(leaf._room.x, leaf._room.y, out Cell corner));
            Assert.Equal("Room", corner.GridObject.name);
            Assert.Contains(leaf._room.position, reached);
        }
        // At least one reached cell must hold a Corridor, so the rooms are joined through
        // corridors.
        Assert.Contains(reached, cell => grid.TryGetCellByCoordinates(cell.x, cell.y, out Cell c) && c.GridObject.name == "Corridor");

        // The Test clone sits at the root room's x, at height 10, with the room's y as z.
        Assert.Equal(new Vector3(root._room.x, 10, root._room.y), GameObject.Find("Test(Clone)").transform.position);
        int lines = Log.ToString().Split('\n').Count(l => l.StartsWith("DrawLine"));
        // Expects one DrawLine per grid line on each axis (width + 1 and length + 1) plus four per
        // leaf; a 10 by 8 grid with 3 leaves gives 11 + 9 + 12 = 32.
        Assert.Equal(grid.Width + 1 + grid.Lenght + 1 + 4 * Leaves(root).Count(), lines);
    }

    [Fact]
    public void BSPCorrectionLeavesAndRoomsKeepTheirSizes()
    {
        foreach (int seed in new[] { 1, 2, 3, 4 })
        {
            // Clears before each seed, since the loop starts four dungeons in one test.
            EngineLoop.Clear();
            Start("BSP_Correction", seed);
            var bsp = (BSP_Correction)Generator.GenerationMethod;
            foreach (Node leaf in Leaves(bsp.Tree[0]))
            {
                // Each leaf is at least LeafMinSize, and its room keeps within the room size
                // limits and inside the leaf's area.
                Assert.True(leaf.MyArea.width >= bsp.LeafMinSize.x && leaf.MyArea.height >= bsp.LeafMinSize.y);
                RectInt room = leaf._room;
                Assert.InRange(room.width, bsp.RoomMinSize.x, bsp.RoomMaxSize.x);
                Assert.InRange(room.height, bsp.RoomMinSize.y, bsp.RoomMaxSize.y);
                Assert.True(room.xMin >= leaf.MyArea.xMin && room.xMax <= leaf.MyArea.xMax && room.yMin >= leaf.MyArea.yMin && room.yMax <= leaf.MyArea.yMax);
            }
        }
    }

    [Fact]
    public void SimpleSpawnerSpawnsAtItsPointsOnStartAndFromItsMenus()
    {
        var spawnerObject = new GameObject("Spawner");
        var spawner = spawnerObject.AddComponent<SimpleSpawner>();
        var point = new GameObject("Point");
        point.transform.position = new Vector3(4f, 2f, 0f);
        spawner.spawnPoints.Add(point.transform);
        spawner.enemyPrefab = Resources.Load<GameObject>("Prefabs/Goblin");
        spawner.enemyData = Resources.Load<Enemy>("Enemies/Slime");
        spawner.enemyCount = 2;
        spawner.itemPrefab = Resources.Load<GameObject>("Prefabs/Os");
        spawner.itemData = Resources.Load<Item>("Items/Clef");
        spawner.itemCount = 3;
        // The quantity is set to 0, yet each pickup is expected to hold 1.
        spawner.itemQuantity = 0;
        // The first step runs the spawner's start: 2 enemies and 3 items appear at the single
        // point, and the enemies carry the Slime data even though their prefab is Goblin.
        EngineLoop.Step();

        var enemies = Object.FindObjectsByType<EnemyActor>(FindObjectsSortMode.None);
        Assert.Equal(2, enemies.Length);
        Assert.All(enemies, e => Assert.Same(spawner.enemyData, e.enemyData));
        var items = Object.FindObjectsByType<ItemPickup>(FindObjectsSortMode.None);
        Assert.Equal(3, items.Length);
        Assert.All(items, i => Assert.Same(spawner.itemData, Get<Item>(i, "item")));
        Assert.All(items, i => Assert.Equal(1, Get<int>(i, "quantity")));
        Assert.All(enemies.Select(e => e.transform.position).Concat(items.Select(i => i.transform.position)), p => Assert.Equal(point.transform.position, p));

        // With no points left, the menu methods must spawn 2 more enemies within 2 units of the
        // origin and 3 more items.
        spawner.spawnPoints.Clear();
        spawner.SpawnEnemiesContext();
        spawner.SpawnItemsContext();
        var around = Object.FindObjectsByType<EnemyActor>(FindObjectsSortMode.None).Where(e => e.transform.position != point.transform.position).ToList();
        Assert.Equal(2, around.Count);
        Assert.All(around, e => Assert.True(((Vector2)e.transform.position).magnitude <= 2f));
        Assert.Equal(6, Object.FindObjectsByType<ItemPickup>(FindObjectsSortMode.None).Length);
    }

    [Fact]
    public void DebugHelpersLogPointersAndShowTextForAWhile()
    {
        var target = new GameObject("Target");
        // Expects the object's name with a nonzero hex pointer; after the object is destroyed and
        // a frame passes, the call prints the given label followed by "is null".
        DebugHelpers.LogPtr(target);
        Object.Destroy(target);
        EngineLoop.Step();
        DebugHelpers.LogPtr(target, "Gone");
        string[] lines = Log.ToString().Split('\n');
        Assert.Matches("^Target cachedPtr = 0x[1-9A-F][0-9A-F]*$", lines[0].Trim());
        Assert.Equal("Gone is null", lines[1].Trim());

        // The floating text lasts 0.5 seconds: it is still present after 20 frames and gone after
        // 30.
        GameObject text = DebugHelpers.AddFlotatingDebugText("hit", new Vector3(1f, 2f, 0f), 0.5f);
        Assert.Equal("hit", text.GetComponent<TextMeshPro>().text);
        EngineLoop.Run(20);
        Assert.True(text);
        EngineLoop.Run(10);
        Assert.False(text);
    }
}
