/*
 * Builds timed action trees for a reel game from Evtero's sequence, parallel, wait and function
 * actions; calling a method only builds the tree, and reels, lines and sounds change when the
 * returned action is played. Spin drives ReelEngine and waits on its event names, and
 * AnticipationSpinStop uses the already known view reels at build time to decide which reels get
 * anticipation. Line draws, blinks and animates each step of AnimationLinesData.
 * Sounds.StartLineSound builds a sound track whose steps wait the same blinkDuration times
 * blinkIterations a step's blink lasts. The sound helpers skip a null sound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.BaseGame.Config;

namespace ReelsEngine.BaseGame
{
    /// <summary>
    /// The building blocks of the reel game's plans: spinning the reels, showing win lines and
    /// playing sounds. Times are in milliseconds.
    /// </summary>
    public static class ActionPlans
    {
        /// <summary>
        /// An EmptyAction given a duration does nothing but take that time; every pause in these
        /// plans comes from it.
        /// </summary>
        public static AbstractIntervalAction Delay(float duration)
        {
            return new EmptyAction().WithDuration(duration);
        }

        public static class Spin
        {
            /// <summary>
            /// Starts the reels one after another, startDelay apart, and ends once all of them
            /// run at full speed.
            /// </summary>
            public static AbstractIntervalAction SpinStart(ReelEngine engine, int startDelay, Vector2D velocity, int accelerationDuration)
            {
                var starts = new List<AbstractIntervalAction>();
                // No delay goes before reel 0, so with 5 reels and startDelay 100 the starts fire
                // at 0, 100, 200, 300 and 400 ms.
                for (int reel = 0; reel < engine.ReelConfig.ReelCount; reel++)
                {
                    // A for loop shares one variable across iterations, so each lambda gets its
                    // own copy; the lambdas only run after the loop has finished.
                    int closureReel = reel;
                    if (reel > 0)
                    {
                        starts.Add(Delay(startDelay));
                    }
                    starts.Add(new FuncAction(() => engine.Start(closureReel, velocity, accelerationDuration)));
                }
                // The parallel ends only when both the last start has fired and the wait on the
                // engine's SlotsAccelerated event has finished.
                return new ParallelAction(new SequenceAction(starts), new WaitForAction(engine, "SlotsAccelerated"));
            }

            /// <summary>
            /// Stops the reels one after another, stopDelay apart, on the view reels, with the stop
            /// sound as each turns; ends once all have stopped.
            /// </summary>
            public static AbstractIntervalAction RegularSpinStop(ReelEngine engine, int stopDelay, List<List<int>> viewReels, IReelSoundModel sounds)
            {
                // Kept in one variable so the final -= removes the same delegate instance that +=
                // added; the reel number it receives is ignored.
                Action<int> playStop = reel => Play(sounds.GetStopReelSound());
                var stops = new List<AbstractIntervalAction>();
                // Subscribing inside an action attaches the handler when the plan runs, not when
                // it is built.
                stops.Add(new FuncAction(() => engine.ReelDirectionChange += playStop));
                for (int reel = 0; reel < viewReels.Count; reel++)
                {
                    int closureReel = reel;
                    // Unlike SpinStart, a delay comes before every reel, the first too: 5 reels
                    // with stopDelay 200 get their stops at 200, 400, 600, 800 and 1000 ms.
                    stops.Add(Delay(stopDelay));
                    // viewReels[closureReel] is the icon column this reel lands on; the loop runs
                    // over viewReels.Count, not ReelConfig.ReelCount.
                    stops.Add(new FuncAction(() => engine.Stop(closureReel, viewReels[closureReel])));
                }
                // The handler is removed only after both the stop sequence and the SlotsStoped
                // wait end, so direction changes up to that point still play the stop sound.
                return new SequenceAction(
                    new ParallelAction(new SequenceAction(stops), WaitForSlotStop(engine)),
                    new FuncAction(() => engine.ReelDirectionChange -= playStop));
            }

            /// <summary>
            /// Like RegularSpinStop, but once the stopped reels show all but the last icon an
            /// anticipation needs, the reels of that anticipation still to stop speed up, wait
            /// ContinueDurationAnticipating and play their anticipator while they spin.
            /// </summary>
            public static AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds)
            {
                var velocity = new Vector2D(0, config.AnticipatedSpinSpeed);
                // counts[k] is how many of anticipation k's icon landed on k's reels among the
                // reels already handled; it is filled from viewReels while the plan is built,
                // since the outcome is known beforehand.
                var counts = new int[config.AnticipationIcons.Length];
                Action<int> playStop = reel => Play(sounds.GetStopReelSound());
                var stops = new List<AbstractIntervalAction>();
                stops.Add(new FuncAction(() => engine.ReelDirectionChange += playStop));
                for (int reel = 0; reel < viewReels.Count; reel++)
                {
                    int closureReel = reel;
                    var anticipated = new List<int>();
                    for (int k = 0; k < counts.Length; k++)
                    {
                        // A reel is anticipated for k when it is one of k's reels, at least one k
                        // icon has landed and one more would reach MinIconsForWin[k]. Example:
                        // MinIconsForWin 3 and one icon each on reels 0 and 1 give counts 2, so
                        // reel 2 is anticipated; counts 1 would not be. The counts[k] > 0 test
                        // keeps a minimum of 1 from anticipating before any icon landed. As counts
                        // only grows, later k reels stay anticipated.
                        if (config.AnticipationReels[k].Contains(reel) && counts[k] + 1 >= config.MinIconsForWin[k] && counts[k] > 0)
                        {
                            anticipated.Add(k);
                        }
                    }

                    if (anticipated.Count > 0)
                    {
                        stops.Add(new FuncAction(() =>
                        {
                            // velocity is (0, AnticipatedSpinSpeed), reached over
                            // AcceleratedDuration; anticipatorActivators is indexed by k, so it
                            // needs an entry for every anticipation icon.
                            engine.ChangeVelocity(closureReel, velocity, config.AcceleratedDuration);
                            Play(sounds.GetReelAccelerationSound());
                            foreach (var k in anticipated)
                            {
                                anticipatorActivators[k].Start(closureReel, k, -1, config.AnticipationIcons[k]);
                            }
                        }));
                        // An anticipated reel spins ContinueDurationAnticipating before its stop
                        // instead of the usual gap.
                        stops.Add(Delay(config.ContinueDurationAnticipating));
                    }
                    else
                    {
                        // Reels without anticipation use spinConfig.SpinStopDelay as their gap,
                        // not a stopDelay argument.
                        stops.Add(Delay(spinConfig.SpinStopDelay));
                    }
                    stops.Add(new FuncAction(() => engine.Stop(closureReel, viewReels[closureReel])));
                    if (anticipated.Count > 0)
                    {
                        // Waiting here holds back every later reel's gap and stop until this reel
                        // has stopped; only then do its acceleration sound and anticipators end.
                        stops.Add(WaitForStopReel(engine, closureReel));
                        stops.Add(new FuncAction(() =>
                        {
                            Stop(sounds.GetReelAccelerationSound());
                            foreach (var k in anticipated)
                            {
                                anticipatorActivators[k].Stop(closureReel, k, -1, config.AnticipationIcons[k]);
                            }
                        }));
                    }

                    // Counting after the reel's own check means a reel's icons only decide
                    // anticipation on the reels after it.
                    for (int k = 0; k < counts.Length; k++)
                    {
                        if (config.AnticipationReels[k].Contains(reel))
                        {
                            // Every matching icon in the reel's view column counts, so two k icons
                            // on one reel add 2.
                            counts[k] += viewReels[reel].Count(icon => icon == config.AnticipationIcons[k]);
                        }
                    }
                }
                return new SequenceAction(
                    new ParallelAction(new SequenceAction(stops), WaitForSlotStop(engine)),
                    new FuncAction(() => engine.ReelDirectionChange -= playStop));
            }

            public static AbstractIntervalAction WaitForStopReel(ReelEngine engine, int reel)
            {
                // Waits on the engine's ReelStoped event name, given this reel number.
                return new WaitForAction<int>(engine, "ReelStoped", reel);
            }

            public static AbstractIntervalAction WaitForSlotStop(ReelEngine engine)
            {
                return new WaitForAction(engine, "SlotsStoped");
            }

            /// <summary>
            /// A re-spin starts as a spin does, once the anticipations left by the spin that gave
            /// it are stopped.
            /// </summary>
            public static AbstractIntervalAction ReSpinStart(ReelEngine engine, int startDelay, Vector2D velocity, int accelerationDuration, IAnticipationConfig config, IList<IReelAnimationActivator> anticipatorActivators)
            {
                return new SequenceAction(
                    new FuncAction(() => StopAnticipations(anticipatorActivators)),
                    SpinStart(engine, startDelay, velocity, accelerationDuration));
            }

            /// <summary>
            /// A re-spin stops as a regular spin does, and the anticipations it played end with it.
            /// </summary>
            public static AbstractIntervalAction ReSpinStop(ReelEngine engine, int stopDelay, List<List<int>> viewReels, IReelSoundModel sounds, IList<IReelAnimationActivator> anticipatorActivators)
            {
                return new SequenceAction(
                    RegularSpinStop(engine, stopDelay, viewReels, sounds),
                    new FuncAction(() => StopAnticipations(anticipatorActivators)));
            }

            /// <summary>
            /// Calls the parameterless Stop on every activator, not the per-reel Stop that
            /// AnticipationSpinStop uses.
            /// </summary>
            private static void StopAnticipations(IList<IReelAnimationActivator> anticipatorActivators)
            {
                foreach (var activator in anticipatorActivators)
                {
                    activator.Stop();
                }
            }

            /// <summary>
            /// Runs the action for each reel in turn, delay apart.
            /// </summary>
            public static AbstractIntervalAction ReelAction(int reelsCount, int delay, Action<int> action)
            {
                var actions = new List<AbstractIntervalAction>();
                for (int reel = 0; reel < reelsCount; reel++)
                {
                    int closureReel = reel;
                    actions.Add(new FuncAction(() => action(closureReel)));
                    // The delay follows each action, the last one too, so 4 reels with delay 50
                    // make a 200 ms action whose final 50 ms come after reel 3's action.
                    actions.Add(Delay(delay));
                }
                return new SequenceAction(actions);
            }
        }

        public static class Line
        {
            /// <summary>
            /// Shows every win line of the first step, then each later step on its own: its lines
            /// blink while its icons (and wilds) animate.
            /// </summary>
            public static AbstractIntervalAction StartLineAnimations(ReelEngine engine, IReelsLinesObject renderer, AnimationLinesData animationData, FastString animation, float blinkDuration, int blinkIterations, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null)
            {
                var sequence = new List<AbstractIntervalAction>();
                for (int i = 0; i < animationData.Count; i++)
                {
                    var item = animationData[i];
                    // Skipping an empty first step adds no time, and StartLineSound gives such a
                    // step no sound or delay either.
                    if (i == 0 && item.LinesBatch.Count == 0)
                    {
                        continue;
                    }
                    // Each step first clears what the previous step drew; renderer must be
                    // non-null here, as ClearLines and AddLinesToDraw call it directly.
                    sequence.Add(ClearLines(renderer));
                    sequence.Add(AddLinesToDraw(renderer, item.LinesBatch));

                    // With no wildActivator or no wildIcons every icon is rejected, so wilds is
                    // empty and wild icons are handled like the rest, animated only if IsAnimated.
                    var wilds = item.IconsBatch
                        .Where(icon => wildActivator != null && wildIcons != null && wildIcons.Any(wild => wild.IconIndex == icon.DrawableIndex))
                        .ToList();
                    foreach (var wild in wilds)
                    {
                        var closure = wild;
                        // wildEnumerator turns the drawable index, reel and viewReels into the
                        // icon index when the action runs, and CycleAnimation is the animation
                        // passed.
                        sequence.Add(new FuncAction(() => wildActivator.Start(closure.Reel, closure.Line, wildEnumerator.GetIconIndex(closure.DrawableIndex, closure.Reel, viewReels), WildActivator.CycleAnimation)));
                    }
                    // Wilds are left out so the engine does not animate icons the activator
                    // already plays.
                    foreach (var icon in item.IconsBatch.Where(icon => icon.IsAnimated && !wilds.Contains(icon)))
                    {
                        sequence.Add(StartAnimationOnIcon(engine, icon.Reel, icon.Line, animation));
                    }

                    // Icon animations and wild cycles run between their starts and stops for the
                    // blink's length, blinkDuration times blinkIterations.
                    sequence.Add(Blink(renderer, blinkDuration, blinkIterations));

                    foreach (var icon in item.IconsBatch.Where(icon => icon.IsAnimated && !wilds.Contains(icon)))
                    {
                        sequence.Add(StopAnimationOnIcon(engine, icon.Reel, icon.Line, animation));
                    }
                    foreach (var wild in wilds)
                    {
                        var closure = wild;
                        sequence.Add(new FuncAction(() => wildActivator.Stop(closure.Reel, closure.Line, wildEnumerator.GetIconIndex(closure.DrawableIndex, closure.Reel, viewReels), WildActivator.CycleAnimation)));
                    }
                }
                // The lines of the last step are cleared once the last step has finished.
                sequence.Add(ClearLines(renderer));
                return new SequenceAction(sequence);
            }

            /// <summary>
            /// Hides and shows the renderer's lines, iterations times within duration each; with no
            /// renderer it only takes the time.
            /// </summary>
            public static AbstractIntervalAction Blink(IReelsLinesObject renderer, float duration, int iterations)
            {
                return new BlinkAction(renderer, duration, iterations);
            }

            public static AbstractIntervalAction ClearLines(IReelsLinesObject renderer)
            {
                return renderer.ClearLines();
            }

            public static AbstractIntervalAction AddLinesToDraw(IReelsLinesObject renderer, List<ColoringLine> lines)
            {
                return renderer.AddLinesToDraw(lines);
            }

            public static AbstractIntervalAction StartAnimationOnIcon(ReelEngine engine, int reel, int line, FastString animation)
            {
                // The entity is fetched by reel and line when the action runs, so it is whatever
                // stopped there at that moment.
                return new FuncAction(() => engine.StartAnimation(engine.GetStopedEntity(reel, line), animation));
            }

            public static AbstractIntervalAction StopAnimationOnIcon(ReelEngine engine, int reel, int line, FastString animation)
            {
                return new FuncAction(() => engine.StopAnimation(engine.GetStopedEntity(reel, line), animation));
            }

            /// <summary>
            /// Toggles the drawn lines by emptying and refilling the renderer's DrawableLines from
            /// a copy taken in Begin.
            /// </summary>
            private class BlinkAction : AbstractIntervalAction
            {
                private readonly IReelsLinesObject _renderer;
                private readonly float _period;
                private List<ColoringLine> _lines;

                public BlinkAction(IReelsLinesObject renderer, float duration, int iterations)
                {
                    _renderer = renderer;
                    // _period is one show-and-hide cycle and Duration covers iterations cycles;
                    // 400 and 3 give 1200 ms.
                    _period = duration;
                    Duration = duration * iterations;
                }

                public override void Begin()
                {
                    base.Begin();
                    // The copy is taken when the action starts, after AddLinesToDraw has run, so
                    // it holds this step's lines; a copy is needed because Show empties the live
                    // list.
                    _lines = _renderer != null ? new List<ColoringLine>(_renderer.DrawableLines) : null;
                }

                public override void End()
                {
                    // Ending visible restores every copied line whatever phase the last update
                    // left, so the lines stay drawn until the next ClearLines.
                    Show(true);
                    base.End();
                }

                /// <summary>
                /// With _period 400: elapsed 150 shows the lines (150 &lt; 200), 250 hides them,
                /// 450 shows them again as 450 % 400 is 50; from Duration on they always show.
                /// </summary>
                protected override void Update(float elapsedtime, float lastupdatetime)
                {
                    // Each period shows the lines in its first half and hides them in its second.
                    Show(elapsedtime >= Duration || elapsedtime % _period < _period / 2);
                }

                private void Show(bool visible)
                {
                    // With no renderer nothing toggles and the action only takes its Duration.
                    if (_lines == null)
                    {
                        return;
                    }
                    // The renderer's own list is cleared and refilled in place; hiding leaves it
                    // empty.
                    _renderer.DrawableLines.Clear();
                    if (visible)
                    {
                        _renderer.DrawableLines.AddRange(_lines);
                    }
                }
            }
        }

        public static class Sounds
        {
            public static AbstractIntervalAction Delay(float duration)
            {
                return ActionPlans.Delay(duration);
            }

            public static AbstractIntervalAction Play(BaseSoundSceneObject sound)
            {
                // Qualified, because inside Sounds a bare Play would bind to this action-building
                // method, not the private helper that plays the sound.
                return new FuncAction(() => ActionPlans.Play(sound));
            }

            public static AbstractIntervalAction PlayLooping(BaseSoundSceneObject sound)
            {
                return new FuncAction(() =>
                {
                    if (sound != null)
                    {
                        // Loop is set before Play, so the sound repeats until stopped, for example
                        // by FadeStop, which also clears Loop.
                        sound.Loop = true;
                        sound.Play();
                    }
                });
            }

            public static AbstractIntervalAction Stop(BaseSoundSceneObject sound)
            {
                return new FuncAction(() => ActionPlans.Stop(sound));
            }

            /// <summary>
            /// Stops the sound and takes its loop off, so it is not left looping.
            /// </summary>
            public static AbstractIntervalAction FadeStop(BaseSoundSceneObject sound)
            {
                return new FuncAction(() =>
                {
                    if (sound != null)
                    {
                        sound.Loop = false;
                        sound.Stop();
                    }
                });
            }

            /// <summary>
            /// The sounds along StartLineAnimations: the win sound while all lines show, then each
            /// step's icon sound for as long as the step blinks.
            /// </summary>
            public static AbstractIntervalAction StartLineSound(ReelEngine engine, AnimationLinesData data, FastString animation, float blinkDuration, int blinkIterations, IReelSoundModel sounds, List<IconDescr> wilds, IWildEnumerator wildEnum, List<List<int>> viewReels, IReelAnimationActivator wildActivator = null)
            {
                var actions = new List<AbstractIntervalAction>();
                // Each step waits as long as a BlinkAction lasts; blinkDuration 400 and
                // blinkIterations 3 give 1200 ms.
                var stepDuration = blinkDuration * blinkIterations;
                for (int i = 0; i < data.Count; i++)
                {
                    var item = data[i];
                    if (i == 0)
                    {
                        // An empty first step gets no sound and no delay, as StartLineAnimations
                        // skips it too.
                        if (item.LinesBatch.Count > 0)
                        {
                            // The start-spin sound is stopped before the win sound, and only when
                            // there are win lines.
                            actions.Add(Stop(sounds.GetStartSpinSound()));
                            actions.Add(Play(sounds.GetWinSound()));
                            actions.Add(Delay(stepDuration));
                            actions.Add(Stop(sounds.GetWinSound()));
                        }
                        continue;
                    }
                    // Picks the step's first non-wild icon, for example 5 from [wild, 5, 7]; if
                    // every icon is a wild it takes the first icon, and an empty IconsBatch gives
                    // null.
                    var icon = item.IconsBatch.FirstOrDefault(p => wilds == null || wilds.All(wild => wild.IconIndex != p.DrawableIndex))
                               ?? item.IconsBatch.FirstOrDefault();
                    var iconSound = icon != null ? engine.IconModel.GetIconSound(icon.DrawableIndex) : null;
                    // Play and Stop skip a null sound, so a step without an icon sound still keeps
                    // its delay.
                    actions.Add(Play(iconSound));
                    actions.Add(Delay(stepDuration));
                    actions.Add(Stop(iconSound));
                }
                return new SequenceAction(actions);
            }
        }

        /// <summary>
        /// Plays a sound if there is one; the Spin closures call it at run time and Sounds.Play
        /// wraps it in an action.
        /// </summary>
        private static void Play(BaseSoundSceneObject sound)
        {
            if (sound != null)
            {
                sound.Play();
            }
        }

        /// <summary>
        /// Stops a sound if there is one; used the same way as Play, by the Spin closures and by
        /// Sounds.Stop.
        /// </summary>
        private static void Stop(BaseSoundSceneObject sound)
        {
            if (sound != null)
            {
                sound.Stop();
            }
        }
    }
}
