/*
 * Builds the bonus-spin animations for a machine that runs several reel engines side by side.
 * Initialize must run before either create method, because it copies the per-engine collections
 * out of the multi-engine environment. Those collections are all indexed by the same engine index
 * i. Reel stops run one engine after another and share one anticipation parameter, while bonus
 * line animations run on all active engines in parallel.
 */
using Evtero.Actions;
using Plugin.Common.Slot.Actions;
using Plugin.Common.Slot.Actions.Components;
using Plugin.Common.Slot.Actions.Lines;
using Plugin.Common.Slot.Common.Infra;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Collections.ObjectModel;
using System.Linq;
using ReelsEngine.ReelsSceneObjects;
using System.Collections.Generic;

namespace Plugin.Common.Slot.MultiEngine.Actions
{
    class MultiEngineBonusSpinAnimationComponent : BonusAnimationComponent
    {
        protected ReadOnlyCollection<ReelEngine> _reelEngines;
        private MultiEngineResponseHolder _responseHolder;
        protected ReadOnlyCollection<IGameConfig> _gameConfigs;
        private MultiEngineSlotParams _slotParams;
        private List<IReelsLinesObject> _linesRenderObjects;
        protected IList<IReelAnimationActivator>[] _anticipatorActivators;

        public override void Initialize()
        {
            base.Initialize();

            // The cast throws InvalidCastException if the environment is not a
            // MultiEngineMachineEnvironment.
            var multiEnv = ((MultiEngineMachineEnvironment) MachineEnvironment);
            
            _reelEngines = multiEnv.MultiReelEngines.ReelEngines;
            _responseHolder = multiEnv.MultiResponseHolder;
            _gameConfigs = multiEnv.MultiGameConfigs;
            _slotParams = multiEnv.MultiSlotParams;
            _linesRenderObjects = multiEnv.MultiLinesRenderObjects;
            _anticipatorActivators = multiEnv.MultiAnticipatorActivators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            // Each engine's stop reads its own reels from SubViewReels[i] instead of the response,
            // and it gets the regular or free-spin config through GetSpinConfig, depending on the
            // autospin state.
            return MultiEngineUtils.CreateActicipationAllEnginesSeriesAction(_reelEngines, _gameConfigs, (i, anticipationParameter) =>
                new MultiEngineSlotStopAction(_reelEngines, i, _responseHolder.SubViewReels[i], MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),
                            _gameConfigs[i].AnticipationConfig, GetRegularSoundModel(), _anticipatorActivators[i],
                            anticipationParameter)
            );
        }

        protected override AbstractIntervalAction CreateBonusAnimation(SpinResponse r)
        {
            // The bonus icons handed to each engine's line action are the icon indices from that
            // engine's own Params entry.
            return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines, i =>
                new BonusLineAction(_reelEngines[i], _responseHolder.SubViewReels[i], _responseHolder.SubWinLines[i], 
                    _slotParams.MultiLineModels[i], _linesRenderObjects[i], MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),
                    "repeated", GetRegularSoundModel().GetWinSound(), _slotParams.Params[i].BonusIcons.Select(icon => icon.IconIndex).ToList())
            );
        }
    }
}
