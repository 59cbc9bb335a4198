/*
 * An action that ends only when Finish is called. Begin passes it to the start callback unless it
 * is already done, and the empty Update leaves completion entirely to that callback.
 */
using System;
using Evtero.Actions;

namespace Plugin.VideoSlot
{
    partial interface IBonusAction : ITempoAction
    {
    }

    class BonusAction : AbstractIntervalAction, IBonusAction
    {
        private bool m_done;
        private event Action<IBonusAction> m_start;

        public BonusAction(Action<IBonusAction> start)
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
