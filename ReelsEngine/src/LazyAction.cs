/*
 * An interval action that creates its real action only when it begins, calling the factory on
 * every Begin so each run gets a fresh inner action. Update, Finished and End forward to that
 * inner action, so Begin must run before any of them.
 */
using System;
using Evtero.Actions;

namespace ReelsEngine
{
    public class LazyAction
        : AbstractIntervalAction
    {
        #region Properties
        private AbstractIntervalAction action;
        private Func<AbstractIntervalAction> actionFactory; 
        #endregion

        public LazyAction(Func<AbstractIntervalAction> actionFactory)
        {
            this.actionFactory = actionFactory;
        }

        public override void Begin()
        {
            base.Begin();

            this.action = actionFactory();
            action.Begin();
        }

        public override void End()
        {
            action.End();
            base.End();
        }

        protected override void Update(float elapsedtime, float lastupdatetime)
        {
            action.Step(lastupdatetime);
        }

        protected override bool Finished()
        {
            return action.IsDone;
        }
    }
}
