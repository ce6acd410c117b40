/*
 * AimModifierContext carries one frame's aim data to AimModifier components. AimDirection starts
 * equal to the raw direction and is the only settable member, so each modifier reads the previous
 * one's result and overwrites it through the ref parameter.
 */
using UnityEngine;

namespace EvsaRia.Gameplay.Aim
{
    public struct AimModifierContext
    {
        public AimModifierContext(Vector2 aimOrigin, Vector2 screenPosition, Vector2 cursorWorldPosition, Vector2 rawAimDirection, float deltaTime)
        {
            AimOrigin = aimOrigin;
            ScreenPosition = screenPosition;
            CursorWorldPosition = cursorWorldPosition;
            RawAimDirection = rawAimDirection;
            AimDirection = rawAimDirection;
            DeltaTime = deltaTime;
        }

        public Vector2 AimOrigin { get; }
        public Vector2 ScreenPosition { get; }
        public Vector2 CursorWorldPosition { get; }
        public Vector2 RawAimDirection { get; }
        public Vector2 AimDirection { get; set; }
        public float DeltaTime { get; }
    }

    public abstract class AimModifier : MonoBehaviour
    {
        /// <summary>
        /// The base implementation leaves the context unchanged.
        /// </summary>
        public virtual void Modify(ref AimModifierContext context)
        {
        }
    }
}
