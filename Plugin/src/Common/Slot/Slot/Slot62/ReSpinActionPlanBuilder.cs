/*
 * Builds the reel action sequences for a slot with re-spins, choosing how a spin starts and how
 * the reels stop depending on whether a re-spin series is running, beginning or ending. Each stop
 * decision stores the result's re-spin count in _previousReSpins, and the next BuildStartSpinPlan
 * reads it to pick the re-spin start or the base start. Auto-spin Start and End events from the
 * event aggregator toggle a flag that silences the start sound. The stop plans are flat
 * SequenceActions that attach reel-engine handlers, stop reels one by one, speed up the remaining
 * reels for anticipation and detach the handlers at the end.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using static Plugin.Common.Slot.Events.AutoSpinEvents;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Slots.Common;

namespace Plugin.Common.Slot.Slot.Slot62
{
    internal class ReSpinActionPlanBuilder : BaseActionPlanBuilder,
        IListener<Start>,
        IListener<End>
    {
        private readonly IEventAggregator _eventAggregator;

        private ResponseWrapper _responseWrapper;
        /// <summary>
        /// Re-spin count of the previous result, where zero means the next start uses the base
        /// plan. The constructor seeds it from the game response's last spin result, so a session
        /// whose saved result had re-spins starts with the re-spin plan.
        /// </summary>
        private int _previousReSpins;
        private int _maxReSpinsQuantity;
        private bool _isAutoSpin;

        public ReSpinActionPlanBuilder(IEventAggregator eventAggregator, ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, FastString animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, ResponseWrapper responseWrapper, int maxReSpinsQuantity)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _eventAggregator = eventAggregator;
            // The registration lasts until Unload is called, which
            // ReSpinActionPlanBuilderComponent does on Unsubscribe.
            _eventAggregator.AddListener(this);
            _responseWrapper = responseWrapper;
            _maxReSpinsQuantity = maxReSpinsQuantity;
            // This dereferences the wrapper, so a null wrapper makes construction throw.
            _previousReSpins = _responseWrapper.GameResponse.lastSpinResult.reSpinCount;
        }

        public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
        {
            if (_responseWrapper == null || _previousReSpins == 0)
            {
                return base.BuildStartSpinPlan(config, sounds, anticipatorConfig);
            }
            var list = new List<AbstractIntervalAction>();
            list.Add(BuildStopWildPlan());
            list.Add(BuildStopAnticipatorAnimations(anticipatorConfig));
            list.Add(Line.ClearLines(lineRenderer));
            // The start sound plays only outside free spins and outside auto-spin. The free-spin
            // count comes from the current result when there is one, otherwise from the last
            // result in the game response.
            if ((_responseWrapper.SpinResult == null && _responseWrapper.GameResponse.lastSpinResult.freeSpins == 0) ||
                (_responseWrapper.SpinResult != null && _responseWrapper.SpinResult.freeSpins == 0))
            {
                if (!_isAutoSpin)
                {
                    list.Add(Sounds.PlayLooping(sounds.GetStartSpinSound()));
                }
            }
            // This loop keeps playing until a stop plan stops it.
            list.Add(Sounds.PlayLooping(sounds.GetReelAccelerationSound()));
            list.Add(Spin.ReSpinStart(engine, config.SpinStartDelay, new Vector2D(0, config.SpinSpeed), config.AccelerationDuration, anticipatorConfig, anticipatorActivator));
            return new SequenceAction(list);
        }

        /// <summary>
        /// Chooses the stop plan, and every branch after the first records the current re-spin
        /// count for the next start. The checks run in order: anticipation off gives the regular
        /// stop; a count equal to the maximum gives the anticipation stop; a ReSpins state, or a
        /// series that just ended (previous above zero, now zero), gives the re-spin stop; anything
        /// else gives the anticipation stop. Example with a maximum of 3: a result with count 3
        /// takes the second branch, and a result with count 0 after 1 takes the third and leaves
        /// _previousReSpins at 0.
        /// </summary>
        public override AbstractIntervalAction CheckAnticipationsBehavior(List<List<int>> viewReels, IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            if (!spinConfig.UseAnticipation)
            {
                return BuildStopRegularSpinPlan(viewReels, spinConfig, sounds);
            }
            if (_responseWrapper.SpinResult.reSpinCount == _maxReSpinsQuantity)
            {
                _previousReSpins = _responseWrapper.SpinResult.reSpinCount;
                return BuildStartReSpinPlan(viewReels, anticipationConfig, spinConfig, sounds);
            }
            if (_responseWrapper.CurrentSpinsState == SpinsState.ReSpins || (_previousReSpins > 0  && 
                _responseWrapper.SpinResult.reSpinCount == 0))
            {
                _previousReSpins = _responseWrapper.SpinResult.reSpinCount;
                return BuildStopReSpinPlan(viewReels, anticipationConfig, spinConfig, sounds);
            }
            _previousReSpins =_responseWrapper.SpinResult.reSpinCount;
            return BuildStartReSpinPlan(viewReels, anticipationConfig, spinConfig, sounds);
        }

        /// <summary>
        /// Stops the reels with the re-spin stop action, then silences the acceleration loop and
        /// fades the start sound, with no anticipation handling.
        /// </summary>
        protected virtual AbstractIntervalAction BuildStopReSpinPlan(List<List<int>> viewReels, IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new SequenceAction(new List<AbstractIntervalAction>()
            {
                Spin.ReSpinStop(engine, spinConfig.SpinStopDelay, viewReels, sounds, anticipatorActivator),
                Sounds.Stop(sounds.GetReelAccelerationSound()),
                Sounds.FadeStop(sounds.GetStartSpinSound())
            });
        }

        /// <summary>
        /// The acceleration sound is stopped inside AnticipationSpinStop, so this step only has to
        /// fade the start sound after it.
        /// </summary>
        protected virtual AbstractIntervalAction BuildStartReSpinPlan(List<List<int>> viewReels, IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new SequenceAction(new List<AbstractIntervalAction>()
            {
                AnticipationSpinStop(engine, viewReels, anticipationConfig, spinConfig, anticipatorActivator, sounds),
                Sounds.FadeStop(sounds.GetStartSpinSound())
            });
        }
        
        /// <summary>
        /// Builds one flat action list that stops the reels from left to right. While the result
        /// still has re-spins, every stopped reel speeds up all reels to its right and starts
        /// activator 2 on them. Otherwise each configured anticipation icon is counted over its
        /// eligible reels: anticipation starts when the icon is one short of MinIconsForWin[0], and
        /// it is cancelled once a win can no longer be reached.
        /// </summary>
        protected virtual AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators, IReelSoundModel sounds)
        {
            // Per anticipation icon: minCounts counts the eligible reels processed so far,
            // curCounts counts those of them showing the icon, and anticipationIsFinished marks
            // icons whose win became impossible.
            var minCounts = new int[config.AnticipationIcons.Length];
            var curCounts = new int[config.AnticipationIcons.Length];
            var anticipationIsFinished = new bool[config.AnticipationIcons.Length];
            var list = new List<AbstractIntervalAction>();

            var velocity = new Vector2D(0, config.AnticipatedSpinSpeed);

            Action<int> playstop = obj =>
            {
                var snd = sounds.GetStopReelSound();
                if (snd != null)
                    snd.Play();
            };
            // The handlers are attached by actions, so they take effect when the sequence runs,
            // not when it is built. The last steps of the list remove both.
            list.Add(new FuncAction(() => { engine.ReelDirectionChange += playstop; }));

            // Every reel that stops ends activator 2's animation on that reel, which covers the
            // anticipations started in the re-spin branch.
            Action<int> stopReelAnticipationAnimation = reel => { anticipatorActivators[2].Stop(reel,  0, -1, config.AnticipationIcons[0]); };
            list.Add(new FuncAction(() => { engine.ReelStoped += stopReelAnticipationAnimation; }));

            for (var viewReelCounter = 0; viewReelCounter < viewReels.Count; viewReelCounter++)
            {
                var closureReel = viewReelCounter;
                // Position of the pre-stop delay, kept so that a later check on this reel can swap
                // it for ContinueDurationAnticipating.
                var lastStopIndex = list.Count;
                list.Add(ActionPlans.Delay(spinConfig.SpinStopDelay));
                list.Add(new FuncAction(() => engine.Stop(closureReel, viewReels[closureReel])));
                // Position right after this reel's Stop call. Sequences inserted here run before
                // any step appended later for the same reel.
                var secondLastStopIndex = list.Count;
                if (_responseWrapper.SpinResult.reSpinCount > 0)
                {
                    var newList = new List<AbstractIntervalAction>();
                    newList.Add(Spin.WaitForStopReel(engine, closureReel));
                    newList.Add(Sounds.Play(sounds.GetReelAccelerationSound()));
                    newList.Add(new FuncAction(() =>
                    {
                        // This runs for every stopped reel, so the later reels are sped up again
                        // each time, and after the last reel the loop is empty. Example with 5
                        // reels: after reel 0 stops, reels 1 to 4 speed up, and after reel 1,
                        // reels 2 to 4.
                        for (var i = closureReel + 1; i < engine.ReelConfig.ReelCount; i++)
                        {
                            engine.ChangeVelocity(i, velocity, config.AcceleratedDuration);
                            anticipatorActivators[2].Start(i, 0, -1, config.AnticipationIcons[0]);
                            var snd = sounds.GetAnticipatorSound(closureReel, 0);
                            if (snd != null)
                                snd.Play();
                        }
                    }));
                    list.Insert(secondLastStopIndex, new SequenceAction(newList));
                }
                else 
                {
                    for (var anticipationCounter = 0; anticipationCounter < config.AnticipationIcons.Length; anticipationCounter++)
                    {
                        // Skips entries whose icon is 2, icons already finished, and reels not
                        // listed in that icon's AnticipationReels.
                        if (config.AnticipationIcons[anticipationCounter] != 2 && !anticipationIsFinished[anticipationCounter] && Array.IndexOf(config.AnticipationReels[anticipationCounter], viewReelCounter) != -1)
                        {
                            minCounts[anticipationCounter]++;
                            var closureAnticipator = anticipationCounter;
                            // If the icon was already one short of a win before this reel, the
                            // reel waits ContinueDurationAnticipating instead of SpinStopDelay.
                            if (curCounts[closureAnticipator] >= config.MinIconsForWin[0] - 1)
                            {
                                list[lastStopIndex] = ActionPlans.Delay(config.ContinueDurationAnticipating);
                            }
                            if (viewReels[viewReelCounter].Contains(config.AnticipationIcons[anticipationCounter]))
                            {
                                curCounts[closureAnticipator]++;
                                // Reaching exactly one short of MinIconsForWin[0] speeds up the
                                // reels to the right, and this happens once. Example with a
                                // minimum of 3 and five eligible reels: icons on reels 0 and 1
                                // give a count of 2, so reels 2 to 4 speed up after reel 1 stops,
                                // and from reel 2 on each reel gets the longer delay.
                                if (curCounts[closureAnticipator] == config.MinIconsForWin[0] - 1)
                                {
                                    var newList = new List<AbstractIntervalAction>();
                                    newList.Add(Spin.WaitForStopReel(engine, closureReel));
                                    newList.Add(Sounds.Play(sounds.GetReelAccelerationSound()));
                                    newList.Add(new FuncAction(() =>
                                        {
                                            for (var i = closureReel + 1; i < engine.ReelConfig.ReelCount; i++)
                                            {
                                                engine.ChangeVelocity(i, velocity, config.AcceleratedDuration);
                                            }
                                        }));
                                    list.Insert(secondLastStopIndex, new SequenceAction(newList));
                                }
                                else
                                {
                                    list.Add(Spin.WaitForStopReel(engine, closureReel));
                                }
                                var activatorCounter = anticipationCounter;
                                list.Add(new FuncAction(() =>
                                    {
                                        anticipatorActivators[activatorCounter].Start(closureReel, closureAnticipator, -1, config.AnticipationIcons[closureAnticipator]);
                                        var snd = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
                                        if (snd != null)
                                            snd.Play();
                                    }));
                            }
                            else if (config.AnticipationReels[anticipationCounter].Length - minCounts[anticipationCounter] + curCounts[closureAnticipator] < config.MinIconsForWin[0])
                            {
                                // Animations and sounds are cancelled only if some icon had
                                // started anticipation, but the icon is marked finished either
                                // way.
                                if (curCounts[closureAnticipator] != 0)
                                {
                                    list.Add(Spin.WaitForStopReel(engine, closureReel));
                                    list.Add(Sounds.Stop(sounds.GetReelAccelerationSound()));
                                    var activatorCounter = anticipationCounter;
                                    var isLose = curCounts[anticipationCounter] < config.MinIconsForWin[0];
                                    
                                    list.Add(new FuncAction(() =>
                                        {
                                            for(var i = 0; i < config.AnticipationReels[closureAnticipator].Length; i++)
                                            {
                                                if (isLose)
                                                    anticipatorActivators[activatorCounter].Stop(config.AnticipationReels[closureAnticipator][i], closureAnticipator, -1, closureAnticipator);
                                                var snd = sounds.GetAnticipatorSound(i, closureAnticipator);
                                                if (snd != null)
                                                    snd.Stop();
                                            }                                            
                                        }));
                                }
                                anticipationIsFinished[anticipationCounter] = true;
                            }
                        }
                    }
                }
            }
            // Cleanup waits for the last reel, then stops the anticipation sounds of all listed
            // reels and the acceleration loop, and detaches the handlers attached at the start.
            list.Add(Spin.WaitForStopReel(engine, engine.ReelConfig.ReelCount-1));
            list.Add(new FuncAction(() =>
                {
                    for (var i = 0; i < config.AnticipationIcons.Length; i++)
                    {
                        for(var j = 0; j < config.AnticipationReels[i].Length; j++)
                        {
                            var snd = sounds.GetAnticipatorSound(config.AnticipationReels[i][j], i);
                            if (snd != null)
                                snd.Stop();
                        }
                    }
                }));
            list.Add(Sounds.Stop(sounds.GetReelAccelerationSound()));
            list.Add(new FuncAction(() => { engine.ReelDirectionChange -= playstop; }));
            list.Add(new FuncAction(() => { engine.ReelStoped -= stopReelAnticipationAnimation; }));
            return new SequenceAction(list);
        }

        /// <summary>
        /// Auto-spin has begun, so the re-spin start plan now leaves out the start sound.
        /// </summary>
        public void Handle(Start message)
        {
            _isAutoSpin = true;
        }

        public void Handle(End message)
        {
            _isAutoSpin = false;
        }

        public void Unload()
        {
            _eventAggregator.RemoveListener(this);
        }
    }
}
