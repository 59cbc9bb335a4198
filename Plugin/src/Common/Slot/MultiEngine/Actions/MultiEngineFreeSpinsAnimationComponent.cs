/*
 * Builds the free-spin animations for several reel engines, following the same pattern as the
 * bonus component. Initialize must run first so that the per-engine collections, all indexed by
 * engine i, are filled. Start, line and scatter animations run in parallel on the active engines.
 * Every reel stop goes through CreateSlotStopAnimation, which runs the engines in series with one
 * shared anticipation parameter. The overrides differ only in which sound model they use and in
 * how each engine's spin config is chosen.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Evtero.Actions;
using Plugin.Common.Slot.Actions.Components;
using Plugin.Common.Slot.Actions.Lines;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Linq;
using ReelsEngine.ReelsSceneObjects;
using Plugin.Common.Slot.Actions;

namespace Plugin.Common.Slot.MultiEngine.Actions
{
    class MultiEngineFreeSpinsAnimationComponent : FreeSpinAnimationComponent
    {
        private ReadOnlyCollection<ReelEngine> _reelEngines;
        private MultiEngineResponseHolder _responseHolder;
        private ReadOnlyCollection<IGameConfig> _gameConfigs;
        private MultiEngineSlotParams _slotParams;
        private List<IReelsLinesObject> _linesRenderObjects;
        private IList<IReelAnimationActivator>[] _anticipatorActivators;

        public override void Initialize()
        {
            base.Initialize();

            var multiEnv = (MultiEngineMachineEnvironment) MachineEnvironment;

            _reelEngines = multiEnv.MultiReelEngines.ReelEngines;
            _responseHolder = multiEnv.MultiResponseHolder;
            _gameConfigs = multiEnv.MultiGameConfigs;
            _slotParams = multiEnv.MultiSlotParams;
            _linesRenderObjects = multiEnv.MultiLinesRenderObjects;
            _anticipatorActivators = multiEnv.MultiAnticipatorActivators;
        }
        
        protected override AbstractIntervalAction CreateFreeSpinAnimation(SpinResponse response)
        {
            return BuildFreeSpinLineAction(response, MachineEnvironment.GameConfig.FreeSpinConfig);
        }

        protected override AbstractIntervalAction CreateGiftFreeSpinAnimation(SpinResponse response)
        {
            return BuildFreeSpinLineAction(response, MachineEnvironment.GameConfig.GiftSpinConfig);
        }
        
        /// <summary>
        /// Each engine's line action takes its own FreeSpinConfig from _gameConfigs[i], and every
        /// engine uses the free-spin win sound.
        /// </summary>
        protected override AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse r, ISpinConfig spinConfig)
        {
            return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines, i =>
                new FreeSpinLineAction(_reelEngines[i], _responseHolder.SubWinLines[i], _slotParams.MultiLineModels[i],
                    _linesRenderObjects[i], _gameConfigs[i].FreeSpinConfig, MachineEnvironment.FreeSpinSoundModel.GetWinSound())
            );
        }

        protected override AbstractIntervalAction CreateMakeRequestToStopBeginFreeSpinAnimation(SpinResponse current, SpinResponse previous)
        {
            // Stopping the spin that starts free spins still uses the regular sound model and each
            // engine's RegularSpinConfig.
            return CreateSlotStopAnimation(current, GetRegularSoundModel(), i => _gameConfigs[i].RegularSpinConfig);
        }

        protected override AbstractIntervalAction MakeRequestToStopFreeSpinsAnimation(SpinResponse current, SpinResponse previous)
        {
            // If the free spins were not interrupted, the stop uses the free-spin sound and each
            // engine's FreeSpinConfig. Otherwise it uses the regular sound and the config that
            // GetSpinConfig picks from the autospin state.
            var useFreeSpinModel = FreeSpinWasNotInterrupted(current, previous);

            var soundModel = useFreeSpinModel ? MachineEnvironment.FreeSpinSoundModel : GetRegularSoundModel();      
            return CreateSlotStopAnimation(current, soundModel, i => useFreeSpinModel ? _gameConfigs[i].FreeSpinConfig : MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]));
        }

        protected override AbstractIntervalAction CreateScatterAnimation(SpinResponse r)
        {
            // Scatter lines play the regular win and start-spin sounds, and each engine highlights
            // the icon indices of its own scatter icons.
            return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines, i =>
                new ScatterLineAction(_reelEngines[i], _responseHolder.SubViewReels[i], _responseHolder.SubWinLines[i], 
                    _slotParams.MultiLineModels[i], _linesRenderObjects[i], _gameConfigs[i].FreeSpinConfig, "repeated",
                    GetRegularSoundModel().GetWinSound(), GetRegularSoundModel().GetStartSpinSound(), _slotParams.Params[i].ScatterIcons.Select(icon => icon.IconIndex))
            );
        }

        /// <summary>
        /// The sound model passed in is used as given, but the spin config comes from each engine's
        /// FreeSpinConfig.
        /// </summary>
        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            return CreateSlotStopAnimation(response, soundModel, i => _gameConfigs[i].FreeSpinConfig);
        }

        protected override AbstractIntervalAction CreateStartSpinAnimation(ISpinConfig spinConfig)
        {
            // Every active engine starts at the same moment, with the free-spin start sound and
            // its own anticipation config.
            return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines, i => 
                new StartSpinAction(_reelEngines[i], _anticipatorActivators[i], _gameConfigs[i].AnticipationConfig, 
                    _linesRenderObjects[i], MachineEnvironment.FreeSpinSoundModel.GetStartSpinSound(), _gameConfigs[i].FreeSpinConfig)
            );
        }

        /// <summary>
        /// spinCfgSelector maps an engine index to that engine's spin config. All engines in this
        /// one series get the same MultiAnticipationParameter instance, so the anticipation state
        /// carries from one engine's stop to the next.
        /// </summary>
        private AbstractIntervalAction CreateSlotStopAnimation(SpinResponse r, IReelSoundModel soundModel,
            System.Func<int, ISpinConfig> spinCfgSelector)
        {
            return MultiEngineUtils.CreateActicipationAllEnginesSeriesAction(_reelEngines, _gameConfigs, (i, anticipationParameter) =>
                new MultiEngineSlotStopAction(_reelEngines, i, _responseHolder.SubViewReels[i], spinCfgSelector.Invoke(i),
                    _gameConfigs[i].AnticipationConfig, soundModel, _anticipatorActivators[i],
                    anticipationParameter)
            );
        }
    }
}
