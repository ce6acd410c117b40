using UnityEngine;

namespace EvsaRia.Core.Managers
{
    /// <summary>
    /// Base class for scene-local managers that are already reachable from
    /// the current composition root (<see cref="GameManager"/>).
    /// </summary>
    public abstract class ManagerBehaviour : MonoBehaviour
    {
        public bool IsInitialized { get; private set; }
        protected GameManager GameManager { get; private set; }

        /// <summary>
        /// Idempotent: a second call keeps the first GameManager and does not run OnInitialized
        /// again.
        /// </summary>
        public void Initialize(GameManager gameManager)
        {
            if (IsInitialized)
            {
                return;
            }

            GameManager = gameManager;
            IsInitialized = true;
            // Runs after GameManager is assigned, so overrides can rely on it being set.
            OnInitialized();
        }

        protected virtual void OnInitialized()
        {
        }

        protected void Log(string message)
        {
            Debug.Log($"[{GetType().Name}] {message}", this);
        }
    }
}
