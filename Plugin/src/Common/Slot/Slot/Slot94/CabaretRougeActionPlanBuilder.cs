/*
 * Builds the reel action plans for this slot. While IsRespins is set, a line win plays wild
 * starts, line animation with sound, then wild stops, and afterwards sends SpinPressed itself
 * unless IsSkip was raised; otherwise the base builder is used. The anticipated stop plan stops
 * reels one by one, counts anticipation icons per anticipator, speeds up later reels once a win is
 * one icon away, starts icon animations and sounds where icons land, and cancels an anticipator
 * once its win is out of reach.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using static Plugin.Common.Slot.Events.FooterEvents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot94
{
    internal class CabaretRougeActionPlanBuilder : BaseActionPlanBuilder
    {
        #region Properties

        /// <summary>
        /// Both flags are set from outside by the respin event component; IsSkip is read when the
        /// respin sequence finishes, not when it is built.
        /// </summary>
        public bool IsRespins { get; set; }
        public bool IsSkip { get; set; }
        #endregion

        #region Overriden members

        /// <summary>
        /// Empty override, so this builder adds no per-line wild animations.
        /// </summary>
        protected override void InsertWildAnimations(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds,
            List<AbstractIntervalAction> stopWilds, AnimationLinesDataItem item, int closureReel, int wildPosition,
            int wildIndex, int lineIndex)
        {
        }

        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds,
            List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            if (IsRespins)
            {
                // Clearing the flag here means a skip from an earlier respin cannot suppress the
                // automatic spin of this one.
                IsSkip = false;
                var list = new List<AbstractIntervalAction>();
                list.Add(new ParallelAction(startWilds));
                list.Add(new ParallelAction(new[]
                {
                    ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data,
                        animationName, config.BlinkDuration, config.BlinkIterations,
                        WildIcons, WildEnumerator, viewReels, wildActivator),
                    ActionPlans.Sounds.StartLineSound(engine, data, animationName,
                        config.BlinkDuration, blinkIterations, sounds, WildIcons,
                        WildEnumerator, viewReels, wildActivator)
                }));
                list.Add(new ParallelAction(stopWilds));
                // The lambda reads IsSkip when the action runs, so a skip sent while the line
                // animation plays prevents the automatic SpinPressed.
                list.Add(new FuncAction(() =>
                {
                    if (!IsSkip)
                    {
                        _eventAggregator.SendMessageAsync<SpinPressed>();
                    }
                }));

                return list;
            }

            return base.MakeRegularLineSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds,
                blinkIterations);
        }
        #endregion

        #region Constructor

        public CabaretRougeActionPlanBuilder(ReelEngine engine, ILineModel lineModel,
            IReelsLinesObject lineRenderer, FastString animationName,
            IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, IEventAggregator eventAggregator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator,
                wildIcons, wildEnumerator)
        {
            _eventAggregator = eventAggregator;
        }
        #endregion

        #region Private fields

        /// <summary>
        /// Set once in the constructor; used only to post SpinPressed after respin wins.
        /// </summary>
        private IEventAggregator _eventAggregator;
        #endregion

        #region Public members

        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels,
            IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            // The start-spin sound fade runs after the whole anticipated stop plan.
            return new SequenceAction(new List<AbstractIntervalAction>
            {
                AnticipationSpinStop (engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                ActionPlans.Sounds.FadeStop (sounds.GetStartSpinSound ())
            }, true);
        }

        /// <summary>
        /// Expects anticipatorActivators[0] to be a CompositeReelAnimationActivator; the first
        /// AnticipateIconActivator inside it, if there is one, is used for the landed-icon
        /// animations.
        /// </summary>
        public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels,
            IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators,
            IReelSoundModel sounds)
        {
            var compositeActivator = anticipatorActivators [0] as CompositeReelAnimationActivator;
            AnticipateIconActivator iconActivator = null;
            foreach (var pActivator in compositeActivator.WrapedActivators)
            {
                var icon = pActivator as AnticipateIconActivator;
                if (icon != null)
                {
                    iconActivator = icon;
                    break;
                }
            }

            // For each anticipator: countShowedAnticipators counts its reels reached so far that
            // show its icon. countUnshowedAnticipators counts all its reels reached so far,
            // whether or not they show it. stopedAnticipators marks anticipators whose win is out
            // of reach, and later reels ignore them.
            var countShowedAnticipators = new int[config.AnticipationIcons.Length];
            var countUnshowedAnticipators = new int[config.AnticipationIcons.Length];
            var stopedAnticipators = new bool[config.AnticipationIcons.Length];

            var plans = new List<AbstractIntervalAction>();
            var velocity = new Vector2D(0, config.AnticipatedSpinSpeed);

            // Restarts the stop-reel sound on every reel direction change; it is subscribed at the
            // start of the plan and removed at its end, so both actions must stay in the sequence.
            System.Action<int> playstop = (obj) =>
                    {
                        var ss = sounds.GetStopReelSound();
                        if (ss != null)
                        {
                            ss.Stop();
                            ss.Play();
                        }

                    };

            plans.Add(new FuncAction(() =>
                {
                    engine.ReelDirectionChange += playstop;
                }));

            for(int r = 0, countReels = viewReels.Count; r < countReels; ++r)
            {
                // Copies are taken because the delegates run later, and a lambda capturing a
                // for-loop variable would see its final value.
                var closureReel = r;

                // The position of the delay is recorded so it can be swapped for
                // ContinueDurationAnticipating if this reel turns out to be anticipated.
                var indexSpinStopAction = plans.Count;
                plans.Add(ActionPlans.Delay(spinConfig.SpinStopDelay));

                plans.Add(new FuncAction(delegate
                {
                    engine.Stop(closureReel, viewReels[closureReel]);
                }));

                // The acceleration sequence is inserted here, right after this reel's Stop call
                // and before any waits added later for this reel.
                var indexOfAccelerationPoint = plans.Count;

                for(int i = 0, ln = config.AnticipationIcons.Length; i < ln; ++i)
                {
                    if (!stopedAnticipators[i] && (Array.IndexOf(config.AnticipationReels[i], r) != -1))
                    {
                        countUnshowedAnticipators[i]++;

                        var closureAnticipator = i;
                        // With MinIconsForWin[0] = 3, once two earlier reels showed the icon, each
                        // further reel of this anticipator stops after
                        // ContinueDurationAnticipating instead of SpinStopDelay.
                        if (countShowedAnticipators[closureAnticipator] >= (config.MinIconsForWin[0] - 1))
                        {
                            plans[indexSpinStopAction] = ActionPlans.Delay(config.ContinueDurationAnticipating);
                        }

                        if (viewReels[r].Contains(config.AnticipationIcons[i]))
                        {
                            var closureIndex = i;
                            countShowedAnticipators[closureAnticipator]++;

                            // Reached once per anticipator, on the reel whose icon leaves it one
                            // short of a win; with a minimum of 3 and icons on reels 0 and 2, it
                            // fires on reel 2, and reels 3 through the last one speed up.
                            if (countShowedAnticipators[closureAnticipator] == (config.MinIconsForWin[0] - 1))
                            {
                                var acceleratedList = new List<AbstractIntervalAction>();
                                acceleratedList.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                acceleratedList.Add(new FuncAction(delegate
                                {
                                    anticipatorActivators[closureIndex].Start(4, closureAnticipator,
                                        config.AnticipationIcons[closureAnticipator],
                                        config.AnticipationIcons[closureAnticipator]);
                                }));
                                acceleratedList.Add(ActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));

                                acceleratedList.Add(new FuncAction(delegate
                                {
                                    // Every reel after this one changes to AnticipatedSpinSpeed
                                    // over AcceleratedDuration.
                                    for (var j = closureReel + 1; j < engine.ReelConfig.ReelCount; ++j)
                                    {
                                        engine.ChangeVelocity(j, velocity, config.AcceleratedDuration);
                                    }
                                }));

                                plans.Insert(indexOfAccelerationPoint, new SequenceAction(acceleratedList, true));
                            }
                            else
                            {
                                plans.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                            }                            
                            
                            // After the reel stops, the icon animation starts at the first row of
                            // that reel holding the icon; Contains above guarantees the row index
                            // is not negative.
                            plans.Add(new FuncAction(delegate
                            {
                                if (iconActivator != null)
                                {
                                    var selectngView = viewReels[closureReel];
                                    var anticipatorIndex = config.AnticipationIcons[closureAnticipator];
                                    var viewIndex = selectngView.IndexOf(anticipatorIndex);
                                    iconActivator.Start(closureReel, viewIndex, anticipatorIndex, anticipatorIndex);
                                }
                                var sound = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
                                if (sound != null)
                                {
                                    sound.Play();
                                }
                            }));
                        }
                        else if (config.AnticipationReels[i].Length - countUnshowedAnticipators[i] +
                                 countShowedAnticipators[closureAnticipator] < config.MinIconsForWin[0])
                        {
                            // The condition above adds this anticipator's reels still to come to
                            // the icons already shown. With reels {0, 2, 4}, a minimum of 3 and
                            // the icon only on reel 0, at reel 2 that gives 3 - 2 + 1 = 2, which
                            // is below 3, so the anticipator is cancelled. Cleanup actions are
                            // added only if some icon had been shown; the anticipator is marked
                            // stopped either way.
                            if (countShowedAnticipators[closureAnticipator] != 0)
                            {
                                plans.Add(ActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                plans.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));

                                var closureIndex = i;
                                // isLose is computed when the plan is built, not when it runs.
                                var isLose = countShowedAnticipators[i] < config.MinIconsForWin[0];

                                plans.Add(new FuncAction(delegate
                                {
                                    for (var je = 0; je < config.AnticipationReels[closureAnticipator].Length; ++je)
                                    {
                                        if (isLose)
                                        {
                                            anticipatorActivators[closureIndex].Stop(
                                                config.AnticipationReels[closureAnticipator][je],
                                                closureAnticipator, config.AnticipationIcons[closureAnticipator],
                                                closureAnticipator);
                                        }

                                        var sound = sounds.GetAnticipatorSound(je, closureAnticipator);
                                        if (sound != null)
                                        {
                                            sound.Stop();
                                        }
                                    }
                                }));
                            }
                            // Once marked, later reels skip this anticipator entirely.
                            stopedAnticipators[i] = true;
                        }
                    }
                }
            }

            // Waiting for the last reel puts the final cleanup after every reel has landed.
            plans.Add(ActionPlans.Spin.WaitForStopReel(engine, engine.ReelConfig.ReelCount - 1));

            // Stops the anticipator sound on every configured reel of every anticipator, then
            // stops each wrapped activator other than the icon one on the first anticipator's
            // reels.
            plans.Add(new FuncAction(delegate
            {
                for (var i = 0; i < config.AnticipationIcons.Length; ++i)
                {
                    for (var je = 0; je < config.AnticipationReels[i].Length; ++je)
                    {
                        var sound = sounds.GetAnticipatorSound(config.AnticipationReels[i][je], i);
                        if (sound != null)
                        {
                            sound.Stop();
                        }
                    }
                }

                foreach (var action in compositeActivator.WrapedActivators)
                {
                    if (!(action is AnticipateIconActivator))
                    {
                        for (var i = 0; i < config.AnticipationReels[0].Length; ++i)
                        {
                            action.Stop(config.AnticipationReels[0][i], 0, config.AnticipationIcons[0], -1);
                        }
                    }
                }

            }));

            // The acceleration sound is otherwise stopped only when an anticipator is cancelled,
            // so it is stopped here regardless of what landed.
            plans.Add(ActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));

            // Unsubscribes playstop; without this the handler would stay attached after the plan
            // ends.
            plans.Add(new FuncAction(() =>
                    {
                        engine.ReelDirectionChange -= playstop;
                    }));

            return new SequenceAction(plans, true);
        }
        #endregion
    }
}
