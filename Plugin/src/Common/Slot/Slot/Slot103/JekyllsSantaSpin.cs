/*
 * Builds the reel-stop sequence for a spin with anticipation. Reels stop one by one after a delay.
 * For each anticipation icon, the plan counts matching icons on its reel set: one icon short of a
 * win it speeds up later reels and starts anticipator effects and sounds, and once a win is out of
 * reach it stops them. The whole plan is laid out up front from the known result in viewReels and
 * then runs in list order. While it runs, a stop-reel sound is replayed on every
 * ReelDirectionChange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Slot.Slot77;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot103
{
    public static class JekyllsSantaSpin
    {
        public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config,
            ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds)
        {
            // Per anticipator, these hold the matching icons seen so far, the reels of its set
            // visited so far, and whether it is no longer tracked.
            int[] anticipatorCount = new int[config.AnticipationIcons.Length];
            int[] minIcons = new int[config.AnticipationIcons.Length];
            bool[] isFinished = new bool[config.AnticipationIcons.Length];
            
            List<AbstractIntervalAction> compositions = new List<AbstractIntervalAction>();
            Vector2D velocity = new Vector2D(0, config.AnticipatedSpinSpeed);

            // Stopping before playing restarts the sound if it is already playing. The event
            // argument is ignored.
            Action<int> playstop = obj =>
            {
                BaseSoundSceneObject reelSound = sounds.GetStopReelSound();
                if (reelSound != null)
                {
                    reelSound.Stop();
                    reelSound.Play();
                }
            };
            
            // The handler is attached when the sequence starts running, not when it is built.
            compositions.Add(new FuncAction(() => engine.ReelDirectionChange += playstop));

            for (int reel = 0; reel < viewReels.Count; reel++)
            {
                int closureReel = reel;
                // The delay slot is remembered so it can be lengthened if an anticipation is under
                // way when this reel is reached.
                int delayPos = compositions.Count; 
                compositions.Add(ActionPlans.Delay(spinConfig.SpinStopDelay));
                compositions.Add(new FuncAction(() => engine.Stop(closureReel, viewReels[closureReel])));
                // Actions inserted at this position run straight after this reel's stop request,
                // ahead of actions appended for this reel by other anticipators.
                int insertPos = compositions.Count;

                for (int anticipatorNum = 0; anticipatorNum < config.AnticipationIcons.Length; anticipatorNum++)
                {
                    if (isFinished[anticipatorNum])
                        continue;
                    if (Array.IndexOf(config.AnticipationReels[anticipatorNum], reel) == -1)
                        continue;
                    
                    minIcons[anticipatorNum]++;
                    int closureAnticipator = anticipatorNum;

                    // If the count already reached MinIconsForWin[0] - 1 before this reel, its
                    // pre-stop delay becomes ContinueDurationAnticipating. For example, with a
                    // threshold of 3, two icons seen make the next reel wait longer. The first
                    // threshold is used for all anticipators.
                    if (anticipatorCount[closureAnticipator] >= config.MinIconsForWin[0] - 1)
                    {
                        compositions[delayPos] = ActionPlans.Delay(config.ContinueDurationAnticipating);
                    }

                    // Additional icons count as a match only when the array has an entry at this
                    // anticipator's index.
                    bool hasAdditionalIcon = config.AdditionalAnticipationIcons != null && config.AdditionalAnticipationIcons.Length > anticipatorNum &&
                                             viewReels[reel].Any(x => config.AdditionalAnticipationIcons[anticipatorNum].Contains(x));

                    if (viewReels[reel].Contains(config.AnticipationIcons[anticipatorNum]) || hasAdditionalIcon)
                    {
                        anticipatorCount[closureAnticipator]++;
                        
                        // The match that brings the count to exactly one short of a win adds a
                        // step that waits for this reel, plays the acceleration sound and speeds
                        // up every later reel. Other matches only wait for the stop.
                        if (anticipatorCount[closureAnticipator] == config.MinIconsForWin[0] - 1)
                        {
                            List<AbstractIntervalAction> acts = new List<AbstractIntervalAction>();
                            
                            acts.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                            acts.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
                            acts.Add(new FuncAction(() =>
                            {
                                for (int nextReel = closureReel + 1; nextReel < engine.ReelConfig.ReelCount; nextReel++)
                                    engine.ChangeVelocity(nextReel, velocity, config.AcceleratedDuration);
                            }));
                            
                            compositions.Insert(insertPos, new SequenceAction(acts));
                        }
                        else
                        {
                            compositions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                        }
                        
                        int activatorIndex = anticipatorNum;

                        compositions.Add(
                            new FuncAction(
                                () =>
                                {
                                    // Each matching reel starts the anticipator effect and its
                                    // sound, looked up by reel and anticipator number.
                                    anticipatorActivators[activatorIndex].Start(closureReel, closureAnticipator, config.AnticipationIcons[closureAnticipator], config.AnticipationIcons[closureAnticipator]);
                                    BaseSoundSceneObject snd = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
                                    snd?.Play();
                                }));

                        // A match never finishes the anticipator.
                        continue;
                    }
                    
                    // Tracking continues while the set's unvisited reels could still reach the
                    // threshold. For example, 5 reels in the set, 3 visited and 1 found gives
                    // 5-3+1=3, which keeps going with a threshold of 3; with 0 found the result is
                    // 2 and the anticipator ends.
                    if (config.AnticipationReels[anticipatorNum].Length - minIcons[anticipatorNum] + anticipatorCount[closureAnticipator] >= config.MinIconsForWin[0])
                        continue;

                    // Effects and sounds are stopped only for an anticipator that showed at least
                    // one icon.
                    if (anticipatorCount[closureAnticipator] > 0)
                    {
                        compositions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                        compositions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                        
                        int activatorIndex = anticipatorNum;
                        // The effects are stopped only when isLose is true, but the sounds are
                        // stopped in every case.
                        bool isLose = anticipatorCount[anticipatorNum] < config.MinIconsForWin[0];
                        
                        compositions.Add(
                            new FuncAction(
                                () =>
                                {
                                    for (int reelNum = 0; reelNum < config.AnticipationReels[closureAnticipator].Length; reelNum++)
                                    {
                                        if (isLose)
                                            anticipatorActivators[activatorIndex].Stop(config.AnticipationReels[closureAnticipator][reelNum], closureAnticipator, config.AnticipationIcons[closureAnticipator], closureAnticipator);

                                        BaseSoundSceneObject snd = sounds.GetAnticipatorSound(reelNum, closureAnticipator);
                                        snd?.Stop();
                                    }
                                }));
                    }

                    // Later reels skip this anticipator once it is finished.
                    isFinished[anticipatorNum] = true;
                }
            }

            // The sequence ends only after the last reel stops; then it silences acceleration and
            // detaches the stop-sound handler.
            compositions.Add(ActionPlans.Spin.WaitForStopReel(engine, engine.ReelConfig.ReelCount - 1));
            compositions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
            compositions.Add(new FuncAction(() => engine.ReelDirectionChange -= playstop));

            return new SequenceAction(compositions);
        }
    }
}
