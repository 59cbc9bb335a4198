using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Scene;

namespace Evtero.Actions
{
    /// <summary>
    /// Runs a list of actions one after another on the frame pulses of a scene object. A new list
    /// ends the one still running.
    /// </summary>
    public class ActionLauncher
    {
        private readonly SceneObject _scene;
        private ActionActivator _activator;
        private TaskCompletionSource<bool> _completion;

        public ActionLauncher(SceneObject scene)
        {
            _scene = scene;
        }

        /// <summary>
        /// The task completes when the last action is done or the list is ended.
        /// </summary>
        public Task StartActionsAsync(IEnumerable<AbstractIntervalAction> actions)
        {
            End();
            var completion = new TaskCompletionSource<bool>();
            var sequence = new SequenceAction(actions);
            sequence.Done += () => completion.TrySetResult(true);
            _completion = completion;
            _activator = new ActionActivator(_scene.FramePulse, sequence);
            _activator.Start();
            return completion.Task;
        }

        /// <summary>
        /// Brings the running list to its end at once.
        /// </summary>
        public void End()
        {
            var activator = _activator;
            var completion = _completion;
            _activator = null;
            _completion = null;
            if (activator != null)
            {
                activator.End();
            }
            if (completion != null)
            {
                completion.TrySetResult(true);
            }
        }
    }
}
