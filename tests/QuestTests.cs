/*
 * Reads the quest text with regular expressions. The text holds a verb, Tuer or Récupérer, then a
 * quantity, a target label and progress in brackets. The tests satisfy a quest by spawning targets
 * on the player while Attack is held. They check progress, completion with Terminé, the follow-up
 * quest, that only matching pickups count, and that progress caps at the quantity.
 */
using System.Linq;
using System.Text.RegularExpressions;
using DeepDarknessGame.Scripts.Items;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Job 8: the quest follows kills and pickups.
public class QuestTests : Game
{
    /// <summary>
    /// Maps a quest target word to a prefab name by prefix, so a word that begins with a label,
    /// such as a plural, still matches.
    /// </summary>
    static readonly (string label, string prefab)[] Targets =
    {
        ("goblin", "Goblin"), ("slime", "Slime"), ("squelette", "Squelette"), ("feu", "Fire"),
        ("cailloux", "Caillou"), ("Os", "Os"), ("clef", "Clef"), ("pièce", "Piece")
    };

    string QuestText => Quest.questText.text;

    // Puts the quest's targets on the player: items are picked up, enemies die under the attack.
    void Fulfil(int count, string otherPrefab = null)
    {
        // Group 3 is the target word; when otherPrefab is given, the text is not used to choose
        // the prefab.
        Match quest = Regex.Match(QuestText, @"^(Tuer|Récupérer) (\d+) (\S+)");
        string prefab = otherPrefab ?? Targets.First(t => quest.Groups[3].Value.StartsWith(t.label)).prefab;
        var targets = Enumerable.Range(0, count)
            .Select(_ => Object.Instantiate(Resources.Load<GameObject>("Prefabs/" + prefab), Player.transform.position, Quaternion.identity)).ToList();
        InputAction.Press("Attack", 1f);
        // Steps up to 100 frames until every spawned target has been destroyed by the attack or
        // picked up.
        for (int frame = 0; frame < 100 && targets.Any(t => t); frame++) EngineLoop.Step();
        InputAction.Release("Attack");
    }

    /// <summary>
    /// Quantity is the first number after the verb.
    /// </summary>
    int Quantity => int.Parse(Regex.Match(QuestText, @"^\S+ (\d+)").Groups[1].Value);

    [Fact]
    public void KillsAndPickupsCompleteTheQuestAndANewOneFollows()
    {
        Start();
        Assert.Matches(@"^(Tuer|Récupérer) \d+ .+ \(0/\d+\)$", QuestText);

        int quantity = Quantity;
        if (quantity > 1)
        {
            Fulfil(1);
            Assert.EndsWith($"(1/{quantity})", QuestText);
        }
        // For a quantity of 3, one target was given above and two more follow here; for 1, a
        // single target is given.
        Fulfil(quantity - (quantity > 1 ? 1 : 0));
        Assert.EndsWith("(Terminé)", QuestText);

        // Forty frames after completion, a new quest must show 0 out of its own quantity.
        EngineLoop.Run(40);
        Assert.EndsWith("(0/" + Quantity + ")", QuestText);
    }

    [Fact]
    public void OnlyMatchingPickupsCountAndProgressIsCappedAtTheQuantity()
    {
        Start();
        while (!QuestText.StartsWith("Récupérer") || Quantity < 2) Quest.Regenerate();
        int quantity = Quantity;
        // Picks a prefab that the quest text does not name.
        string other = QuestText.Contains("Os") ? "Clef" : "Os";

        Fulfil(1, other);
        Assert.EndsWith($"(0/{quantity})", QuestText);

        Match quest = Regex.Match(QuestText, @"^Récupérer \d+ (\S+)");
        string prefab = Targets.First(t => quest.Groups[1].Value.StartsWith(t.label)).prefab;
        GameObject pickup = Object.Instantiate(Resources.Load<GameObject>("Prefabs/" + prefab), Player.transform.position, Quaternion.identity);
        // One pickup worth quantity + 5 must complete the quest, with currentProgress held at the
        // quantity rather than quantity + 5.
        pickup.GetComponent<ItemPickup>().Setup(Resources.Load<Item>("Items/" + prefab), quantity + 5);
        EngineLoop.Run(2);
        Assert.EndsWith("(Terminé)", QuestText);
        Assert.Equal(quantity, Get<int>(Quest, "currentProgress"));
    }
}
