/*
 * Builds the reel stop sequence for an anticipated spin. Every decision is made while the plan is
 * built, from the final viewReels, and the returned actions only replay those decisions. Reels are
 * handled in order. Each gets a stop delay, a wilds delay and a stop command, and then each
 * anticipation icon is checked against it. The counters checkedIcons, winIcons and isCompleted
 * carry state from one reel to the next. When an icon is one hit short of a win, the later reels
 * are accelerated and activators started. When a win can no longer happen, its activators and
 * sounds are stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;

namespace Plugin.Common.Slot.Slot.Slot90
{
    class MermaidFantasyAnticipatorAnimation
    {
        public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels,
            IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds)
        {
            // For each anticipation icon: how many of its reels have been checked, how many
            // contained it, and whether its outcome is already decided.
            var checkedIcons = new int[config.AnticipationIcons.Length];
            var winIcons = new int[config.AnticipationIcons.Length];
            var isCompleted = new bool[config.AnticipationIcons.Length];
            var actions = new List<AbstractIntervalAction>();

            var velocity = new Vector2D(0, config.AnticipatedSpinSpeed);

            // Restarts the stop-reel sound on every ReelDirectionChange. It is subscribed by the
            // first action and removed by the last, so both must stay in the sequence.
            Action<int> playstop = obj =>
            {
                var sound = sounds.GetStopReelSound();
                if (sound != null)
                {
                    sound.Stop();
                    sound.Play();
                }

            };
            actions.Add(new FuncAction(() => engine.ReelDirectionChange += playstop, true));
            for (var i = 0; i < viewReels.Count; i++)
            {
                var closureReel = i;
                // Remembers the slot of this reel's stop delay so a longer anticipation delay can
                // replace it.
                var lastAct = actions.Count;
                actions.Add(ReelsEngine.BaseGame.ActionPlans.Delay(spinConfig.SpinStopDelay));
                actions.Add(MermaidFantasyUtils.GetReelWildsDelay(closureReel));
                actions.Add(new FuncAction(() => engine.Stop(closureReel, viewReels[closureReel]), true));
                // Actions inserted here run after this reel's stop command but before anything
                // appended later for the same reel.
                var insertIndex = actions.Count;

                for (int j = 0; j < config.AnticipationIcons.Length; j++)
                {
                    // Only reels listed in this icon's AnticipationReels are counted, and only
                    // until its outcome is decided.
                    if (!isCompleted[j] && Array.IndexOf(config.AnticipationReels[j], i) != -1)
                    {
                        checkedIcons[j]++;
                        var closureAnticipator = j;
                        // MinIconsForWin[0] is the threshold for every anticipation icon. If
                        // earlier reels already supplied threshold − 1 hits, this reel's stop
                        // delay becomes ContinueDurationAnticipating; with a threshold of 3, each
                        // reel after the second hit waits longer.
                        if (winIcons[closureAnticipator] >=
                            config.MinIconsForWin[0] - 1)
                        {
                            actions[lastAct] =ReelsEngine.BaseGame.ActionPlans.Delay(config.ContinueDurationAnticipating);
                        }
                        // A hit means the icon appears anywhere in this reel's visible column.
                        if (viewReels[i].Contains(config.AnticipationIcons[j]))
                        {
                            winIcons[closureAnticipator]++;

                            // On the hit that reaches exactly threshold − 1, the plan waits for
                            // this reel to stop, plays the acceleration sound, and changes every
                            // later reel to AnticipatedSpinSpeed over AcceleratedDuration.
                            if (winIcons[closureAnticipator] ==
                                config.MinIconsForWin[0] - 1)
                            {
                                var seq = new List<AbstractIntervalAction>();
                                seq.Add(ReelsEngine.BaseGame.ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                seq.Add(Sounds.Play(sounds.GetReelAccelerationSound()));
                                seq.Add(new FuncAction(() =>
                                {
                                    for (var a = closureReel + 1; a < engine.ReelConfig.ReelCount; a++)
                                    {
                                        engine.ChangeVelocity(a, velocity, config.AcceleratedDuration);
                                    }
                                }, true));
                                actions.Insert(insertIndex, new SequenceAction(seq, true));                               
                            }
                            else
                            {
                                // On other hits the plan only waits for this reel to stop before
                                // starting the activator.
                                actions.Add(ReelsEngine.BaseGame.ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                            }

                            var activatorIndex = j;
                            // Each reel that holds the icon gets its activator and anticipator
                            // sound started, with that reel and the icon id.
                            actions.Add(new FuncAction(() =>
                            {
                                anticipatorActivators[activatorIndex].Start(closureReel, closureAnticipator, -1,
                                    config.AnticipationIcons[closureAnticipator]);
                                var sound = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
                                if (sound != null)
                                {
                                    sound.Play();
                                }
                            }, true));
                        }
                        else if (config.AnticipationReels[j].Length - checkedIcons[j] +
                                 winIcons[closureAnticipator] <
                                 config.MinIconsForWin[0])
                        {
                            // Activators were started only on hits, so cleanup is added only if at
                            // least one hit occurred.
                            if (winIcons[closureAnticipator] != 0)
                            {
                                var activatorIndex = j;
                                actions.Add(ReelsEngine.BaseGame.ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                actions.Add(Sounds.Stop(sounds.GetReelAccelerationSound()));
                                var isLose = winIcons[j] < config.MinIconsForWin[0];
                                actions.Add(new FuncAction(() =>
                                {
                                    for (var a= 0; a < config.AnticipationReels[closureAnticipator].Length; a++)
                                    {
                                        if (isLose)
                                        {
                                            anticipatorActivators[activatorIndex].Stop(config.AnticipationReels[closureAnticipator][a],
                                            closureAnticipator, -1, closureAnticipator);
                                        }
                                        var sound = sounds.GetAnticipatorSound(config.AnticipationReels[closureAnticipator][a], closureAnticipator);
                                        if (sound != null)
                                        {
                                            sound.Stop();  
                                        }
                                    }

                                }, true));
                            }
                            // Marks the icon as decided, so later reels no longer count toward it
                            // or change delays for it.
                            isCompleted[j] = true;
                          
                           
                        }
                    }
                }
            }
            // After the last reel stops, every anticipator sound on every configured reel is
            // stopped, whether or not it was started.
            actions.Add(ReelsEngine.BaseGame.ActionPlans.Spin.WaitForStopReel(engine, engine.ReelConfig.ReelCount - 1));
            actions.Add(new FuncAction(() =>
            {
                for (var j = 0; j < config.AnticipationIcons.Length; j++)
                {
                    for (var i = 0; i < config.AnticipationReels[j].Length; i++)
                    {
                        var sound =
                         sounds.GetAnticipatorSound(config.AnticipationReels[j][i], j);
                        if (sound != null)
                        {
                            sound.Stop();
                        }

                    }
                }
            }, true));
            actions.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
            actions.Add(new FuncAction(() => engine.ReelDirectionChange -= playstop, true));
            return new SequenceAction(actions, true);
        }
    }
}
