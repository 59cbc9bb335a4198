namespace Evtero
{
    /// <summary>
    /// A stack of drawable components (screens, popups) placed by ComponentOption.Mode.
    /// </summary>
    public interface IComponentManager
    {
        void Add(DrawableGameComponent s);

        void Add(DrawableGameComponent s, ComponentOption option);

        DrawableGameComponent Remove(DrawableGameComponent s, ComponentRemoveMode mode = ComponentRemoveMode.None);

        DrawableGameComponent Top();

        DrawableGameComponent RemoveTop(ComponentRemoveMode mode = ComponentRemoveMode.None);

        void RaiseToTop(DrawableGameComponent s);

        bool Contains(DrawableGameComponent s);
    }
}
