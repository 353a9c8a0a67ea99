/*
 * Plain data asset for an enemy: identifier, display name, health, damage, sprite.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Scriptable Objects/Enemy")]
public class Enemy : ScriptableObject
{
    public int id;
    public string displayName;
    public int health;
    public int damage;
    public Sprite sprite;
}
