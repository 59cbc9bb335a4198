/*
 * Installs a MobyDickWildActivator as the environment's wild activator. On each entry into the
 * MakeRequest state, it passes the activator the pixel positions of whale wilds found in winning
 * lines during regular free spins. ProcessEnvironment adds an icon holder for the static wild
 * icons under the animated-icon holder and subscribes to the state machine. Load must run first to
 * supply the scene, params and slot state. Positions come from the current response passed to the
 * event.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot.Slot57;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot101
{
    #region usings

    #endregion

    internal class MobyDickWildActivatorComponent : EnvironmentComponent
    {
        private Evtero.Scene.SceneObject _slotScene;
        private IGraphicsSlotParams _slotParams;
        private GameStateMachine<SpinResponse> _gameStateMachine;
        private Plugin.Common.Slot.Common.Infra.SlotStateProvider _slotState;
        private ReelsEngine.IReelsConfig _reelConfig;
        private MobyDickWildActivator _wildActivator;

        public override void Load(LoadContext context)
        {
            _slotScene = context.Scene;
            _slotParams = context.SlotParams;
            _slotState = context.SlotState;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _reelConfig = environment.ReelConfig;
            _gameStateMachine = environment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameStateMachine.MakeRequest.ParamedEntered += MakeRequestOnParamedEntered;
            SceneObject tapeIconHolderRoot =
                _slotScene.BFSearch<SceneObject>(_slotParams.ResourceConvention.AnimIconHolderName);
            var descriptionHolder = new IconsSceneObject(_slotScene.Game);
            tapeIconHolderRoot.AddChild(descriptionHolder);
            _wildActivator = new MobyDickWildActivator(environment.ReelEngine, descriptionHolder);
            environment.WildActivator = _wildActivator;
        }

        private void MakeRequestOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // When not in regular free spins, or when there are no win lines, the activator keeps
            // whatever positions it had.
            if (current != null && current.WinLines != null && _slotState.IsRegularFreespins)
            {
                List<int> used = new List<int>();
                List<Vector2D> positions = new List<Vector2D>();
                List<List<int>> viewReels = current.ViewReels;
                foreach (Line line in current.WinLines)
                {
                    foreach (int indexes in line.IconsIndexes)
                    {
                        // Cell indexes are row-major. With 5 columns, index 7 gives x = 2 and y =
                        // 1, so the position is (2 × symbol width, 1 × symbol height).
                        int x = indexes%_slotParams.SlotColumns;
                        int y = indexes/_slotParams.SlotColumns;
                        // used stops a cell that appears in several win lines from being added
                        // more than once.
                        if (viewReels[x][y] == MobyDickConstants.FreeSpinsWildWhaleIcon && !used.Contains(indexes))
                        {
                            used.Add(indexes);
                            positions.Add(new Vector2D(_reelConfig.SymbolSize.X*x, _reelConfig.SymbolSize.Y*y));
                        }
                    }
                }
                _wildActivator.SetWildsPositions(positions);
            }
        }

        public override void Unsubscribe()
        {
            if (_gameStateMachine != null)
            {
                // The null check covers Unsubscribe being called before ProcessEnvironment has
                // run.
                _gameStateMachine.MakeRequest.ParamedEntered -= MakeRequestOnParamedEntered;
            }
        }
    }
}
