using UnityEngine;

namespace EvsaRia.Core.Data
{
    /// <summary>
    /// What EnemyActor applies to an enemy's health, movement, weapon and detection at Awake.
    /// </summary>
    public sealed class EnemyDefinition : ScriptableObject
    {
        [SerializeField, Min(0f)] private float maxHealth = 3f;
        [SerializeField, Min(0f)] private float moveSpeed = 3f;
        [SerializeField, Min(0f)] private float acceleration = 20f;
        [SerializeField, Min(0f)] private float deceleration = 20f;
        [SerializeField, Min(0f)] private float detectionRange = 8f;
        [SerializeField] private ProjectileWeaponDefinition weaponDefinition;

        public float MaxHealth => maxHealth;
        public float MoveSpeed => moveSpeed;
        public float Acceleration => acceleration;
        public float Deceleration => deceleration;
        public float DetectionRange => detectionRange;
        public ProjectileWeaponDefinition WeaponDefinition => weaponDefinition;
    }
}
