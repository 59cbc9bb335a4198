/*
 * Builds the stop sequence for anticipated spins and, when a wild lands on the last reel, inserts
 * a gold sequence timed against the "wild" scene object's animation. The constructor reads
 * durations from that object's show state and from the first listed icon's transition and blink
 * animations, then lowers the show action's time scale. BuildStopAnticipatedSpinPlan stores the
 * wild's row and creates two WaitActions, which are released by the Done events of the anim_<row>
 * and show states. The gold steps from BuildBecomeGoldAction sit between those two waits. That
 * method walks the reels from last to first, playing transitions, calling
 * KingGoldReelEngine.ForceUpdate and restarting icons, and then BuildStopBlinkingAction stops
 * every visible icon's animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Slot.Renvatra;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using BrivaRix.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot69
{
    public class KingGoldActionPlanBuilder : RegularWildActionPlanBuilder
    {
        /// <summary>
        /// Passed to ForceUpdate as the amount added to the drawable index of each listed icon on
        /// the reel being updated.
        /// </summary>
        private const int GOLD_ICON_INCREMENT = 4;
        private const float DELAY = 100f;
        /// <summary>
        /// Subtracted from the wave duration in both timing formulas, in the same units as the
        /// action durations.
        /// </summary>
        private const float WILD_TO_WAVE_TIME_SHIFT = 625f;

        private const string SHOW_STATE_TEMPLATE = "show";
        private const string TRANSITION_STATE_TEMPLATE = "transition";
        private const string ANIM_TEMPLATE = "anim_{0}";
        private const string WILD_OBJECT_TEMPLATE = "wild";
        private const string BLINK_TEMPLATE = "blink";

        private readonly SceneObject _wildFeatureObject;
        private readonly float _goldenWaveDuration;
        private readonly float _toGoldTransitionDuration;
        private readonly float _blinkDuration;
        private readonly float _goldenWaveTimeScale;
        private readonly List<int> _iconsToBecomeWild;
        private readonly IIconModel _iconModel;

        /// <summary>
        /// Replaced each time a plan with a wild is built; the fire-once handlers set Skip on them
        /// so the sequence moves past the wait.
        /// </summary>
        private WaitAction _waitForGoldenWaveStartAction;
        private WaitAction _waitForGoldenWaveEndAction;

        /// <summary>
        /// Row of the wild on the last reel, or -1 when there is none; it selects the
        /// anim_&lt;row&gt; state.
        /// </summary>
        private int _wildFeatureIndex;

        public KingGoldActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, 
                                         IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, 
                                         List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, ComplexGameComponent rootScene, IIconModel iconModel)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _iconsToBecomeWild = KingOfGoldConstants.IconsToBecomeWild;
            _iconModel = iconModel;
            _wildFeatureObject = rootScene.FindById<SceneObject>(WILD_OBJECT_TEMPLATE);
            _goldenWaveDuration = _wildFeatureObject.StateMachine.FindStateById(SHOW_STATE_TEMPLATE).EnterAction.Duration;
            // Transition length of the first listed icon, padded by 10%, used as the per-reel
            // transition length in the timing formula.
            _toGoldTransitionDuration = (float) (GetIconAnimDuration(_iconsToBecomeWild[0], TRANSITION_STATE_TEMPLATE) * 1.1);
            _blinkDuration = GetIconAnimDuration(_iconsToBecomeWild[0], BLINK_TEMPLATE);
            // First throws if no action key contains "show".
            var showAction = _wildFeatureObject.Actions.First(a => a.Key.ToString().Contains(SHOW_STATE_TEMPLATE)).Value;
            // Example: with a TimeScale of 1, a blink of 500, a wave of 2625 and the shift of 625,
            // 500 / 2000 = 0.25, so the new scale is 1 / 1.25 = 0.8. The larger the blink is
            // relative to the wave minus the shift, the lower the scale.
            _goldenWaveTimeScale = showAction.TimeScale / ((_blinkDuration) / (_goldenWaveDuration - WILD_TO_WAVE_TIME_SHIFT) + showAction.TimeScale);
            showAction.TimeScale = _goldenWaveTimeScale;
        }

        private float GetIconAnimDuration(int iconIndex, string animName)
        {
            return _iconModel.Icon(iconIndex, true).Actions[animName].Duration;
        }

        /// <summary>
        /// Always stops the reels and fades the start-spin sound; the gold steps are appended only
        /// when the last reel shows a wild.
        /// </summary>
        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            var result = new List<AbstractIntervalAction>
                {
                    ActionPlans.Spin.AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                    ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
                };

            _wildFeatureIndex = GetWildFeatureIndex(viewReels);
            if (_wildFeatureIndex >= 0)
            {
                _waitForGoldenWaveStartAction = new WaitAction();
                _waitForGoldenWaveEndAction = new WaitAction();
                // Uses the same anim_<row> state name that the wild feature component posts when
                // the last reel stops.
                var animAction = _wildFeatureObject.StateMachine.FindStateById<AbstractState>(string.Format(ANIM_TEMPLATE, _wildFeatureIndex)).EnterAction;
                var showAction = _wildFeatureObject.StateMachine.FindStateById<AbstractState>(SHOW_STATE_TEMPLATE).EnterAction;

                // When the anim state finishes, the first wait is skipped so the gold steps start;
                // when the show state finishes, the second wait lets the plan end.
                Utils.SubscribeFireOnceEvent(
                    a => animAction.Done += a,
                    a => animAction.Done -= a,
                    () =>
                    {
                        _waitForGoldenWaveStartAction.Skip = true;
                    });

                    Utils.SubscribeFireOnceEvent(
                    a => showAction.Done += a,
                    a => showAction.Done -= a,
                    () =>
                    {
                        _waitForGoldenWaveEndAction.Skip = true;
                    });

                // The order is the start wait, then the gold steps, then the end wait, so the
                // sequence cannot finish before the show state does.
                result.Add(_waitForGoldenWaveStartAction);
                result.Add(BuildBecomeGoldAction(viewReels));
                result.Add(_waitForGoldenWaveEndAction);
            }

            return new SequenceAction(result);
        }

        private AbstractIntervalAction BuildBecomeGoldAction(IReadOnlyList<List<int>> viewReels)
        {
            var lastReelIndex = viewReels.Count - 1;
            // Scales the transitions so that lastReelIndex transitions fit the scaled wave length
            // minus the shift and the blink, plus the delays between reels. Example: 2625 / 0.8 =
            // 3281.25; subtracting 625 and 500 and adding 4 * 100 gives 2556.25; with a transition
            // of 550 that becomes 2556.25 / 2200, so the multiplier is about 0.861.
            var timescaleMultiplier = 1/
                                      ((_goldenWaveDuration/_goldenWaveTimeScale - WILD_TO_WAVE_TIME_SHIFT -
                                        _blinkDuration + lastReelIndex*DELAY)/(lastReelIndex*_toGoldTransitionDuration));

            var result = new List<AbstractIntervalAction>();
            // Half of the transition length divided by the multiplier; in the example this is 550
            // / 1.722, about 319.
            var transitionDelay = _toGoldTransitionDuration/(timescaleMultiplier*2);

            // For each reel, from last to first: start the transitions, wait transitionDelay, run
            // ForceUpdate on that reel, wait DELAY, then restart the icons with an empty animation
            // name. The two waits are skipped on the last reel.
            for (var i = lastReelIndex; i >= 0; i--)
            {
                // Gives each FuncAction closure its own reel value; capturing the loop variable
                // would share one variable that ends at -1.
                var reel = i;
                var toGoldActions = new List<AbstractIntervalAction>();
                var toSpinActions = new List<AbstractIntervalAction>();
                for (var j = 0; j < viewReels[i].Count; j++)
                {
                    var iconIndex = viewReels[i][j];
                    if (_iconsToBecomeWild.Contains(iconIndex))
                    {
                        var iconIndexCopy = j;
                        // Set on the icon model's action while the plan is being built, before any
                        // step runs.
                        engine.IconModel.Icon(iconIndex, true).Actions[TRANSITION_STATE_TEMPLATE].TimeScale = timescaleMultiplier;
                        toGoldActions.Add(ActionPlans.Line.StartAnimationOnIcon(engine, reel, iconIndexCopy, TRANSITION_STATE_TEMPLATE));
                        toSpinActions.Add(ActionPlans.Line.StartAnimationOnIcon(engine, reel, iconIndexCopy, string.Empty));
                    }
                }
                
                if (toGoldActions.Count > 0)
                {
                    result.Add(new ParallelAction(toGoldActions));
                }
                if (reel != lastReelIndex)
                {
                    result.Add(ActionPlans.Delay(transitionDelay));
                }
                result.Add(new FuncAction(() =>
                    {
                        // Only a KingGoldReelEngine can reindex drawables; with any other engine
                        // this step does nothing.
                        var kingGoldEngine = engine as KingGoldReelEngine;
                        if (kingGoldEngine != null)
                        {
                            kingGoldEngine.ForceUpdate(_iconsToBecomeWild, reel, GOLD_ICON_INCREMENT);
                        }
                    }));
                if (reel != lastReelIndex)
                {
                    result.Add(ActionPlans.Delay(DELAY));
                }
                if (toSpinActions.Count > 0)
                {
                    result.Add(new ParallelAction(toSpinActions));
                }
                // After reel 0, the last one processed, the sequence waits one blink duration
                // before the animations are stopped.
                if (reel == 0)
                {
                    result.Add(ActionPlans.Delay(_blinkDuration));
                }
            }
            result.Add(BuildStopBlinkingAction(viewReels));
            return new SequenceAction(result);
        }

        private AbstractIntervalAction BuildStopBlinkingAction(IReadOnlyList<List<int>> viewReels)
        {
            var actions = new List<AbstractIntervalAction>();
            // Stops the animation on every visible position on every reel, not only on the
            // converted icons.
            for (var i = viewReels.Count - 1; i >= 0; i--)
            {
                var reel = i;
                for (var j = 0; j < viewReels[i].Count; j++)
                {
                    actions.Add(ActionPlans.Line.StopAnimationOnIcon(engine, reel, j, string.Empty));
                }
            }

            return new ParallelAction(actions);
        }

        private int GetWildFeatureIndex(IReadOnlyList<List<int>> viewReels)
        {
            // Returns -1 when no wild icon is on the last reel. Otherwise it returns the first row
            // holding WildIcons[0], which is also -1 if only a different wild icon is there.
            if (!viewReels[viewReels.Count - 1].Any(i => WildIcons.Any(p => p.IconIndex == i)))
            {
                return -1;
            }
            return
                    viewReels[viewReels.Count - 1].IndexOf(WildIcons[0].IconIndex);
        }
    }
}
