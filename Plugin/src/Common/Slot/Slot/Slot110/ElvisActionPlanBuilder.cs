/*
 * Builds the reel action plans for this slot, with a sound playlist woven through them: a spin
 * start plays the playlist, reel stops fade it, and win-line and scatter animations pause it and
 * resume it afterwards. The anticipated stop plan stops the reels one by one in a single action
 * list and adds the anticipator animations, reel acceleration and sounds as the anticipation icons
 * land. The playlist and the slot parameters come in through the constructor, and the scatter
 * video always uses one fixed set of arguments built from those parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Common.SuperStack;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ReelsActionPlans = ReelsEngine.BaseGame.ActionPlans;

namespace Plugin.Common.Slot.Slot.Slot110
{
    class ElvisActionPlanBuilder : BigVideoActionPlanBuilder
    {
        readonly ElvisPlaylist _playlist;
        readonly ScatterVideoDto _scatterDto;
        /// <summary>
        /// Entry n is the icon that every visible cell of reel n must show for that reel to count
        /// towards anticipation; it is indexed by reel number in AnticipationSpinStop.
        /// </summary>
        readonly int[] _anticipationIcons = { 8, 9, 10, 11, 12 };

        /// <summary>
        /// Fixed arguments for the big video activator when the scatter animation runs; every call
        /// in BuildScatterLineAnimation uses the same four values.
        /// </summary>
        class ScatterVideoDto
        {
            public readonly int ReelNumber;
            public readonly int IconPosition;
            public readonly int IconIndex;
            public readonly int AnimationNumber;

            public ScatterVideoDto(IGraphicsSlotParams slotParams)
            {
                ReelNumber = 0;
                IconPosition = 0;
                IconIndex = 1;
                // Encodes the grid size as one number, for example 5 columns and 3 rows give
                // 5*10+3 = 53.
                AnimationNumber = slotParams.SlotColumns*10 + slotParams.SlotRows;
            }
        }

        public ElvisActionPlanBuilder([NotNull] ReelEngine engine, [NotNull] ILineModel lineModel, [NotNull] IReelsLinesObject lineRenderer, FastString animationName, [NotNull] IList<IReelAnimationActivator> anticipatorActivator, [NotNull] IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, [NotNull] List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, GameStateMachine<SpinResponse> gameStateMachine, IIconModel iconModel, [NotNull] IReelAnimationActivator bigVideoActivator, [NotNull] Plugin.Common.Slot.Common.SuperStack.BaseStackDetector stackDetector, [NotNull] ElvisPlaylist playlist, [NotNull] IGraphicsSlotParams slotParams)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, gameStateMachine, iconModel, bigVideoActivator, stackDetector)
        {
            // Clears the inherited icon-sound flag before any plan is built.
            _isPlayIconSound = false; 
            _playlist = playlist;
            _scatterDto = new ScatterVideoDto(slotParams);
        }

        public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
        {
            // Runs in order: stop anticipator animations left from the previous spin, clear drawn
            // lines, start the playlist, then spin the reels with vertical speed SpinSpeed.
            return new SequenceAction(BuildStopAnticipatorAnimations(anticipatorConfig), ReelsActionPlans.Line.ClearLines(lineRenderer), _playlist.GetPlayAction(), ReelsActionPlans.Spin.SpinStart(
                engine, config.SpinStartDelay, new Evtero.Vector2D(0,config.SpinSpeed), config.AccelerationDuration));
        }

        public override AbstractIntervalAction BuildStopRegularSpinPlan(List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // The playlist fades only after the whole regular reel-stop sequence has finished.
            return new SequenceAction(ReelsActionPlans.Spin.RegularSpinStop(engine, config.SpinStopDelay, viewReels, sounds), _playlist.GetFadeStopAction());
        }

        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new SequenceAction(new List<AbstractIntervalAction>()
            {
                AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                _playlist.GetFadeStopAction()
            }, true);
        }

        /// <summary>
        /// Pauses the playlist around the base free-spin line animation only when there are winning
        /// lines; with null or empty winLines the base animation is returned unchanged.
        /// </summary>
        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            var lineAnimation = base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds);
            if (winLines != null && winLines.Count > 0)
                return new SequenceAction(_playlist.GetPauseAction(), lineAnimation, _playlist.GetPlayAction());

            return lineAnimation;
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, [NotNull] IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            // Empty action whose duration is the big video's length; its Beginning event starts
            // the video, so the sequence waits for the video to run before stopping it.
            var bigVideoAnimStart = new EmptyAction().WithDuration(_bigVideoActivator.AnimationDuration(_scatterDto.ReelNumber, _scatterDto.IconPosition, _scatterDto.IconIndex, _scatterDto.AnimationNumber));
            bigVideoAnimStart.Beginning += () =>
                {
                    _bigVideoActivator.Start(_scatterDto.ReelNumber, _scatterDto.IconPosition, _scatterDto.IconIndex, _scatterDto.AnimationNumber);
                };
            var bigVideoAnimEnd = new FuncAction(() =>
            {
                _bigVideoActivator.Stop(_scatterDto.ReelNumber, _scatterDto.IconPosition, _scatterDto.IconIndex, _scatterDto.AnimationNumber);
            }, true);

            // Order: pause the playlist, run the video alongside a second pause action, stop the
            // video, then resume the playlist.
            return new SequenceAction(
                _playlist.GetPauseAction(),
                new ParallelAction(bigVideoAnimStart, _playlist.GetPauseAction()),
                bigVideoAnimEnd,
                _playlist.GetPlayAction());
        }

        /// <summary>
        /// Builds one flat action list. For each reel it adds a delay and a stop call, and then,
        /// for each anticipation set that has not been cut off yet and includes that reel, it
        /// either adds anticipation actions, when the reel shows only its matching icon, or ends
        /// the set once a win can no longer be reached. Example with MinIconsForWin[0] = 3 and
        /// reels {0..4}: a match on reel 0 gives count 1, and a match on reel 1 gives count 2,
        /// which adds acceleration for reels 2 to 4 and makes every later reel's stop delay
        /// ContinueDurationAnticipating.
        /// </summary>
        AbstractIntervalAction AnticipationSpinStop(ReelEngine engine, List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IList<IReelAnimationActivator> anticipatorActivators,  IReelSoundModel sounds)
        {
            int[] iconsCount = new int[config.AnticipationIcons.Length];
            int[] anticipatedCount = new int[config.AnticipationIcons.Length];
            bool[] streakFlag = new bool[config.AnticipationIcons.Length];
            var actionList = new List<AbstractIntervalAction>();
            var velocity = new Evtero.Vector2D(0, config.AnticipatedSpinSpeed);
            // Restarts the reel stop sound, by stopping it and then playing it, each time the
            // engine reports a reel direction change; it is subscribed at the start of the plan
            // and removed at the end.
            var playstop = new Action<int>((obj) => 
            {
                var sceneObject = sounds.GetStopReelSound();
                if (sceneObject != null)
                {
                    sceneObject.Stop();
                    sceneObject.Play();
                }
            });

            actionList.Add(new FuncAction(() =>
            {
                engine.ReelDirectionChange += playstop;
            }, true));

            for (int reelNum = 0; reelNum < viewReels.Count; reelNum++)
            {
                int closureReel = reelNum;
                // Index of this reel's stop delay, kept so the delay can be swapped for
                // ContinueDurationAnticipating below.
                int insertIndex = actionList.Count;
                actionList.Add(ReelsActionPlans.Delay(spinConfig.SpinStopDelay));
                actionList.Add(new FuncAction(() => engine.Stop(closureReel, viewReels[closureReel]), true));

                // Position just after this reel's stop call; the acceleration sequence is inserted
                // here so it runs before the other actions added for this reel.
                var reelStopIndex = actionList.Count;
                for (int i = 0; i < config.AnticipationIcons.Length; i++)
                {
                    // streakFlag marks sets that can no longer win; once set, later reels are
                    // ignored for that set.
                    if (!streakFlag[i] && Array.IndexOf(config.AnticipationReels[i], reelNum) != -1)
                    {
                        iconsCount[i]++;
                        int closureAnticipator = i;
                        // Once the set already holds one icon fewer than the minimum, the reel
                        // gets the longer anticipating delay before it stops.
                        if (anticipatedCount[closureAnticipator] >= config.MinIconsForWin[0] - 1)
                        {
                            actionList[insertIndex] = ReelsActionPlans.Delay(config.ContinueDurationAnticipating);
                        }
                        if (viewReels[reelNum].All(icon => icon == _anticipationIcons[reelNum]))
                        {
                            anticipatedCount[closureAnticipator]++;
                            // The reel that brings the count to one below the minimum waits for
                            // its own stop, plays the acceleration sound and speeds up every later
                            // reel.
                            if (anticipatedCount[closureAnticipator] == config.MinIconsForWin[0] - 1)
                            {
                                var aditionalActions = new List<AbstractIntervalAction>();
                                aditionalActions.Add(ReelsActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                aditionalActions.Add(ReelsActionPlans.Sounds.Play(sounds.GetReelAccelerationSound()));
                                aditionalActions.Add(new FuncAction(() =>
                                {
                                    for (int bb = closureReel + 1; bb < engine.ReelConfig.ReelCount; bb++)
                                        engine.ChangeVelocity(bb, velocity, config.AcceleratedDuration);
                                }, true));

                                actionList.Insert(
                                    reelStopIndex,
                                    new SequenceAction(aditionalActions, true));
                            }
                            else
                            {
                                actionList.Add(ReelsActionPlans.Spin.WaitForStopReel(engine, closureReel));
                            }

                            var playAnticipation = i;
                            actionList.Add(new FuncAction(() =>
                            {
                                // Both icon arguments use AnticipationIcons[0], whatever the set
                                // index.
                                anticipatorActivators[playAnticipation].Start(closureReel, closureAnticipator, config.AnticipationIcons[0], config.AnticipationIcons[0]);
                                var anticipatorSound = sounds.GetAnticipatorSound(closureReel, closureAnticipator);
                                if (anticipatorSound != null) 
                                    anticipatorSound.Play();
                            }, true));
                        }
                        else if (config.AnticipationReels[i].Length - iconsCount[i] + anticipatedCount[closureAnticipator] < config.MinIconsForWin[0])
                        {
                            // Anticipator animations and sounds exist to be stopped only if at
                            // least one match has started them.
                            if (anticipatedCount[closureAnticipator] != 0)
                            {
                                actionList.Add(ReelsActionPlans.Spin.WaitForStopReel(engine, closureReel));
                                actionList.Add(ReelsActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
                                var stopAnticipation = i; var isLose = anticipatedCount[i] < config.MinIconsForWin[0];
                                actionList.Add(new FuncAction(() =>
                                {
                                    for (int bb = 0; bb < config.AnticipationReels[closureAnticipator].Length; bb++)
                                    {
                                        if (isLose)
                                            anticipatorActivators[stopAnticipation].Stop(config.AnticipationReels[closureAnticipator][bb], closureAnticipator, config.AnticipationIcons[0], config.AnticipationIcons[0]);
                                        var anticipatorSound = sounds.GetAnticipatorSound(config.AnticipationReels[closureAnticipator][bb], closureAnticipator);
                                        if (anticipatorSound != null)
                                            anticipatorSound.Stop();
                                    }
                                }, true));
                            }
                            streakFlag[i] = true;
                        }
                    }
                }
            }

            // Cleanup waits for the last reel to stop, not for the last reel that was anticipated.
            actionList.Add(ReelsActionPlans.Spin.WaitForStopReel(engine, engine.ReelConfig.ReelCount - 1));
            // An extra fixed delay is added only when set 0 matched as many times as there are
            // entries in _anticipationIcons.
            if (anticipatedCount[0] == _anticipationIcons.Length)
            {
                actionList.Add(ReelsActionPlans.Delay(2000));
            }
            // Stops every anticipator sound of every set, including sets cut off earlier, so none
            // keeps playing after the spin.
            actionList.Add(new FuncAction(() =>
            {
                for (int i = 0; i < config.AnticipationIcons.Length; i++)
                {
                    for (int j = 0; j < config.AnticipationReels[i].Length; j++)
                    {
                        var anticipatorSound = sounds.GetAnticipatorSound(config.AnticipationReels[i][j], i);
                        if (anticipatorSound != null)
                            anticipatorSound.Stop();
                    }
                }
            }, true));
            actionList.Add(ReelsActionPlans.Sounds.Stop(sounds.GetReelAccelerationSound()));
            actionList.Add(new FuncAction(() =>
            {
                engine.ReelDirectionChange -= playstop;
            }, true));

            return new SequenceAction(actionList, true);
        }
    }
}
