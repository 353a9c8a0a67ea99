// The start: does Unity's part and no more. It builds what the main scene holds, runs frames, and
// reads commands from standard input: an IA_Player action held for some frames, with a value when
// it takes one (x,y for Move, a signed number for an axis), and "show" to see the screen before
// the release ("Move 1,0 30", "Attack 10", "ToggleMap 5 show", "UnlockRoom", "ForceUpdateHealth
// -1"); "wait N"; "show"; "quit".
using System;
using System.Globalization;
using System.Linq;
using Components.ProceduralGeneration;
using DeepDarknessGame.Scripts.Quest;
using PelraRix.Grid;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

var generatorObject = new GameObject("GridGenerator");
var generator = generatorObject.AddComponent<BaseGridGenerator>();
generator.GenerationMethod = Resources.Load<ProceduralGenerationMethod>(args.Length > 0 ? args[0] : "DeepDarkness_BSP");
if (args.Length > 1) generator.Seed = int.Parse(args[1]);

var gridCameraObject = new GameObject("GridCamera");
gridCameraObject.transform.SetParent(generatorObject.transform);
gridCameraObject.AddComponent<Camera>().enabled = false;
gridCameraObject.AddComponent<GridCamera>();

var questObject = new GameObject("Quest");
questObject.AddComponent<Quest>().questText = questObject.AddComponent<TextMeshProUGUI>();

EngineLoop.Step();
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    switch (words[0])
    {
        case "quit": return;
        case "show": Show(); break;
        case "wait": EngineLoop.Run(int.Parse(words[1])); break;
        default:
            object value = 1f;
            int next = 1;
            if (words.Length > 1 && (words[1].Contains(',') || words[1][0] == '-' || words[1][0] == '+'))
            {
                float[] numbers = words[1].Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
                value = numbers.Length == 2 ? new Vector2(numbers[0], numbers[1]) : numbers[0];
                next = 2;
            }
            InputAction.Press(words[0], value);
            EngineLoop.Run(words.Length > next && words[next] != "show" ? int.Parse(words[next]) : 1);
            if (words.Last() == "show") Show();
            InputAction.Release(words[0]);
            break;
    }
}

void Show()
{
    if (generator.GenerationMethod is BSP_Correction)
    {
        // The grid's cells, top row first: R a room, C a corridor.
        for (int y = generator.Grid.Lenght - 1; y >= 0; y--)
        {
            var row = new char[generator.Grid.Width];
            for (int x = 0; x < row.Length; x++)
            {
                generator.Grid.TryGetCellByCoordinates(x, y, out Cell cell);
                row[x] = cell.GridObject == null ? '.' : cell.GridObject.name[0];
            }
            Console.WriteLine(new string(row));
        }
    }

    // What the enabled camera sees: each active sprite is one character, the nearest on top.
    Camera camera = UnityEngine.Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled);
    if (camera != null)
    {
        int size = Mathf.RoundToInt(camera.orthographicSize * 2);
        // Tiles sit between whole units: the top edge goes up to one, so a sprite lands on the tile under its centre.
        float left = camera.transform.position.x - size / 2f, top = (float)Math.Ceiling(camera.transform.position.y + size / 2f);
        var screen = new char[size, size];
        var depth = new float[size, size];
        foreach (var renderer in UnityEngine.Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None).Where(r => r.sprite))
        {
            Vector3 position = renderer.transform.position;
            int column = (int)Math.Floor(position.x - left), row = (int)Math.Floor(top - position.y);
            if (column < 0 || row < 0 || column >= size || row >= size) continue;
            if (screen[row, column] != 0 && depth[row, column] <= position.z) continue;
            screen[row, column] = Glyph(renderer.sprite.name);
            depth[row, column] = position.z;
        }
        for (int row = 0; row < size; row++)
            Console.WriteLine(string.Concat(Enumerable.Range(0, size).Select(column => screen[row, column] == 0 ? ' ' : screen[row, column])));
    }

    // The HUD's and the quest's texts, and the bars.
    foreach (var text in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None).Where(t => !string.IsNullOrEmpty(t.text)))
        Console.WriteLine($"{text.name}: {text.text}");
    foreach (var bar in UnityEngine.Object.FindObjectsByType<RectMask2D>(FindObjectsSortMode.None))
    {
        int filled = Mathf.RoundToInt(20 * (1 - bar.padding.z / bar.canvasRect.width));
        Console.WriteLine($"{bar.name}: [{new string('#', filled)}{new string('-', 20 - filled)}]");
    }
}

static char Glyph(string sprite) => sprite switch
{
    "Floor" => '.',
    "Door" => 'D',
    "LockedTrapdoor" => 'x',
    "UnlockedTrapdoor" => 'O',
    "Player" => '@',
    "Boss" => 'B',
    "Squelette" => 'k',
    _ when sprite.Contains("Wall") || sprite.StartsWith("Top") || sprite.StartsWith("Bottom") => '#',
    _ => char.ToLower(sprite[0])
};
