using System;

namespace Evtero.Actions
{
    /// <summary>
    /// An action is begun, stepped with the time of each frame until it is done, and can be ended
    /// at once. Done fires once per run, whether the action finished or was ended.
    /// </summary>
    public abstract class AbstractAction
    {
        public event Action Beginning;

        public event Action Done;

        public bool IsDone { get; private set; }

        public virtual void Begin()
        {
            IsDone = false;
            if (Beginning != null)
            {
                Beginning();
            }
        }

        /// <summary>
        /// Advances the action by the time passed since the last step.
        /// </summary>
        public abstract void Step(float elapsedTime);

        /// <summary>
        /// Brings the action to its end at once; does nothing when it is already done.
        /// </summary>
        public virtual void End()
        {
            Complete();
        }

        protected void Complete()
        {
            if (!IsDone)
            {
                IsDone = true;
                if (Done != null)
                {
                    Done();
                }
            }
        }
    }
}
