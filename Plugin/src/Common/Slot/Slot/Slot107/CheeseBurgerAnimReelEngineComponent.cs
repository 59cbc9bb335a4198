/*
 * Switches a multi-engine machine between its animation reel engine (the one at index 3) and all
 * the others, but only when the current spin response has win lines. Run first writes the
 * response's view reels into the drawable index of the main engine's stopped entities, then shows
 * engine 3. The two action properties show or hide engine 3 later in a sequence.
 * ProcessEnvironment caches the index and the engine list these need, so it must run first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.MultiEngine;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;


namespace Plugin.Common.Slot.Slot.Slot107
{
    internal class CheeseBurgerAnimReelEngineComponent : EnvironmentComponent, IRunnerComponent
    {
        private Index _drawIndex;
        private ReadOnlyCollection<ReelEngine> _reelEngines;
        private MultiEngineMachineEnvironment _multiEnviroment;

        /// <summary>
        /// Each get returns a new action. Availability is checked when the action runs, against
        /// whatever response is current then.
        /// </summary>
        public AbstractIntervalAction DisableAnimEngine
        {
            get
            {
                return new FuncAction(() =>
                {
                    if (!IsAvailable)
                    {
                        return;
                    }
                    SetActiveAnimEngine(false);
                });
            }
        }

        public AbstractIntervalAction EnableAnimEngine
        {
            get
            {
                return new FuncAction(() =>
                {
                    if (IsAvailable)
                    {
                        SetActiveAnimEngine(true);
                    }
                });
            }
        }

        /// <summary>
        /// A null response, null win lines or an empty win line list all make the actions and Run
        /// do nothing.
        /// </summary>
        private bool IsAvailable
        {
            get
            {
                var spinResponse = GameStateMachine.Stop.CurrentResponse;

                return spinResponse != null &&
                       spinResponse.WinLines != null &&
                       spinResponse.WinLines.Count > 0;
            }
        }


        public void Run(Awaiter<bool> awaiter)
        {
            if (IsAvailable)
            {
                SetViewReels(GameStateMachine.Stop.CurrentResponse.ViewReels);
                SetActiveAnimEngine(true);
            }
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _multiEnviroment = (MultiEngineMachineEnvironment)MachineEnvironment;
            _drawIndex = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            _reelEngines = _multiEnviroment.MultiReelEngines.ReelEngines;
        }

        /// <summary>
        /// The outer index is the reel and the inner index is the row. Cells whose stopped entity
        /// is null are skipped.
        /// </summary>
        private void SetViewReels(List<List<int>> viewReels)
        {
            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    var entity = MachineEnvironment.ReelEngine.GetStopedEntity(i, j);
                    if (entity != null)
                    {
                        entity.Set(_drawIndex, viewReels[i][j]);
                    }
                }
            }
        }

        /// <summary>
        /// Engine 3 takes enable and every other engine takes its negation. True shows only engine
        /// 3; false hides it and reactivates the rest. With fewer than four engines, no engine
        /// takes the enable value.
        /// </summary>
        private void SetActiveAnimEngine(bool enable)
        {
            for (int i = 0; i < _reelEngines.Count; i++)
            {
                if (i == 3)
                {
                    _reelEngines[i].Active = enable;
                }
                else
                {
                    _reelEngines[i].Active = !enable;
                }
            }
        }
    }
}
