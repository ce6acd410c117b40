namespace EvsaRia.Gameplay.Combat
{
    /// <summary>
    /// Something with health, named as the target of health and damage events.
    /// </summary>
    public interface IHealth
    {
    }
}
