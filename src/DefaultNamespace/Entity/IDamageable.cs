namespace DefaultNamespace.Entity
{
    /// <summary>
    /// Anything weapons can hurt: the player's health, zombies, training targets.
    /// </summary>
    public interface IDamageable
    {
        void ApplyDamage(float damage);
    }
}
