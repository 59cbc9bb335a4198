using Evtero.Actions;
using Evtero.Scene;

namespace BrivaRix.Common.Utils
{
    public static class SceneObjectExtensions
    {
        /// <summary>
        /// The action of that name on the object or, failing that, on the first object below it
        /// that has one (depth first); null when none has.
        /// </summary>
        public static AbstractIntervalAction GetAction(SceneObject sceneObject, string name)
        {
            var action = sceneObject.GetAction(name);
            if (action != null)
            {
                return action;
            }

            foreach (var component in sceneObject.Components.All)
            {
                var child = component as SceneObject;
                if (child == null)
                {
                    continue;
                }

                action = GetAction(child, name);
                if (action != null)
                {
                    return action;
                }
            }
            return null;
        }

        /// <summary>
        /// Posts the state machine event of that name to the object.
        /// </summary>
        public static void PostStateMachineEvent(SceneObject sceneObject, string state)
        {
            sceneObject.PostStateMachineEvent(state);
        }
    }
}
