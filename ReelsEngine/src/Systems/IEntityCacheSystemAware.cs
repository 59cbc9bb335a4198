namespace ReelsEngine.Systems
{
    /// <summary>
    /// An icon enumerator that reads the entity cache kept by the reel engine's mapping system.
    /// </summary>
    public interface IEntityCacheSystemAware
    {
        EntityCacheMappingSystem EntityCacheMappingSystem { set; }
    }
}
