/*
 * Places copies of an enemy prefab and an item prefab at random spawn points, either on Start when
 * spawnOnStart is set or from the inspector context menu. Each enemy copy gets enemyData and each
 * pickup gets itemData with its quantity. GetRandomPoint picks the position for every copy.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Cysharp.Threading.Tasks;
using DeepDarknessGame.Scripts.Enemies;
using DeepDarknessGame.Scripts.Items;


namespace DeepDarknessGame.Scripts.World
{
    public class SimpleSpawner : MonoBehaviour
    {
        [Header("Points de spawn")]
        public List<Transform> spawnPoints = new List<Transform>();

        [Header("Ennemis")]
        public GameObject enemyPrefab;
        public Enemy enemyData;
        public int enemyCount;

        [Header("Items")]
        public GameObject itemPrefab;
        public Item itemData;
        public int itemCount;
        public int itemQuantity = 1;

        [Header("Options")]
        public bool spawnOnStart = true;

        private void Start()
        {
            if (spawnOnStart == true)
            {
                SpawnEnemies(enemyCount);
                SpawnItems(itemCount, itemQuantity);
            }
        }

        [ContextMenu("Spawn Enemies")]
        public void SpawnEnemiesContext()
        {
            SpawnEnemies(enemyCount);
        }

        [ContextMenu("Spawn Items")]
        public void SpawnItemsContext()
        {
            SpawnItems(itemCount, itemQuantity);
        }

        public void SpawnEnemies(int count)
        {
            // A missing prefab or a count of zero or less spawns nothing.
            if (enemyPrefab == null || count <= 0) return;

            for (int i = 0; i < count; i++)
            {
                Vector3 pos = GetRandomPoint();
                GameObject go = Instantiate(enemyPrefab, pos, Quaternion.identity);

                // Optionnel: injecter la data dans l'acteur
                EnemyActor actor = go.GetComponent<EnemyActor>();
                // Copies without an EnemyActor are still spawned, just without data.
                if (actor != null)
                {
                    actor.enemyData = enemyData;
                }
            }
        }

        public void SpawnItems(int count, int quantityPerItem)
        {
            if (itemPrefab == null || count <= 0) return;

            for (int i = 0; i < count; i++)
            {
                Vector3 pos = GetRandomPoint();
                GameObject go = Instantiate(itemPrefab, pos, Quaternion.identity);

                ItemPickup pickup = go.GetComponent<ItemPickup>();
                if (pickup != null)
                {
                    // Quantity is kept at 1 or more both here and again inside Setup.
                    pickup.Setup(itemData, Mathf.Max(1, quantityPerItem));
                }
            }
        }

        private Vector3 GetRandomPoint()
        {
            if (spawnPoints != null && spawnPoints.Count > 0)
            {
                // Each copy picks its point independently, so several copies can land on the same
                // point.
                Transform t = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)];
                // A destroyed or empty list entry falls back to the spawner's own position.
                return t != null ? t.position : transform.position;
            }

            // fallback: autour du spawner
            Vector2 offset = UnityEngine.Random.insideUnitCircle * 2f;
            return transform.position + new Vector3(offset.x, offset.y, 0f);
        }
    }
}
