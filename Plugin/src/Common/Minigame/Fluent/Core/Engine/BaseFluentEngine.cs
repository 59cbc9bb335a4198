/*
 * Builds five Definer instances and two handler tables, then has the mini-game fill each definer
 * through its Define methods inside the constructor, so a subclass constructor already sees every
 * defined name. Callers add handlers with OnChoice and OnResponseFor, which subclasses read from
 * ChoiceHandlers and ResponceHandlers, and Start, Restore and Finish raise the matching events.
 */
using System;
using System.Collections.Generic;
using Plugin.Common.Minigame.Fluent.Core.Data;
using Plugin.Common.Minigame.Fluent.Core.Definition;
using Plugin.MiniGame;

namespace Plugin.Common.Minigame.Fluent.Core.Engine
{
    /// <summary>
    /// What every fluent engine shares: the mini-game's definitions, the handlers it registers for
    /// choices and responses, and the start, restore and finish events.
    /// </summary>
    public abstract class BaseFluentEngine
    {
        protected BaseFluentEngine(IFluentMiniGame miniGame)
        {
            SoundsDefiner = new Definer();
            ScenesDefiner = new Definer();
            SceneObjectsDefiner = new Definer();
            ChoicesDefiner = new Definer();
            StatesDefiner = new Definer();
            ChoiceHandlers = new Dictionary<string, Action<Choice>>();
            ResponceHandlers = new Dictionary<string, Action<ServerResponse>>();

            // The definers must exist before these calls, since each Define method is handed one
            // to fill.
            miniGame.DefineSounds(SoundsDefiner);
            miniGame.DefineScenes(ScenesDefiner);
            miniGame.DefineSceneObjects(SceneObjectsDefiner);
            miniGame.DefineChoices(ChoicesDefiner);
            miniGame.DefineStates(StatesDefiner);
        }

        public event Action OnStart;
        public event Action<FinishResult> OnFinish;
        public event Action<IEnumerable<ServerResponse>> OnRestore;

        protected Definer SoundsDefiner { get; private set; }

        protected Definer ScenesDefiner { get; private set; }

        protected Definer SceneObjectsDefiner { get; private set; }

        protected Definer ChoicesDefiner { get; private set; }

        protected Definer StatesDefiner { get; private set; }

        protected Dictionary<string, Action<Choice>> ChoiceHandlers { get; private set; }

        protected Dictionary<string, Action<ServerResponse>> ResponceHandlers { get; private set; }

        public void OnChoice(string choiceName, Action<Choice> action)
        {
            // A second handler for the same choice name is combined with the first into one
            // multicast delegate, so both run, in the order they were added; nothing here removes
            // a handler.
            ChoiceHandlers[choiceName] = ChoiceHandlers.ContainsKey(choiceName) ? ChoiceHandlers[choiceName] + action : action;
        }

        public void OnResponseFor(string choiceName, Action<ServerResponse> action)
        {
            ResponceHandlers[choiceName] = ResponceHandlers.ContainsKey(choiceName) ? ResponceHandlers[choiceName] + action : action;
        }

        public void Start()
        {
            // Copying the event to a local before the null check means a handler removed between
            // the check and the call cannot lead to a call on null.
            var handler = OnStart;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Virtual so a subclass can handle restored responses itself; the base only passes them to
        /// OnRestore subscribers.
        /// </summary>
        public virtual void Restore(IEnumerable<ServerResponse> responses)
        {
            var handler = OnRestore;
            if (handler != null)
            {
                handler(responses);
            }
        }

        public void Finish(FinishResult finishResult)
        {
            var handler = OnFinish;
            if (handler != null)
            {
                handler(finishResult);
            }
        }
    }
}
