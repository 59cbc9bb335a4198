/*
 * An action that completes only when Finish is called. Begin hands the action to the start
 * callback unless Finish already ran, and Update does nothing, so the callback decides when the
 * action ends.
 */
using System;
using Evtero.Actions;

namespace Plugin.VideoSlot
{
    partial interface IBeforeLinesAnimationAction : ITempoAction
    {
    }

    class BeforeLinesAnimationAction : AbstractIntervalAction, IBeforeLinesAnimationAction
    {
        private bool m_done;
        private event Action<IBeforeLinesAnimationAction> m_start;

        public BeforeLinesAnimationAction(Action<IBeforeLinesAnimationAction> start)
        {
            m_start = start;
        }

        public void Finish()
        {
            m_done = true;
        }

        public override void Begin()
        {
            base.Begin();

            if (!m_done)
            {
                m_start(this);
            }
        }

        protected override bool Finished()
        {
            return m_done;
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
        }
    }
}
