/*
 * Drives the "wild" feature scene object during each spin and sends popup open and close messages.
 * When a request finishes, MakeRequestExited checks the last reel for a wild; if one is there, it
 * sends PopupIsOpened and adds the listed icons to the wild icons if none of them is there yet.
 * When the last reel stops, the object receives an anim_<row> event. When its show state ends, a
 * PopupIsClosed message may follow, depending on the stop response.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Common.Slot.Slot.Slot69
{
    public class KingGoldWildFeatureComponent : SlotComponent
    {
        private SceneObject _wildFeatureObject;
        private AbstractIntervalAction _actionWildToShow;

        /// <summary>
        /// These subscriptions are removed in Unsubscribe; the "wild" object and "show" state are
        /// the same ones the action plan builder waits on.
        /// </summary>
        public override void Initialize()
        {

            _wildFeatureObject = MachineEnvironment.SlotScene.FindById<SceneObject>("wild");
            _actionWildToShow = _wildFeatureObject.StateMachine.FindStateById("show").EnterAction;
            _actionWildToShow.Done += ActionWildToShowOnDone;

            MachineEnvironment.ReelEngine.ReelStoped += ReelStopped;
            GameStateMachine.MakeRequest.Exited += MakeRequestExited;
        }

        private void ActionWildToShowOnDone()
        {
            if (GameStateMachine != null)
            {
                var spinResponse = GameStateMachine.Stop.CurrentResponse;
                // Returns early when the response has no free spins left but some were awarded in
                // total.
                if (spinResponse.FreeSpins.Count == 0 &&
                    spinResponse.TotalFreeSpins > 0)
                {
                    return;
                }
                // A null WinType also counts as not NORMAL. Example: with 5 columns, a win line of
                // 5 icons suppresses PopupIsClosed.
                if (spinResponse.WinType == null ||
                    spinResponse.WinType != "NORMAL")
                {
                    if (!spinResponse.WinLines.Any(line => line.IconsIndexes.Count == MachineEnvironment.SlotParams.SlotColumns))
                    {
                        MachineEnvironment.EventAggregator.SendMessage<PopupIsClosed>();
                    }
                }
            }
        }

        public override void Unsubscribe()
        {
            if (MachineEnvironment != null &&
                MachineEnvironment.ReelEngine != null)
            {
                MachineEnvironment.ReelEngine.ReelStoped -= ReelStopped;
            }
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.Exited -= MakeRequestExited;
            }
            if (_actionWildToShow != null)
            {
                _actionWildToShow.Done -= ActionWildToShowOnDone;
            }
        }

        private void ReelStopped(int obj)
        {
            // obj is the index of the reel that stopped; with 5 reels, only index 4 starts the
            // animation.
            if (obj == MachineEnvironment.ReelEngine.ReelConfig.ReelCount - 1)
            {
                AnimateWildFeature();
            }
        }


        private int GetWildFeatureIndex(IReadOnlyList<List<int>> viewReels)
        {
            // Returns -1 when no wild icon is on the last reel, and also when only a wild other
            // than WildIcons[0] is there.
            if (!viewReels[viewReels.Count - 1].Any(i => MachineEnvironment.SlotParams.WildIcons.Any(p => p.IconIndex == i)))
            {
                return -1;
            }
            return
                    viewReels[viewReels.Count - 1].IndexOf(MachineEnvironment.SlotParams.WildIcons[0].IconIndex);
        }

        private void MakeRequestExited()
        {
            var viewReels = GameStateMachine.MakeRequest.CurrentResponse.ViewReels;
            if (GetWildFeatureIndex(viewReels) >= 0)
            {
                MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
                // Adds the listed icons only when none of them is already a wild icon, so repeated
                // spins add no duplicates.
                if (MachineEnvironment.SlotParams.WildIcons.Count(i => KingOfGoldConstants.IconsToBecomeWild.Contains(i.IconIndex)) == 0)
                {
                    for (int i = 0; i < KingOfGoldConstants.IconsToBecomeWild.Count; i++)
                    {
                        MachineEnvironment.SlotParams.WildIcons.Add(new IconDescr(KingOfGoldConstants.IconsToBecomeWild[i]));
                    }
                }
            }
        }

        private void AnimateWildFeature()
        {
            // The row is recomputed from the request response; a wild in row 2 posts anim_2.
            var index = GetWildFeatureIndex(GameStateMachine.MakeRequest.CurrentResponse.ViewReels);
            if (index >= 0)
            {
                MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
                PostEventToFeatureObject(_wildFeatureObject, "anim_" + index);
            }
        }

        private static void PostEventToFeatureObject(SceneObject featureObject, string state)
        {
            featureObject.PostStateMachineEvent(state);
        }
    }
}
