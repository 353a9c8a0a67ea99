/*
 * A random quest that asks the player either to kill enemies or to collect items, and checks
 * itself against gameplay events. While enabled it listens to the item-collected and enemy-killed
 * events. Each matching event raises currentProgress, up to quantity, and refreshes the text. On
 * completion it can schedule NextQuestRoutine, which waits nextQuestDelaySeconds and calls
 * Regenerate to draw a fresh quest. _nextScheduled keeps that chain single and lets OnEnable
 * restart it after a disable.
 */
using System.Collections;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using Components.ProceduralGeneration;
using DeepDarknessGame.Systems;
using TMPro;


namespace DeepDarknessGame.Scripts.Quest
{
    public class Quest : MonoBehaviour
    {
        [Header("Quantité aléatoire")]
        [SerializeField] private int minQuantity = 1;
        [SerializeField] private int maxQuantity = 10;

        [SerializeField]
        private QuestAction action;
        [SerializeField]
        private QuestItem item;
        [SerializeField]
        private QuestEnemy enemy;
        [SerializeField]
        private int quantity;

        [Header("UI (assignez un TextMeshProUGUI dans votre Canvas)")]
        [SerializeField]
        public TextMeshProUGUI questText;

        [Header("Progression")]
        [SerializeField] private int currentProgress;
        [SerializeField] private bool completed;

        [Header("Enchaînement automatique")]
        [SerializeField] private bool autoGenerateNextOnComplete = true;
        [SerializeField, Min(0f)] private float nextQuestDelaySeconds = 0.75f;

        /// <summary>
        /// True from completion until Regenerate runs, so one completion schedules only one next
        /// quest.
        /// </summary>
        private bool _nextScheduled;

        void OnEnable()
        {
            // S'abonner aux événements de gameplay pour auto-valider
            GameEvents.ItemCollected += OnItemCollected;
            GameEvents.EnemyKilled += OnEnemyKilled;
            // A chain to the next quest stopped by OnDisable starts again.
            if (_nextScheduled) StartCoroutine(NextQuestRoutine());
        }

        void OnDisable()
        {
            GameEvents.ItemCollected -= OnItemCollected;
            GameEvents.EnemyKilled -= OnEnemyKilled;
            // Also stopped when only this component is disabled, so OnEnable never runs two chains.
            StopAllCoroutines();
        }

        void Start()
        {
            // The first quest is drawn when the component starts; later quests come from
            // Regenerate.
            GenerateRandomQuest();
            // Repartir de zéro
            currentProgress = 0;
            completed = false;
            UpdateUI();
        }

        [ContextMenu("Régénérer la quête")]
        public void Regenerate()
        {
            GenerateRandomQuest();
            currentProgress = 0;
            completed = false;
            _nextScheduled = false;
            UpdateUI();
        }

        private void GenerateRandomQuest()
        {
            // Bad inspector values are corrected in place: min is raised to at least 1 and max to
            // at least min, so min 4 with max 2 becomes 4 and 4.
            if (minQuantity < 1) minQuantity = 1;
            if (maxQuantity < minQuantity) maxQuantity = minQuantity;

            int actionsCount = Enum.GetValues(typeof(QuestAction)).Length;
            // Integer Random.Range excludes its upper bound, so the index runs from 0 to count - 1
            // and is cast directly to QuestAction.
            action = (QuestAction)UnityEngine.Random.Range(0, actionsCount);

            // Tuer draws an enemy; any other action draws an item, and the field that goes unused
            // keeps its previous value.
            if (action == QuestAction.Tuer)
            {
                int enemiesCount = Enum.GetValues(typeof(QuestEnemy)).Length;
                enemy = (QuestEnemy)UnityEngine.Random.Range(0, enemiesCount);
                // The + 1 makes maxQuantity reachable: with bounds 1 and 10 the quantity is 1 to
                // 10.
                quantity = UnityEngine.Random.Range(minQuantity, maxQuantity + 1);
            }
            else
            {
                int itemsCount = Enum.GetValues(typeof(QuestItem)).Length;
                item = (QuestItem)UnityEngine.Random.Range(0, itemsCount);
                quantity = UnityEngine.Random.Range(minQuantity, maxQuantity + 1);
            }
        }

        private void UpdateUI()
        {
            string text = BuildQuestText();

            if (questText != null)
            {
                // Écrit directement dans un TextMeshProUGUI du Canvas
                questText.text = text;
            }
            else
            {
                // Aucun composant UI assigné: log debug
                Debug.Log("[Quest] " + text);
            }
        }

