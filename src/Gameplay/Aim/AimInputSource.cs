/*
 * Abstract aim source that turns input into a world-space aim point, optionally through a camera.
 */
using UnityEngine;

namespace EvsaRia.Gameplay.Aim
{
    public abstract class AimInputSource : MonoBehaviour
    {
        public virtual bool RequiresAimCamera => false;
        public virtual Vector2 ScreenPosition => Vector2.zero;

        public abstract bool TryGetWorldPosition(Camera aimCamera, Vector2 aimOrigin, out Vector2 worldPosition);
    }
}
