/*
 * Substitutes icons with id 2 on the last reel column once the reels stop, and undoes the hiding
 * before the next request. Run reads the Stop state's current response. For each row of the final
 * column holding id 2, it hides the stopped entity and substitutes a new entity with the same id.
 * ShowAllIcons is hooked on MakeRequest Entering and makes every entity visible again.
 * RemoveSubstitutedIcons is hooked on MakeRequest Entered.
 */
using System.Collections.Generic;

using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot.ReelEngineExtentions;

using Evtero.States;

namespace Plugin.Common.Slot.Components
{
    class GameStateMachineSubstituteWildComponent : SubstituteWildComponent, IRunnerComponent
    {
        private GameStateMachine<SpinResponse> _gameStateMachine;

        public override void Initialize()
        {
            _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
            _gameStateMachine.MakeRequest.Entered += RemoveSubstitutedIcons;
            _gameStateMachine.MakeRequest.Entering += ShowAllIcons;
        }

        public override void Unsubscribe()
        {
            if (_gameStateMachine != null)
            {
                _gameStateMachine.MakeRequest.Entered -= RemoveSubstitutedIcons;
                _gameStateMachine.MakeRequest.Entering -= ShowAllIcons;
            }
        }

        protected void ShowAllIcons()
        {
            foreach (var entity in _reelsGame.ReelEngine.EntitiesEngine.GetAllEntities().Array)
            {
                _reelsGame.ReelEngine.SetVisible(entity, true);
            }
        }

        public void Run(Awaiter<bool> awaiter = null)
        {
            // With no response yet, the reels are left untouched.
            if (_gameStateMachine.Stop.CurrentResponse != null)
            {
                List<List<int>> newView = _gameStateMachine.Stop.CurrentResponse.ViewReels;

                // Only the last column is scanned; with five columns, column is 4.
                int column = newView.Count - 1;
                List<int> reel = newView[column];

                for (int row = 0; row < reel.Count; row++)
                {
                    int iconId = reel[row];
                    if (iconId == 2)
                    {
                        _reelsGame.ReelEngine.SetVisible(_reelsGame.ReelEngine.GetStopedEntity(column, row), false);
                        _reelsGame.ReelEngine.SubstituteEntity(column, row, iconId);
                    }
                }
            }
        }
    }
}
