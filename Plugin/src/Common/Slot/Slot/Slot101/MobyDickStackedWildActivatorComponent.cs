/*
 * Watches reel stops and, when every visible icon on a stopped reel is a stacked icon, runs the
 * stacked-wild activator's action on the scene's frame pulse. One running activator is kept per
 * reel. When the slots accelerate, all running activators are stopped and cleared. Load must come
 * before Initialize, because Initialize reads the saved load context and the state machine used on
 * each reel stop.
 */
using System;
using System.Linq;
using Evtero.Actions;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Collections.Generic;

namespace Plugin.Common.Slot.Slot.Slot101
{
    #region usings

    #endregion

    internal class MobyDickStackedWildActivatorComponent : Components.SlotComponent
    {
        private readonly List<int> _stackedIcons;
        private readonly MobyDickStackedWildActivator _wildActivator;
        private LoadContext _loadContext;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private ActionActivator[] _activators;
        private ReelsEngine.ReelEngine _reelEngine;

        public MobyDickStackedWildActivatorComponent(IStackedIconsSlotParams parameters,
                                                     MobyDickStackedWildActivator wildActivator)
        {
            _stackedIcons = parameters.StackedIcons.Select(x => x.IconIndex).ToList();
            _wildActivator = wildActivator;
        }

        public override void Load(LoadContext context)
        {
            _loadContext = context;
            _wildActivator.Load(context.Scene);
            _gameStateMachine = context.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
        }

        public override void Initialize()
        {
            _reelEngine = _loadContext.ReelsGame.ReelEngine;
            _reelEngine.ReelStoped += ReelEngineOnReelStoped;
            _reelEngine.SlotsAccelerated += ReelEngineOnSlotsAccelerated;
            _wildActivator.Initialize(_reelEngine);
            // Sized to the reel count and indexed by reel number.
            _activators = new ActionActivator[_reelEngine.ReelConfig.ReelCount];
        }

        private void ReelEngineOnSlotsAccelerated()
        {
            for (int i = 0; i < _activators.Length; i++)
            {
                if (_activators[i] != null)
                {
                    _activators[i].Stop();
                    _activators[i] = null;
                }
            }
        }

        private void ReelEngineOnReelStoped(int reel)
        {
            // Example: with icon 2 as the only stacked icon, a reel showing 2,2,2,2 triggers the
            // action, while 2,2,7,2 does not. All returns true for an empty reel, so an empty reel
            // would also trigger.
            if (_gameStateMachine.Stop.CurrentResponse.ViewReels[reel].All(x => _stackedIcons.Contains(x)))
            {
                var action = _wildActivator.Activate(reel);
                // Stores the new activator in this reel's slot, replacing any earlier entry in the
                // array.
                _activators[reel] = new ActionActivator(_loadContext.Scene.FramePulse, action);
                _activators[reel].Start();
            }
        }

        public override void Unsubscribe()
        {
            // The guard allows Unsubscribe to be called before Initialize has set the engine.
            if (_reelEngine != null)
            {
                _reelEngine.ReelStoped -= ReelEngineOnReelStoped;
                _reelEngine.SlotsAccelerated -= ReelEngineOnSlotsAccelerated;
            }
        }
    }
}
