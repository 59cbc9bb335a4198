using Evtero.Scene;

namespace Evtero.Actions
{
    /// <summary>
    /// MoveFromToObject under the name the bonus games use.
    /// </summary>
    public class MoveFromToObjectAction : MoveFromToObject
    {
        public MoveFromToObjectAction(SceneObject sceneObject, SceneObject from, SceneObject to)
            : base(sceneObject, from, to)
        {
        }
    }
}