        private string BuildQuestText()
        {
            // Shows "(Terminé)" once completed, otherwise the progress, such as "(3/5)".
            string status = completed ? " (Terminé)" : $" ({currentProgress}/{quantity})";
            switch (action)
            {
                case QuestAction.Recupérer:
                    {
                        string label = GetItemLabel(item, quantity);
                        return $"Récupérer {quantity} {label}" + status;
                    }
                case QuestAction.Tuer:
                    {
                        string label = GetEnemyLabel(enemy, quantity);
                        return $"Tuer {quantity} {label}" + status;
                    }
                default:
                    // Any action other than the two handled gives empty text.
                    return string.Empty;
            }
        }

        private static string GetItemLabel(QuestItem item, int qty)
        {
            // Pluriels simples français
            switch (item)
            {
                case QuestItem.Potion: return qty > 1 ? "cailloux" : "cailloux";
                case QuestItem.Os: return qty > 1 ? "Os" : "Os";
                // The plural form is used only when qty is above 1.
                case QuestItem.Clef: return qty > 1 ? "clefs" : "clef";
                case QuestItem.Piece: return qty > 1 ? "pièces" : "pièce";
                default: return item.ToString();
            }
        }

        private static string GetEnemyLabel(QuestEnemy enemy, int qty)
        {
            switch (enemy)
            {
                case QuestEnemy.Goblin: return qty > 1 ? "goblins" : "goblin";
                case QuestEnemy.Slime: return qty > 1 ? "slimes" : "slime";
                case QuestEnemy.Squelette: return qty > 1 ? "squelettes" : "squelette";
                case QuestEnemy.Fire: return qty > 1 ? "feux" : "feu";
                default: return enemy.ToString();
            }
        }

        // ====== Auto-validation par événements ======
        private void OnItemCollected(Item collectedItem, int qty)
        {
            // Once the quest is completed, further events are ignored until Regenerate clears the
            // flag.
            if (completed) return;
            if (action != QuestAction.Recupérer) return;

            if (MatchesQuestItem(collectedItem))
            {
                // Each collection counts at least 1, and progress never passes quantity: at 3 of
                // 5, collecting 4 gives 7, which is clamped to 5 and completes the quest.
                currentProgress = Mathf.Clamp(currentProgress + Mathf.Max(1, qty), 0, quantity);
                if (currentProgress >= quantity)
                {
                    CompleteCurrentQuest();
                }
                else
                {
                    UpdateUI();
                }
            }
        }

        private void OnEnemyKilled(Enemy killed)
        {
            if (completed) return;
            if (action != QuestAction.Tuer) return;

            if (MatchesQuestEnemy(killed))
            {
                // Each matching kill counts one.
                currentProgress = Mathf.Clamp(currentProgress + 1, 0, quantity);
                if (currentProgress >= quantity)
                {
                    CompleteCurrentQuest();
                }
                else
                {
                    UpdateUI();
                }
                
            }
        }

        private void CompleteCurrentQuest()
        {
            completed = true;
            UpdateUI();
            
            // A chain that is already scheduled is not started twice, even if completion runs
            // again before Regenerate.
            if (autoGenerateNextOnComplete && !_nextScheduled)
            {
                _nextScheduled = true;
                StartCoroutine(NextQuestRoutine());
            }
        }
        
        private IEnumerator NextQuestRoutine()
        {
            // With a delay of zero there is no yield, so Regenerate runs inside the StartCoroutine
            // call itself.
            if (nextQuestDelaySeconds > 0f)
                yield return new WaitForSeconds(nextQuestDelaySeconds);
            Regenerate();
        }

        private bool MatchesQuestItem(Item collected)
        {
            if (collected == null) return false;
            // Matching is a lower-cased substring test on the item's name; a null name matches
            // nothing.
            string n = (collected.itemName != null) ? collected.itemName.ToLower() : string.Empty;
            switch (item)
            {
                case QuestItem.Potion: return n.Contains("caillou");
                case QuestItem.Os: return n.Contains("os");
                case QuestItem.Clef: return n.Contains("clef") || n.Contains("clé");
                case QuestItem.Piece: return n.Contains("piece") || n.Contains("pièce");
                default: return false;
            }
        }

        private bool MatchesQuestEnemy(Enemy killed)
        {
            if (killed == null) return false;
            // The enemy's displayName is used when it is set, otherwise its asset name, and either
            // is lower-cased before the substring tests.
            string n = (!string.IsNullOrEmpty(killed.displayName)) ? killed.displayName.ToLower() : killed.name.ToLower();
            switch (enemy)
            {
                case QuestEnemy.Goblin: return n.Contains("goblin");
                case QuestEnemy.Slime: return n.Contains("slime");
                // Both French and English spellings are accepted.
                case QuestEnemy.Squelette: return n.Contains("squelette") || n.Contains("skeleton");
                case QuestEnemy.Fire: return n.Contains("fire") || n.Contains("feu");
                default: return false;
            }
        }
    }
}
