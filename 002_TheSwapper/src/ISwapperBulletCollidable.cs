namespace TheSwapper
{
    /// <summary>
    /// Marks an entity that triggers a trigger group when a swapper shot hits it.
    /// </summary>
    public interface ISwapperBulletCollidable
    {
        /// <summary>
        /// Trigger group triggered when a projectile shot from the swapper hits this entity.
        /// </summary>
        string TriggerGroupTriggeredOnSwapperCollision { get; set; }

        /// <summary>
        /// Trigger group triggered when a hitscan shot hits this entity.
        /// </summary>
        string TriggerGroupTriggeredOnSwapperHitscanCollision { get; set; }
    }
}
