/*
 * Runs each phase of a spin on several reel engines at once. Initialize reads the engines,
 * responses, configs, line renderers and anticipators from the multi-engine environment. Each
 * Create method builds one action per engine index i from the i-th entry of these collections and
 * runs them in parallel. The slot stop is the exception: it runs the engines in series with a
 * shared anticipation parameter. The wait for the slot to stop is created when a request starts
 * and is reused by the immediate-stop transition.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Plugin.Common.Slot.Actions;
using Plugin.Common.Slot.Actions.Components;
using Plugin.Common.Slot.Actions.Lines;
using ReelsEngine;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.MultiEngine.Actions
{
    internal class MultiEngineRegularSpinAnimationComponent : RegularSpinAnimationComponent
    {
        private ReadOnlyCollection<ReelEngine> _reelEngines;
        private MultiEngineResponseHolder _responseHolder;
        protected MultiEngineSlotParams _slotParams;

        private ReadOnlyCollection<IGameConfig> _gameConfigs;
        private List<IReelsLinesObject> _linesRenderObjects;
        /// <summary>
        /// One anticipator list per engine, handed to that engine's start and stop actions.
        /// </summary>
        private IList<IReelAnimationActivator>[] _anticipatorActivators;
        /// <summary>
        /// Bonus and wild icon indexes per engine, filled in Initialize in the order of
        /// MultiSlotParams.Params so entry i goes with engine i.
        /// </summary>
        private readonly List<List<int>> _multiBonusIndexes = new List<List<int>>();
        private readonly List<List<int>> _multiWildsIndexes = new List<List<int>>();

        public override void Initialize()
        {
            base.Initialize();
            var env = (MultiEngineMachineEnvironment) MachineEnvironment;
            _reelEngines = env.MultiReelEngines.ReelEngines;
            _responseHolder = env.MultiResponseHolder;
            _gameConfigs = env.MultiGameConfigs;
            _slotParams = env.MultiSlotParams;

            _linesRenderObjects = env.MultiLinesRenderObjects;
            _anticipatorActivators = env.MultiAnticipatorActivators;

            foreach (var param in env.MultiSlotParams.Params)
            {
                _multiBonusIndexes.Add(param.BonusIcons.Select(icon => icon.IconIndex).ToList());
                _multiWildsIndexes.Add(param.WildIcons.Select(icon => icon.IconIndex).ToList());
            }

            // Shared by the two lambdas below. Entering MakeRequest stores a fresh wait action
            // here, and ImmediatelyStopToStop returns that same instance, so an immediate stop
            // waits on the action made for the current request. Before any request it is null.
            AbstractIntervalAction stopAction = null;

            GameStateMachine.MakeRequest.EnterAction = new FuncAction(() => stopAction = WaitSlotAction);
            GameStateMachine.ImmediatelyStopToStop.SetLazyAnimation(() => stopAction);
        }

        /// <summary>
        /// Parallel action over RotationReelEngines in which only the engine that MultiEngineUtils
        /// reports as the last rotating one waits for the slot to stop; the others get an
        /// EmptyAction.
        /// </summary>
        private AbstractIntervalAction WaitSlotAction
        {
            get
            {
                return MultiEngineUtils.CreateAllEnginesParallelAction(RotationReelEngines, i =>
                    {
                        if (!MultiEngineUtils.IsLastRotationEngine(RotationReelEngines, i))
                            return new EmptyAction();

                        return Spin.WaitForSlotStop(RotationReelEngines[i]);
                    });
            }
        }

        /// <summary>
        /// Engines counted as rotating; by default all engines, and subclasses can return a subset.
        /// </summary>
        protected virtual ReadOnlyCollection<ReelEngine> RotationReelEngines
        {
            get { return _reelEngines; }
        }

        /// <summary>
        /// Each engine gets a RegularSpinLineAction with its own view reels, win lines, line model,
        /// renderer, wild and bonus indexes, and a spin config derived from the current slot state;
        /// the win sound comes from the shared sound model.
        /// </summary>
        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines,
                i => new RegularSpinLineAction(_reelEngines[i],
                                               _responseHolder.SubViewReels[i],
                                               _responseHolder.SubWinLines[i],
                                               _slotParams.MultiLineModels[i],
                                               _linesRenderObjects[i],
                                               MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),
                                               "repeated",
                                               _multiWildsIndexes[i],
                                               _multiBonusIndexes[i],
                                               soundModelFactory.GetWinSound()));
        }

        /// <summary>
        /// Same per-engine split for autospins, using each engine's free spin config and no view
        /// reels.
        /// </summary>
        protected override AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse r, IReelSoundModel soundModelFactory)
        {
            return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines, i =>
                new AutoSpinLineAction(_reelEngines[i],
                                       _responseHolder.SubWinLines[i],
                                       _slotParams.MultiLineModels[i],
                                       _linesRenderObjects[i],
                                       _gameConfigs[i].FreeSpinConfig,
                                       soundModelFactory.GetWinSound()));
        }

        /// <summary>
        /// Every engine starts its spin in parallel with its own anticipators, anticipation config
        /// and renderer, sharing one start sound.
        /// </summary>
        protected override AbstractIntervalAction CreateStartSpinAction()
        {
            return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines, i =>
                new StartSpinAction(_reelEngines[i],
                                    _anticipatorActivators[i],
                                    _gameConfigs[i].AnticipationConfig,
                                    _linesRenderObjects[i],
                                    GetRegularSoundModel().GetStartSpinSound(),
                                    MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i])));
        }

        /// <summary>
        /// Engines stop one after another. Each MultiEngineSlotStopAction gets the whole engine
        /// list and its own index, so it can tell whether it is the last rotating engine. It also
        /// gets the anticipation parameter supplied by the series helper.
        /// </summary>
        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            return MultiEngineUtils.CreateActicipationAllEnginesSeriesAction(_reelEngines, _gameConfigs,
                (i, anticipationParameter) => new MultiEngineSlotStopAction(_reelEngines,
                                                                            i,
                                                                            _responseHolder.SubViewReels[i],
                                                                            MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),
                                                                            _gameConfigs[i].AnticipationConfig,
                                                                            GetRegularSoundModel(),
                                                                            _anticipatorActivators[i],
                                                                            anticipationParameter));
        }
    }
}
