using Evtero.Scene;

namespace Evtero.Actions
{
    /// <summary>
    /// Moves a scene object from where it stands at Begin to the world position of a target,
    /// taken into the object's parent space at Begin.
    /// </summary>
    public class MoveToObject : InterpolateAction<Vector2D>
    {
        private readonly SceneObject _sceneObject;
        private readonly SceneObject _target;

        public MoveToObject(SceneObject sceneObject, SceneObject target)
        {
            _sceneObject = sceneObject;
            _target = target;
        }

        public override void Begin()
        {
            StartValue = StartPosition();
            EndValue = PositionOf(_target);
            base.Begin();
        }

        protected virtual Vector2D StartPosition()
        {
            return _sceneObject.Model.Position;
        }

        /// <summary>
        /// The world position of another object in the moved object's parent space.
        /// </summary>
        protected Vector2D PositionOf(SceneObject other)
        {
            if (other == _sceneObject)
            {
                return _sceneObject.Model.Position;
            }
            var parent = _sceneObject.Model.Parent;
            var world = other.Model.WorldPosition;
            return parent != null ? parent.TransformWorldToLocal(world) : world;
        }

        protected override void OnValueChange(Vector2D value)
        {
            _sceneObject.Model.Position = value;
            base.OnValueChange(value);
        }
    }
}
