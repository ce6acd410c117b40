/*
 * Base for enemy AI scripts. Update does nothing when no EnemyActor is found, clears commands
 * every frame while the enemy is dead, and otherwise calls the subclass's Tick with the frame
 * delta. Subclasses act only through Move, AimAt and Fire, which forward to the actor.
 */
using UnityEngine;

namespace EvsaRia.Gameplay.Enemies
{
    public abstract class EnemyBrain : MonoBehaviour
    {
        [SerializeField] private EnemyActor enemy;

        protected EnemyActor Enemy => enemy;

        protected abstract void Tick(float deltaTime);

        protected virtual void Reset()
        {
            CacheReferences();
        }

        protected virtual void Awake()
        {
            CacheReferences();
        }

        /// <summary>
        /// Clearing on enable and disable means switching a brain on or off never leaves old
        /// movement or fire behind. Unity runs Awake before OnEnable, so the reference is already
        /// cached here.
        /// </summary>
        protected virtual void OnEnable()
        {
            enemy?.ClearCommands();
        }

        protected virtual void OnDisable()
        {
            enemy?.ClearCommands();
        }

        protected virtual void OnValidate()
        {
            CacheReferences();
        }

        private void Update()
        {
            if (enemy == null)
            {
                return;
            }

            if (enemy.IsDead)
            {
                enemy.ClearCommands();
                return;
            }

            Tick(Time.deltaTime);
        }

        protected void Move(Vector2 moveVector)
        {
            enemy?.SetMoveInput(moveVector);
        }

        protected void AimAt(Vector2 worldPosition)
        {
            enemy?.SetAimWorldPosition(worldPosition);
        }

        protected void Fire(bool shouldFire)
        {
            enemy?.SetFireInput(shouldFire);
        }

        protected virtual void CacheReferences()
        {
            if (enemy == null)
            {
                enemy = GetComponent<EnemyActor>();
            }
        }
    }
}
