/*
 * Plays a wild substitution sequence after a winning spin that contains tarzan icons. Run picks
 * the spin result, gets the tarzan and wild positions from Slot86Helper.GetWildList, builds one
 * action chain and starts it through a reused ActionActivator. It holds the awaiter until the
 * chain reports Done. Load keeps the scene and a scene generator. OnGameSceneLoaded attaches the
 * flying character. Every entry into the Stopping phase makes all reel entities visible again,
 * undoing the hiding done by the substitutions.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.States;
using Slots.Common.Plugin.Model;
using Plugin.Common.Slot.ReelEngineExtentions;
using Plugin.Common.Slot.Components;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot86
{
    class Slot86SubstituteWildComponent : SubstituteWildComponent, IRunnerComponent
    {
        private SceneObject _gameScene;
        private SceneObject _tarzan;

        private ActionActivator _actionActivator;
        private SceneGenerator _sceneGenerator;
        /// <summary>
        /// Wait before each wild substitution in the parallel fly phase. It uses the same duration
        /// units as the 3000, 1300 and 1000 values below.
        /// </summary>
        private const int WILD_DELAY = 800;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            if (context != null)
            {
                _gameScene = context.GameScene;
                _sceneGenerator = new SceneGenerator(context.SceneBuilder, context.ContentManager);
            }
        }

        public override void OnGameSceneLoaded(SceneObject scene)
        {
            // Without a tarzan_fly_holder, _tarzan stays null and GetTarzanAnim later returns an
            // empty action.
            var holder = scene.FindById<SceneObject>("tarzan_fly_holder");
            if (holder != null)
            {
                _tarzan = _sceneGenerator.GetSceneObject("tarzan_wild/scene.object", "root");
                holder.AddChild(_tarzan);
            }
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);
            _gameScene = null;
            _tarzan = null;
            _actionActivator = null;
            _sceneGenerator = null;
        }

        public override void Initialize()
        {
             _reelsGame.GameLogic.Stopping.Entering += ShowAllEntities;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();

            // These guards let the handler be removed even when the game or its logic is absent.
            if (_reelsGame != null && _reelsGame.GameLogic != null)
                _reelsGame.GameLogic.Stopping.Entering -= ShowAllEntities;
        }

        /// <summary>
        /// Runs on each Stopping entry and shows the entities that GetSubstituteAction hid.
        /// </summary>
        private void ShowAllEntities()
        {
            if (_reelsGame == null || _reelsGame.ReelEngine == null || _reelsGame.ReelEngine.EntitiesEngine == null)
                return;
            foreach (var entity in _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array)
            {
                _reelsGame.ReelEngine.SetVisible(entity, true);
            }
        }

        /// <summary>
        /// One activator is reused for every run, with each new chain swapped in. Creating it needs
        /// _gameScene from Load.
        /// </summary>
        private ActionActivator GetActionActivator(AbstractAction action)
        {
            if (_actionActivator == null)
            {
                _actionActivator = new ActionActivator(_gameScene.Game, action);
            }
            else
            {
                _actionActivator.Action = action;
            }
            return _actionActivator;
        }

        private AbstractIntervalAction GetSubstituteAction(IconInfo icon, int delay)
        {
            EmptyAction actionSubstitution = new EmptyAction();

            if (_reelsGame != null && _reelsGame.ReelEngine != null && _reelsGame.ReelEngine.EntitiesEngine != null)
            {
                // The draw id is read when the action is built, not when it runs.
                var drawId = _reelsGame.ReelEngine.GetStopedIconIndex(icon.ReelIndex, icon.LineIndex);
                actionSubstitution.Beginning += () =>
                {
                    // Hiding the stopped entity keeps it out of view until the next Stopping entry
                    // calls ShowAllEntities.
                    _reelsGame.ReelEngine.SubstituteEntity(icon.ReelIndex, icon.LineIndex, drawId, 29);
                    var stopedEntity = _reelsGame.ReelEngine.GetStopedEntity(icon.ReelIndex, icon.LineIndex);
                    _reelsGame.ReelEngine.SetVisible(stopedEntity, false);
                };
            }

            // The result waits for delay and then swaps as the empty action begins. If the engine
            // is missing, only the wait remains.
            return new SequenceAction(
                    new TimedAction(new EmptyAction(), delay),
                    actionSubstitution
                    );
        }

        private AbstractIntervalAction GetTarzanAnim(SceneObject holder, FastString stateName)
        {
            if (_tarzan == null || _tarzan.StateMachine == null)
                return new EmptyAction();

            var state = _tarzan.StateMachine.FindStateById(stateName);
            if (state != null)
            {
                return state.EnterAction;
            }

            return new EmptyAction();
        }

        /// <summary>
        /// Builds the timeline. First, for each tarzan icon in turn, its icon animation plays and
        /// then a substitution after 3000. Next comes a 1300 pause. Then the fly animation and
        /// every wild substitution run in parallel, each substitution after WILD_DELAY. A 1000
        /// pause ends the chain. For example, two tarzan icons add four sequential steps before the
        /// first pause.
        /// </summary>
        private AbstractIntervalAction CreateAnimationActions(List<IconInfo> wildIcons, List<IconInfo> tarzanIcons)
        {
            var wildAnims = new List<AbstractIntervalAction>();
            var commonAnim = new List<AbstractIntervalAction>();
            if (tarzanIcons != null)
            {
                for (int i = 0; i < tarzanIcons.Count; ++i)
                {
                    commonAnim.Add(Slot86Helper.GetWildIconAnim(_reelsGame, tarzanIcons[i]));
                    commonAnim.Add(GetSubstituteAction(tarzanIcons[i], 3000));
                }
            }

            if (wildIcons != null)
            {
                wildAnims.Add(GetTarzanAnim(_tarzan, "fly"));
                for (int i = 0; i < wildIcons.Count; ++i)
                {
                    wildAnims.Add(GetSubstituteAction(wildIcons[i], WILD_DELAY));
                }
            }

            commonAnim.Add(new TimedAction(new EmptyAction(), 1300));
            commonAnim.Add(new ParallelAction(wildAnims));
            commonAnim.Add(new TimedAction(new EmptyAction(), 1000));

            return new SequenceAction(commonAnim);
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // Falls back to the game response's last spin result when there is no current
            // SpinResult.
            var result = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
            // Returning before AddRef leaves the awaiter untouched, so a spin with no win lines or
            // no tarzan icons does not hold the caller.
            if (result.winLines.Count == 0)
                return;

            var tarzanIcons  = Slot86Helper.GetWildList(result.viewReels, 16, 16);   //NOTE: 16 is tarzan icon index
            if (tarzanIcons == null)
                return;

            // From here on, release depends on action.Done firing. Otherwise the caller keeps
            // waiting.
            awaiter.AddRef();

            var wildIcons = Slot86Helper.GetWildList(result.viewReels, 18, 26);    //NOTE: 18 & 26 - 1st and 2nd wild icons

            var action = CreateAnimationActions(wildIcons, tarzanIcons);
            var actionActivator = GetActionActivator(action);
            actionActivator.Start();

            // The release balances the AddRef above once the whole chain reports Done. The helper
            // receives the add and remove steps for that event.
            Utils.SubscribeFireOnceEvent(fireAction => { action.Done += fireAction; }, fireAction => { action.Done -= fireAction; }, () => awaiter.Release());
        }
    }
}
