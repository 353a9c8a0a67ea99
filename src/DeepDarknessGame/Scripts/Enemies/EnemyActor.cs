/*
 * Drives an enemy through its trigger collider. Each physics step it walks toward the target given
 * to SetTarget. While it overlaps a Player-tagged collider, it deals contact damage at most once
 * per attackInterval. TakeDamage lowers its health until Die raises the enemy-killed event, tells
 * ParentRoom and destroys the enemy.
 */
using System.Linq;
using UnityEngine;
using DeepDarknessGame.Scripts.Enemies;
using Components.ProceduralGeneration;
using DD;
using DeepDarknessGame.Systems;


namespace DeepDarknessGame.Scripts.Enemies
{
    [RequireComponent(typeof(Collider2D))]
    public class EnemyActor : MonoBehaviour
    {
        [Header("Données")]
        public Enemy enemyData;

        [Header("AI Settings")]
        [SerializeField] private float moveSpeed = 1.2f;
        [SerializeField] private float attackInterval = 1f;
        [SerializeField] private int contactDamage = 5;
        [SerializeField] private float stopDistance = 0.35f;
        /// <summary>
        /// Starting far in the past lets the first contact hit at once.
        /// </summary>
        private float lastAttackTime = -999f;

        [Header("Stats Runtime")]
        [SerializeField] private int currentHealth;

        /// <summary>
        /// Falls back to 1 when no data is assigned.
        /// </summary>
        public int MaxHealth => enemyData != null ? enemyData.health : 1;

        public DDRoom ParentRoom;

        private Transform target;

        private void Awake()
        {
            if (enemyData == null)
            {
                Debug.LogWarning($"[EnemyActor] Aucune donnée assignée sur {name}");
                currentHealth = 1;
            }
            else
            {
                // Data health of zero or less still gives 1, so the enemy starts alive.
                currentHealth = Mathf.Max(1, enemyData.health);
            }

            var col = GetComponent<Collider2D>();
            // The collider is made a trigger so that contact arrives through OnTriggerStay2D.
            if (col) col.isTrigger = true;
        }

        public bool IsBoss()
        {
            // Boss status depends only on the data's displayName being exactly "BossData".
            return enemyData != null && enemyData.displayName == "BossData";
        }

        public void TakeDamage(int amount)
        {
            // A dead enemy waits for its destroy; further hits must not make it die again.
            if (amount <= 0 || currentHealth <= 0) return;
            if (currentHealth == 2000) 
                ParentRoom?.GetBSP().Player?.SetupBossBarHUD(2000, 2000);
            // Example: at 10 health a hit of 12 leaves -2, so Die runs once.
            currentHealth -= amount;
            if (IsBoss())
                ParentRoom?.GetBSP()?.Player?.UpdateBossBarHUD(currentHealth);
            if (currentHealth <= 0)
            {
                Die();
            }
        }

        public void SetRuntimeHealth(int newHealth)
        {
            // As in Awake, health is kept at 1 or more, so this call never leaves the enemy dead.
            currentHealth = Mathf.Max(1, newHealth);
        }

        public void SetTarget(Transform t)
        {
            target = t;
        }

        private void FixedUpdate()
        {
            if (target != null && currentHealth > 0)
            {
                // The conversion to Vector2 drops z, so movement stays in the 2D plane.
                Vector2 dir = (target.position - transform.position);
                float distance = dir.magnitude;
                if (distance > stopDistance)
                {
                    dir.Normalize();
                    // Each tick moves moveSpeed * fixedDeltaTime: at 1.2 with a 0.02 step that is
                    // 0.024 units, and movement stops within stopDistance.
                    transform.position += (Vector3)(dir * (moveSpeed * Time.fixedDeltaTime));
                }
            }
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (contactDamage <= 0) return;
            if (other.CompareTag("Player") && Time.time >= lastAttackTime + attackInterval)
            {
                var player = other.GetComponent<DD.Player>();
                if (player != null)
                {
                    // Damage is passed as a negative change to the player's health.
                    player.UpdateHealthPoints(-contactDamage);
                    lastAttackTime = Time.time;
                }
            }
        }

        private void Die()
        {
            if (enemyData != null)
            {
                // Notifie l'extérieur (auto-validation de quête, etc.)
                GameEvents.RaiseEnemyKilled(enemyData);
            }
            
            // The room is told after the kill event and before Destroy, which takes effect at the
            // end of the frame.
            if (ParentRoom != null)
            {
                ParentRoom.OnEnemyActorDied(this);
            }
            
            Destroy(gameObject);
        }
    }
}
