using Evtero.Scene;

namespace Slots.Common.Navigation
{
    /// <summary>
    /// A view built on one scene object, which the screens show and the navigation stack tracks.
    /// </summary>
    public interface ISceneObjectHolder
    {
        SceneObject SceneObject { get; }
    }
}
