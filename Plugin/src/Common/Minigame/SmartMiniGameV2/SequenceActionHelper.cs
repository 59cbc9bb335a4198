/*
 * Wraps an action so that a callback runs when it completes.
 */
using System;
using Evtero.Actions;
using Evtero.States;

namespace Plugin.Common.Minigame.SmartMiniGameV2
{
    public sealed class SequenceActionHelper
    {
        private readonly AbstractAction m_action;
        private readonly Action Done;

        private StateMachine sm;
        private string nextStateKey;

        public SequenceActionHelper(AbstractAction action, Action ondone)
        {
            m_action = action;
            Done = ondone;
            m_action.Done += ActionOnDone;
        }

        public SequenceActionHelper(AbstractAction abstractIntervalAction, StateMachine sm, string nextStateKey)
        {
            m_action = abstractIntervalAction;
            this.sm = sm;
        }

        /// <summary>
        /// Unsubscribes before calling Done, so the callback runs once even if the action completes
        /// again later.
        /// </summary>
        private void ActionOnDone()
        {
            m_action.Done -= ActionOnDone;
            Done();
        }
    }
}
