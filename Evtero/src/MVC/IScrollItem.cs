using System.Collections.Generic;
using Evtero.Scene;

namespace Evtero.MVC
{
    /// <summary>
    /// What a binding makes for a cell: the scene objects that show it and its size.
    /// </summary>
    public interface IScrollItem
    {
        IReadOnlyList<SceneObject> Views { get; }

        Size ItemSize { get; }
    }
}
