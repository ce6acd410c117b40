namespace EvsaRia.Gameplay.Combat
{
    /// <summary>
    /// Something that projectiles can damage; returns the damage actually applied.
    /// </summary>
    public interface IDamageable
    {
        float ApplyDamage(DamageInfo damageInfo);
    }
}
