/*
 * A pickup on a trigger collider: when a Player-tagged collider enters, it raises the
 * item-collected event with its item and a quantity of at least 1, then destroys itself.
 */
using System.Linq;
using UnityEngine;
using DeepDarknessGame.Systems;
using DeepDarknessGame.Scripts.Items;
using Cysharp.Threading.Tasks;


namespace DeepDarknessGame.Scripts.Items
{
    [RequireComponent(typeof(Collider2D))]
    public class ItemPickup : MonoBehaviour
    {
        [SerializeField] private Item item;
        [SerializeField] private int quantity = 1;

        public void Setup(Item newItem, int qty)
        {
            item = newItem;
            quantity = Mathf.Max(1, qty);
        }

        /// <summary>
        /// Reset runs in the editor when the component is added or reset, so the trigger flag is
        /// set there and not at runtime.
        /// </summary>
        private void Reset()
        {
            var col = GetComponent<Collider2D>();
            if (col) col.isTrigger = true;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!other.CompareTag("Player")) return;

            if (item == null)
            {
                Debug.LogWarning($"[ItemPickup] Aucun Item assigné sur {name}");
                // Without an item the pickup stays in place and warns again on each entry.
                return;
            }
            else
            {
                GameEvents.RaiseItemCollected(item, Mathf.Max(1, quantity));
            }
            Destroy(gameObject);
        }
    }
}
