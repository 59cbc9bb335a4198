/*
 * Drives a sound through a scene state machine where one is available. When the action runs, it
 * looks at up to three ancestors above the sound for one whose state machine has a state named by
 * the subclass's StateName, and posts that name there as an event. Only if no such ancestor is
 * found does it call the subclass's ExecuteSoundAction directly. A null sound makes the action do
 * nothing. Subclasses also choose the flag passed on to FuncAction.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;

namespace Plugin.Common.Slot.Actions.Sounds
{
    public abstract class BaseSoundAction : BaseAction
    {
        private readonly bool _executeOnEnd;

        protected BaseSoundSceneObject Sound { get; private set; }

        protected abstract string StateName { get; }

        protected BaseSoundAction(BaseSoundSceneObject sound, bool executeOnEnd = true)
        {
            _executeOnEnd = executeOnEnd;
            Sound = sound;
        }

        protected override AbstractIntervalAction Build()
        {
            return BuildSoundAction();
        }

        protected abstract void ExecuteSoundAction();

        private AbstractIntervalAction BuildSoundAction()
        {
            return new FuncAction(() =>
                {
                    if (Sound == null)
                    {
                        return;
                    }

                    if (!TryPostEvent())
                    {
                        ExecuteSoundAction();
                    }
                }, _executeOnEnd);
        }

        /// <summary>
        /// Expects Sound to be non-null, as the Build lambda ensures, and returns false when no
        /// suitable ancestor exists.
        /// </summary>
        protected bool TryPostEvent()
        {
            var parent = GetParentWithRequiredState(Sound, StateName);
            if (parent == null)
            {
                return false;
            }

            parent.PostStateMachineEvent(StateName);
            return true;
        }

        private static SceneObject GetParentWithRequiredState(ComplexGameComponent sound, string stateName)
        {
            const uint maxDepth = 3;
            var depth = 0u;

            var parent = sound.Parent as SceneObject;
            // The post-increment allows exactly three checks, at depths 0, 1 and 2. For example,
            // sound → panel without the state → reel with it returns the reel. An ancestor that is
            // not a SceneObject ends the search.
            while (depth++ < maxDepth)
            {
                if (parent == null)
                {
                    break;
                }

                if (parent.StateMachine == null || parent.StateMachine.FindStateById(stateName) == null)
                {
                    parent = parent.Parent as SceneObject;
                    continue;
                }

                return parent;
            }

            return null;
        }
    }
}
