using UnityEngine;

namespace EvsaRia.Gameplay.Movement
{
    /// <summary>
    /// Supplies the normalized movement vector for an entity.
    /// Player, enemy AI, and test scripts can implement this without changing movement code.
    /// </summary>
    public abstract class MoveInputSource : MonoBehaviour
    {
        /// <summary>
        /// Implementations are read every physics step by TopDownMovementController; a zero vector
        /// means no move intent.
        /// </summary>
        public abstract Vector2 MoveVector { get; }
    }
}
