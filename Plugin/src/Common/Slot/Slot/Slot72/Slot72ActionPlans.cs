/*
 * Builds one sequential action that stops the reels left to right and drives anticipation effects.
 * For each reel it queues a delay and a stop. Then, for each anticipation icon whose reel list
 * includes that reel, it adds icon counts taken from viewReels. These counts are computed while
 * the plan is built, not while it plays. It inserts a step that waits for the reel, plays the
 * acceleration sound and speeds up the later reels. It also starts the activator and sound, and
 * ends them once a win is out of reach. A stop-sound handler is attached at the start of the
 * sequence and detached only by its final step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.Slot.Slot72
{
	public static class Slot72ActionPlans
	{
        public static class Spin
        {
            /// <summary>
            /// Used with the reel-3 early exit: if even this many icons on the remaining reel
            /// cannot reach MinIconsForWin[0], the anticipation ends at reel 3.
            /// </summary>
            const int _MAX_WIN_ICONS_PER_LAST_REEL = 3;
            const int _LAST_POSSIBLE_FOR_WIN_REEL_INDEX = 3;

            public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds)
            {
                int[] anticipatorsMatched = new int[config.AnticipationIcons.Length];
                // Running total of each anticipation icon over the reels processed so far, indexed
                // like config.AnticipationIcons.
                int[] count = new int[config.AnticipationIcons.Length];
                List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
                Vector2D velocity = new Vector2D(0f, config.AnticipatedSpinSpeed);
                // Plays the stop-reel sound each time ReelDirectionChange fires; the int argument
                // is ignored.
                Action<int> playstop = delegate(int obj)
                {
                    var item = sounds.GetStopReelSound();
                    if(item != null)
                    {
                        item.Play();
                    }
                };
                // The subscription happens when this action runs, not while the plan is built. The
                // FuncAction near the end removes it again.
                actions.Add(new FuncAction(delegate { engine.ReelDirectionChange += playstop; }));
                for (int reelNumber = 0; reelNumber < viewReels.Count; reelNumber++)
                {
                    // Copied so each lambda captures this reel's index rather than the loop
                    // variable's final value.
                    var closureReel = reelNumber;
                    // Remembers the delay slot so it can later be swapped for
                    // ContinueDurationAnticipating.
                    int waitIndex = actions.Count;
                    actions.Add(ActionPlans.Delay(spinConfig.SpinStopDelay));
                    actions.Add(new FuncAction(() => engine.Stop(closureReel, viewReels[closureReel])));

                    // Created at most once per reel through the ?? assignment, so every
                    // anticipator on the same reel reuses one delegate.
                    Action anticipatorEntered = null;

                    // Insertion point right after this reel's Stop action. A later Insert at the
                    // same index lands before an earlier one, and all inserted steps precede the
                    // activator actions appended below.
                    int playIndex = actions.Count;
                    for (int anticipatorNum = 0; anticipatorNum < config.AnticipationIcons.Length; ++anticipatorNum)
                    {
                        if (Array.IndexOf(config.AnticipationReels[anticipatorNum], reelNumber) != -1)
                        {
                            anticipatorsMatched[anticipatorNum]++;
                            var closureAnticipator = anticipatorNum;
                            // The count is checked before this reel's icons are added. So the
                            // longer delay applies only when earlier reels already showed the
                            // icon.
                            if (count[closureAnticipator] >= 1)
                            {
                                actions[waitIndex] = ActionPlans.Delay(config.ContinueDurationAnticipating);
                            }
                            if (viewReels[reelNumber].Contains(config.AnticipationIcons[anticipatorNum]))
                            {
                                // Adds every occurrence on this reel, not only presence; two icons
                                // on one reel add 2.
                                count[closureAnticipator] += viewReels[reelNumber].Count(item => item == config.AnticipationIcons[anticipatorNum]);
                                List<AbstractIntervalAction> actionsToPlay = new List<AbstractIntervalAction>();
                                actionsToPlay.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                actionsToPlay.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
                                actionsToPlay.Add(new FuncAction(anticipatorEntered ?? (anticipatorEntered = () =>
                                {
                                    // Only reels after the current one are sped up; reels already
                                    // stopped are untouched.
                                    for (int j = closureReel + 1; j < engine.ReelConfig.ReelCount; ++j)
                                    {
                                        engine.ChangeVelocity(j, velocity, config.AcceleratedDuration);
                                    }
                                })));
                                actions.Insert(
                                    playIndex,
                                    new SequenceAction(actionsToPlay)
                                );
                                int activatorIndex = anticipatorNum;
                                actions.Add(new FuncAction(() =>
                                {
                                    anticipatorActivators[activatorIndex].Start(closureReel, closureAnticipator, -1, config.AnticipationIcons[closureAnticipator]);
                                    Evtero.Scene.BaseSoundSceneObject a = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
                                    if(a != null)
                                    {
                                        a.Play();
                                    }
                                }));
                            }
                            // && binds tighter than ||. The condition is true on the last reel
                            // when some but too few icons appeared. It is also true on reel index
                            // 3 when the count is below MinIconsForWin[0] - 3. Example with a
                            // minimum of 5: a count of 1 at reel 3 gives 1 < 2, true; a count of 2
                            // gives false. Every anticipator is compared with MinIconsForWin[0].
                            var condition = (closureReel == viewReels.Count - 1 && count[closureAnticipator] < config.MinIconsForWin[0] && count[closureAnticipator] != 0) || closureReel == _LAST_POSSIBLE_FOR_WIN_REEL_INDEX &&
                                count[closureAnticipator] < config.MinIconsForWin[0] - _MAX_WIN_ICONS_PER_LAST_REEL;
                            if (condition)
                            {
                                actions.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                                var activatorIndex = anticipatorNum;
                                // Fixed at build time. Activators are stopped only on a loss,
                                // while the anticipator sounds are stopped either way.
                                var isLose = count[anticipatorNum] < config.MinIconsForWin[0];
                                actions.Add(new FuncAction(() =>
                                {
                                    for (int j = 0; j < config.AnticipationReels[closureAnticipator].Length; ++j)
                                    {
                                        if (isLose)
                                        {
                                            anticipatorActivators[activatorIndex].Stop(
                                                    config.AnticipationReels[closureAnticipator][j],
                                                    closureAnticipator,
                                                    -1,
                                                    closureAnticipator
                                            );
                                        }
                                        
                                        Evtero.Scene.BaseSoundSceneObject a = sounds.GetAnticipatorSound(j, closureAnticipator);
                                        if(a != null)
                                        {
                                            a.Stop();
                                        }
                                    }
                                }));
                            }
                        }
                    }

                }
                // After the final reel stops, every anticipator sound on every configured reel and
                // the acceleration sound are stopped, then the handler is detached.
                actions.Add(ActionPlans.Spin.WaitForStopReel(engine, engine.ReelConfig.ReelCount - 1));
                actions.Add(new FuncAction(() =>
                        {
                            for (int j = 0; j < config.AnticipationIcons.Length; ++j)
                            {
                                for (int i = 0; i < config.AnticipationReels[j].Length; ++i)
                                {
                                    var item = sounds.GetAnticipatorSound(config.AnticipationReels[j][i], j);
                                    if(item != null)
                                    {
                                        item.Stop();
                                    }
                                }
                            }
                        }));
                actions.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                actions.Add(new FuncAction(() => engine.ReelDirectionChange -= playstop));
                return new SequenceAction(actions);
            }
		}
	}
}
