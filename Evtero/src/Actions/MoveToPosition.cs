using Evtero.Scene;

namespace Evtero.Actions
{
    /// <summary>
    /// Moves a scene object from where it stands at Begin to a position in its parent space.
    /// </summary>
    public class MoveToPosition : InterpolateAction<Vector2D>
    {
        private readonly SceneObject _sceneObject;
        private readonly Vector2D _position;

        public MoveToPosition(SceneObject sceneObject, Vector2D position)
        {
            _sceneObject = sceneObject;
            _position = position;
        }

        public override void Begin()
        {
            StartValue = _sceneObject.Model.Position;
            EndValue = _position;
            base.Begin();
        }

        protected override void OnValueChange(Vector2D value)
        {
            _sceneObject.Model.Position = value;
            base.OnValueChange(value);
        }
    }
}
