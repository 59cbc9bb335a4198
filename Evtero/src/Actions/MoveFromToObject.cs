using Evtero.Scene;

namespace Evtero.Actions
{
    /// <summary>
    /// Moves a scene object from the position of one object to that of another.
    /// </summary>
    public class MoveFromToObject : MoveToObject
    {
        private readonly SceneObject _from;

        public MoveFromToObject(SceneObject sceneObject, SceneObject from, SceneObject to)
            : base(sceneObject, to)
        {
            _from = from;
        }

        protected override Vector2D StartPosition()
        {
            return PositionOf(_from);
        }
    }
}
