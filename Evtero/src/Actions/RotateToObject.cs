using Evtero.Scene;

namespace Evtero.Actions
{
    /// <summary>
    /// Turns a scene object from its angle at Begin to the world angle of a target, in degrees.
    /// </summary>
    public class RotateToObject : InterpolateAction<float>
    {
        private readonly SceneObject _sceneObject;
        private readonly SceneObject _target;

        public RotateToObject(SceneObject sceneObject, SceneObject target)
        {
            _sceneObject = sceneObject;
            _target = target;
        }

        public override void Begin()
        {
            var parent = _sceneObject.Model.Parent;
            StartValue = _sceneObject.Model.Angle;
            EndValue = _target.Model.WorldAngle - (parent != null ? parent.WorldAngle : 0);
            base.Begin();
        }

        protected override void OnValueChange(float value)
        {
            _sceneObject.Model.Angle = value;
            base.OnValueChange(value);
        }
    }
}
