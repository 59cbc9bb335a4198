/*
 * An action that waits for Finish and also carries an optional win line and animated icon, whose
 * visibility it can set as a group or for one cell. Either of them may be null, and the visibility
 * calls skip whichever is missing. Begin passes the action to the start callback unless Finish was
 * already called. Update does nothing, so only Finish completes the action.
 */
using System;
using Evtero.Actions;

namespace Plugin.VideoSlot
{
    partial interface IScattterAction : ITempoAction
    {
    }
  
    class ScattterAction : AbstractIntervalAction, IScattterAction
    {
        private bool m_done;
        private readonly WinLine m_line;
        private readonly AnimatedIcon m_icon;
        private event Action<IScattterAction> m_start;

        public void SetIconsVisible(bool visible)
        {
            if (m_line != null)
            {
                m_line.SetIconsVisible(visible);
            }
            if (m_icon != null)
            {
                m_icon.SetAnimatedIconsVisible(visible);
            }
        }

        /// <summary>
        /// Sends the same coordinates to both targets. On the AnimatedIcon, every icon at that cell
        /// changes.
        /// </summary>
        public void SetIconVisible(int x, int y, bool visible)
        {
            if (m_line != null)
            {
                m_line.SetIconVisible(x, y, visible);
            }
            if (m_icon != null)
            {
                m_icon.SetAnimatedIconVisible(x, y, visible);
            }
        }

        public WinLine Line
        {
            get
            {
                return m_line;
            }
        }

        public AnimatedIcon Icon
        {
            get
            {
                return m_icon;
            }
        }

        public ScattterAction(Action<IScattterAction> start, WinLine line, AnimatedIcon icon)
        {
            m_start = start;

            m_line = line;
            m_icon = icon;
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
