/*
 * Exposes a scene object's model angle through IRotateable, so the wheel code can read and set the
 * rotation directly.
 */
using Evtero.Scene;

namespace BrivaRix.Common.Screens.DailyBonus
{
    public class SceneObjectRotateableAdapter : IRotateable
    {
        private readonly SceneObject _sceneObject;

        public SceneObjectRotateableAdapter(SceneObject sceneObject)
        {
            _sceneObject = sceneObject;
        }

        public float Angle
        {
            get { return _sceneObject.Model.Angle; }
            set { _sceneObject.Model.Angle = value; }
        }
    }
}
