/*
 * Builds scatter animations for a slot that runs several reel engines at once. Initialize casts
 * the machine environment to the multi-engine type and keeps references to its per-engine
 * collections: engines, response holder, configs, slot params, line renderers and anticipator
 * activators. The two overrides then read those collections with the same engine index i, so every
 * collection must have an entry for each engine. The scatter lines run in parallel, one per
 * engine. The anticipation check runs as a series of stop actions that carry shared state from
 * each engine to the next. Initialize must run before either override, since the fields stay null
 * until then.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Components;
using Plugin.Common.Slot.Actions.Lines;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using System.Collections.Generic;

namespace Plugin.Common.Slot.MultiEngine.Actions
{
    /// <summary>
    /// Scatter animation for several reel engines; per-engine collections share the engine index i.
    /// </summary>
    internal class MultiEngineScatterAnimationComponent : ScatterAnimationComponent
    {
        /// <summary>
        /// Its count sets how many per-engine actions each builder makes.
        /// </summary>
        private ReadOnlyCollection<ReelEngine> _reelEngines;
        /// <summary>
        /// Supplies each engine's view reels and win lines through SubViewReels[i] and
        /// SubWinLines[i].
        /// </summary>
        private MultiEngineResponseHolder _responseHolder;
        /// <summary>
        /// Per engine, this gives both the spin config, chosen through the slot state, and the
        /// anticipation config.
        /// </summary>
        private ReadOnlyCollection<IGameConfig> _gameConfigs;
        /// <summary>
        /// Supplies MultiLineModels[i] and Params[i], which holds each engine's own scatter icons.
        /// </summary>
        private MultiEngineSlotParams _slotParams;

        /// <summary>
        /// One line renderer per engine.
        /// </summary>
        private List<IReelsLinesObject> _linesRenderObjects;
        /// <summary>
        /// Array of activator lists, one list per engine.
        /// </summary>
        private IList<IReelAnimationActivator>[] _anticipatorActivators;

        public override void Initialize()
        {
            base.Initialize();
            // A hard cast: any environment that is not multi-engine throws InvalidCastException
            // here.
            var env = (MultiEngineMachineEnvironment) MachineEnvironment;
            // These assignments keep references to the environment's collections, not copies.
            _reelEngines = env.MultiReelEngines.ReelEngines;
            _responseHolder = env.MultiResponseHolder;
            _gameConfigs = env.MultiGameConfigs;
            _slotParams = env.MultiSlotParams;

            _linesRenderObjects = env.MultiLinesRenderObjects;
            _anticipatorActivators = env.MultiAnticipatorActivators;
        }

        /// <summary>
        /// One scatter line animation per engine, run in parallel; scatter icons are taken from
        /// that engine's own slot params.
        /// </summary>
        protected override AbstractIntervalAction BuildScatterLineAnimation(SpinResponse response)
        {
            // With two engines this builds two ScatterLineActions, one for index 0 and one for
            // index 1. The scatter index Select is deferred, so it runs only when the action
            // enumerates it.
            return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines,
                i => new ScatterLineAction(_reelEngines[i],
                                           _responseHolder.SubViewReels[i],
                                           _responseHolder.SubWinLines[i],
                                           _slotParams.MultiLineModels[i],
                                           _linesRenderObjects[i],
                                           MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),
                                           "repeated",
                                           GetRegularSoundModel().GetWinSound(),
                                           GetRegularSoundModel().GetStartSpinSound(),
                                           _slotParams.Params[i].ScatterIcons.Select(icon => icon.IconIndex)));
        }

        /// <summary>
        /// Same series stop as the regular spin, so anticipation carries across engines in order.
        /// </summary>
        protected override AbstractIntervalAction CheckAnticipationsBehavior(SpinResponse response)
        {
            // Each stop action gets the whole engine list plus i, so it can tell whether it is the
            // last rotating engine. The shared anticipation parameter passes from each engine to
            // the next.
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
