namespace Evtero
{
    /// <summary>
    /// What happens to a component taken out of a collection. There are three behaviours; callers
    /// name them in many ways, so the other names are aliases of the three.
    /// </summary>
    public enum ComponentRemoveMode
    {
        // Only taken out; the component stays usable and may be added again.
        None = 0,
        // Taken out and deinitialized.
        Deinitialize = 1,
        // Taken out, deinitialized and disposed.
        Dispose = 2,

        Normal = None,
        Remove = None,
        RemoveOnly = None,
        RemoveFromTree = None,
        Detach = None,
        Recursive = None,
        Recursing = None,
        KEEP = None,
        DoNotDispose = None,
        DontDispose = None,
        DontDisposeChild = None,
        PreserveState = None,
        KeepComponentData = None,
        KeepParentingRemoveFromScene = None,
        AttachedToParent = None,
        AttachedToTheWorld = None,
        Release = None,
        ReleaseToPool = None,
        RemoveIfUnused = None,
        Optimized = None,

        Deactivate = Deinitialize,

        DISPOSE = Dispose,
        AutoDispose = Dispose,
        RemoveAndDispose = Dispose,
        DetachAndDispose = Dispose,
        SoftRemoveDispose = Dispose,
        DisposeChild = Dispose,
        DisposeTopDownToAllChildren = Dispose,
        DisposeGraphicsResources = Dispose,
        DisposeAndReload = Dispose,
        WithResources = Dispose,
        Delete = Dispose,
        Deletion = Dispose,
        FullyDelete = Dispose,
        Full = Dispose,
        ClearComponent = Dispose,
        Destroy = Dispose,
        RemoveAndDestroy = Dispose,
        CancelAndDestroy = Dispose,
        DestroyAndSendEvent = Dispose,
        DestroyOnInactive = Dispose,
        DestroyOwner = Dispose,
    }
}
