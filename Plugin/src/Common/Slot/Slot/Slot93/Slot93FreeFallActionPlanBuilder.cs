/*
 * Builds the timed action plans for a free-fall reel game: reel stops row by row, win animations
 * that start with an anticipation effect and a random voice clip, and the cascade step. The
 * cascade step drops reels, respins them, shows giant-icon animations and stops them again. Reels
 * move through StartEntity and StopEntity calls on the engine. Each reel's plan runs in parallel
 * with an open-ended wait, which an engine event handler ends once every row of that reel has
 * accelerated or stopped. SandFallShow and GiantIconShow messages sent through the event
 * aggregator drive the footer's busy and skip states.
 */
namespace Plugin.Common.Slot.Slot.Slot93
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Evtero;
    using Evtero.Actions;
    using Evtero.Entities;

    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.Config;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.Components;
    using ReelsEngine.Lines;
    using ReelsEngine.ReelsSceneObjects;

    using Slots.Common;

    using Slot.Slot57;

    internal class Slot93FreeFallActionPlanBuilder : FreeFallActionPlanBuilder
    {
        private readonly IGameConfig _gameConfig;

        /// <summary>
        /// Set from the constructor's engine with as, so it is null for any other engine type.
        /// Every plan method reads the reel config and the entities through it.
        /// </summary>
        private readonly Slot93FreeFallReelsEngine _engine;

        private readonly Slot93FeatureComponent _slot93FeatureComponent;

        private readonly IEventAggregator _eventAggregator;

        public Slot93FreeFallActionPlanBuilder(
            FreeFallReelsEngine engine, 
            ILineModel lineModel, 
            IReelsLinesObject lineRenderer, 
            IReelsIconsObject animRenderer, 
            FastString animationName, 
            float fallDelay, 
            float reelsDelay, 
            IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator, 
            IReelAnimationActivator featureActivator, 
            List<IconDescr> wildIcons, 
            IWildEnumerator wildEnumerator,
            IGameConfig gameConfig,
            Slot93FeatureComponent slot93FeatureComponent,
            IEventAggregator eventAggregator)
            : base(
                engine, 
                lineModel, 
                lineRenderer, 
                animRenderer, 
                animationName, 
                string.Empty, 
                fallDelay, 
                reelsDelay, 
                anticipatorActivator, 
                wildActivator, 
                featureActivator, 
                wildIcons, 
                wildEnumerator, 
                false)
        {
            this._engine = engine as Slot93FreeFallReelsEngine;
            this._slot93FeatureComponent = slot93FeatureComponent;
            this._gameConfig = gameConfig;
            this._eventAggregator = eventAggregator;
        }

        /// <summary>
        /// All reels stop in parallel, but StopReel gives each reel its own start delay, so they
        /// settle left to right. The start-spin sound fades out only after every reel has stopped.
        /// viewReels needs an entry for each reel.
        /// </summary>
        public override AbstractIntervalAction BuildStopRegularSpinPlan(
            List<List<int>> viewReels, 
            ISpinConfig config, 
            IReelSoundModel sounds)
        {
            var reelActions = new List<AbstractIntervalAction>();

            for (var i = 0; i < this._engine.ReelConfig.ReelCount; i++)
            {
                int closureI = i;
                reelActions.Add(this.StopReel(closureI, viewReels[closureI], config, sounds, true));
            }

            return new SequenceAction(new ParallelAction(reelActions), ReelsEngine.BaseGame.ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound()));
        }

        /// <summary>
        /// Plays a 1200-long anticipation animation on the first row holding icon 1 in each reel,
        /// scanning from reel 0 and stopping at the first reel without it. Example: icon 1 on reels
        /// 0, 1 and 3 animates reels 0 and 1 only. If reel 0 lacks icon 1, an EmptyAction is
        /// returned.
        /// </summary>
        private AbstractIntervalAction BuildAnticipationAnimation(List<List<int>> viewReels)
        {
            var anticipationActions = new List<AbstractIntervalAction>();

            for (int reel = 0; reel < viewReels.Count; reel++)
            {
                EmptyAction func = null;

                for (int row = 0; row < viewReels[reel].Count; row++)
                {
                    if (viewReels[reel][row] == 1)
                    {
                        int closureReel = reel;
                        int closureLine = row;
                        func = new EmptyAction();
                        // The stopped entity is looked up when the action begins, not when the
                        // plan is built, so it is the entity in place after the reels settle.
                        func.Beginning += () => 
                        {
                            var entity = this._engine.GetStopedEntity(closureReel, closureLine);
                            this._engine.StartAnimation(entity, "anticipation");
                        };

                        break;
                    }
                }

                if (func == null)
                {
                    // Break rather than continue, so only an unbroken run of reels from the left
                    // counts.
                    break;
                }

                anticipationActions.Add(func.WithDuration(1200));
            }

            if (anticipationActions.Count > 0)
            {
                return new ParallelAction(anticipationActions);
            }

            return new EmptyAction();
        }

        public override AbstractIntervalAction BuildRegularLineAnimation(
            List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            if (winLines.Count == 1 && winLines[0].LineIndex == 0)
            {
                return new EmptyAction();
            }

            return
                new SequenceAction(
                    this.BuildAnticipationAnimation(viewReels), 
                    this.BuildRandomVoiceAnimation(), 
                    base.BuildRegularLineAnimation(winLines, viewReels, config, sounds));
        }

        public override AbstractIntervalAction BuildAutoSpinsLineAnimation(
            List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            return
                new SequenceAction(
                    this.BuildAnticipationAnimation(viewReels), 
                    this.BuildRandomVoiceAnimation(), 
                    base.BuildAutoSpinsLineAnimation(winLines, viewReels, config, sounds));
        }

        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(
            List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            return
                new SequenceAction(
                    this.BuildAnticipationAnimation(viewReels), 
                    this.BuildRandomVoiceAnimation(), 
                    base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds));
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(
            List<Line> winLines,
            List<List<int>> viewReels,
            ISpinConfig config,
            IAnticipationConfig anticipatorConfig,
            IReelSoundModel sounds)
        {
            return
                new SequenceAction(
                    this.BuildAnticipationAnimation(viewReels),
                    this.BuildRandomVoiceAnimation(),
                    base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds));
        }

        private AbstractIntervalAction BuildRandomVoiceAnimation()
        {
            return this._slot93FeatureComponent.GetRandomVoiceAnimation();
        }

        /// <summary>
        /// Builds one cascade step. Old wins decide how many reels fall, newViewReels gives their
        /// new content, and the total of the new wins goes to the giant-icon animations. The stages
        /// run in order: clear lines, fall animations with the SandFallShow message, reel restarts,
        /// resets, the GiantIconShow message, giant-icon start and skip, then the reel stops.
        /// </summary>
        public override AbstractIntervalAction BuildBangAnimation(
            List<Line> oldWinLines,
            List<Line> newWinLines,
            List<List<int>> oldViewReels,
            List<List<int>> newViewReels,
            ISpinConfig config,
            IReelSoundModel sounds,
            long totalWin,
            long totalBet)
        {
            int reelCount = this._engine.ReelConfig.ReelCount;
            var bangReels = new bool[reelCount];
            int bangReelCount = 0;
            // Counts the distinct reels touched by old win lines. Icon indexes are read as row *
            // reelCount + reel, so with 5 reels, index 7 lands on reel 2.
            foreach (var line in oldWinLines)
            {
                foreach (int i in line.IconsIndexes)
                {
                    int reel = i % reelCount;
                    if (!bangReels[reel])
                    {
                        bangReelCount++;
                        bangReels[reel] = true;
                    }
                }
            }

            var startReelActions = new List<AbstractIntervalAction>();
            var startSpinActions = new List<AbstractIntervalAction>();
            var resetReelActions = new List<AbstractIntervalAction>();
            var stopReelActions = new List<AbstractIntervalAction>();

            var sum = newWinLines.Sum(x => x.WinAmount);
            var giantIconSize = this._slot93FeatureComponent.GetGiantIconSize(newViewReels);
            var hasGiantIcon = !string.IsNullOrEmpty(giantIconSize);
            // Restarts reels 0 to bangReelCount - 1 by position, not the exact reels marked in
            // bangReels. Wins on reels 0, 2 and 4 give a count of 3 and restart reels 0, 1 and 2.
            for (int reel = 0; reel < bangReelCount; reel++)
            {
                int closureReel = reel;
                startReelActions.Add(this._slot93FeatureComponent.GetStartFallAnimation(closureReel));
                startSpinActions.Add(this.StartReel(closureReel, config));
                resetReelActions.Add(this._slot93FeatureComponent.GetResetFallAnimation(closureReel));
                // StopReel runs here, at build time, so it sets the win tapes and subscribes its
                // stop handler before the plan plays. Fall sounds are muted while a giant icon is
                // shown.
                stopReelActions.Add(this.StopReel(closureReel, newViewReels[closureReel], config, sounds, !hasGiantIcon));
            }

            // The SandFallShow message joins the fall animations only when at least one reel
            // falls.
            if (bangReelCount > 0)
            {
                startReelActions.Add(this.GetStartFallEventAction());
            }

            var startGiantIconAnimation = hasGiantIcon ? this._slot93FeatureComponent.GetGiantIconStartAnimation(giantIconSize, sum) : new EmptyAction();
            var skipGiantIconAnimation = hasGiantIcon ? this._slot93FeatureComponent.GetGiantIconSkipAnimation(giantIconSize, sum) : new EmptyAction();
            var giantIconEventAction = hasGiantIcon ? this.GetGiantIconEventAction() : new EmptyAction();
            // The giant-icon reset depends on icon 0 sitting in the top row of reel 0 of the old
            // grid.
            var resetGiantIconAnimation = oldViewReels[0][0] == 0 ? this._slot93FeatureComponent.GetGiantIconResetAnimation() : new EmptyAction();

            return new SequenceAction(
                ReelsEngine.BaseGame.ActionPlans.Line.ClearLines(this.lineRenderer), 
                new ParallelAction(startReelActions), 
                new ParallelAction(startSpinActions), 
                resetGiantIconAnimation,
                new ParallelAction(resetReelActions), 
                giantIconEventAction,
                startGiantIconAnimation,
                skipGiantIconAnimation,
                new ParallelAction(stopReelActions));
        }

        /// <summary>
        /// Sends the message without waiting. The footer answers SandFallShow by entering its
        /// busy-spin state, and GiantIconShow by skipping to the current spin result.
        /// </summary>
        private AbstractIntervalAction GetStartFallEventAction()
        {
            return new FuncAction(() =>
            {
                this._eventAggregator.SendMessageAsync(new Slot93Events.SandFallShow());
            }, true);
        }

        private AbstractIntervalAction GetGiantIconEventAction()
        {
            return new FuncAction(() =>
            {
                this._eventAggregator.SendMessageAsync(new Slot93Events.GiantIconShow());
            }, true);
        }

        /// <summary>
        /// Waits reel * SpinStartDelay, then starts rows from bottom to top, one SpinStartDelay
        /// apart, each with velocity (0, SpinSpeed). Example: reel 2 with a delay of 0.1 and 4 rows
        /// waits 0.2, then starts rows 3, 2, 1 and 0 at 0.1 intervals.
        /// </summary>
        private AbstractIntervalAction StartReel(int reel, ISpinConfig config)
        {
            var startReelActions = new List<AbstractIntervalAction>();

            startReelActions.Add(new EmptyAction { Duration = reel * config.SpinStartDelay });
            for (int line = this._engine.ReelConfig.LineCount - 1; line >= 0; line--)
            {
                // Copied on each pass so that each lambda starts its own row, not the loop's final
                // value.
                int closereLine = line;
                startReelActions.Add(
                    new FuncAction(
                        () =>
                        this._engine.StartEntity(reel, closereLine, new Vector2D(0, config.SpinSpeed), 
                            config.AccelerationDuration), true));

                startReelActions.Add(new EmptyAction { Duration = config.SpinStartDelay });
            }

            // The negative infinite duration keeps this wait open until the handler ends it. The
            // ParallelAction finishes only after both the wait and the start sequence are done.
            var wait = new EmptyAction { Duration = float.NegativeInfinity };
            int countEntityInReel = this._engine.ReelConfig.LineCount;
            Action<Entity> OnEntityAccelerated = null;
            // Counts EntityAccelerated events for this reel only. After LineCount of them it ends
            // the wait and unsubscribes itself, which is why the delegate is declared before it is
            // assigned. If fewer entities of the reel accelerate, the wait stays open.
            OnEntityAccelerated = (Entity entity) =>
                {
                    var reelIndexIndex = this._engine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
                    if (entity.Get<int>(reelIndexIndex) == reel)
                    {
                        if (--countEntityInReel == 0)
                        {
                            wait.End();
                            this._engine.EntityAccelerated -= OnEntityAccelerated;
                        }
                    }
                };

            // Subscribed when the plan is built, not when it starts playing.
            this._engine.EntityAccelerated += OnEntityAccelerated;

            return new ParallelAction(wait, new SequenceAction(startReelActions));
        }

        /// <summary>
        /// Icons above 100 are compared by their hundreds. With id 5, both 5 and 512 match, while
        /// 100 is compared unchanged.
        /// </summary>
        private bool CheckIcon(int icon, int id)
        {
            return (icon > 100 ? icon / 100 : icon) == id;
        }

        /// <summary>
        /// Hands winTapes to the icon enumerator at once, then waits reel * SpinStopDelay / 1.8
        /// (reel 3 with a delay of 0.3 waits 0.5). It then stops rows from bottom to top, one
        /// SpinStopDelay per stop step. winTapes is indexed by row and needs LineCount entries.
        /// </summary>
        private AbstractIntervalAction StopReel(
            int reel, List<int> winTapes, ISpinConfig config, IReelSoundModel sounds, bool playSound)
        {
            this._engine.IconEnumerator.SetWinTapes(reel, winTapes);
            var setReelActions = new List<AbstractIntervalAction>();

            setReelActions.Add(new EmptyAction { Duration = reel * config.SpinStopDelay / 1.8f });
            var wasSound = playSound;
            for (int line = this._engine.ReelConfig.LineCount - 1; line >= 0; line--)
            {
                int closureLine = line;

                // A composite icon normally spans two rows: both entities get the composite id in
                // one parallel step, and the loop skips the row above. Edge rows follow the rules
                // below.
                if (winTapes[line] == Slot93Constants.COMPOSITE_ICON_ID)
                {
                    // A composite in the top row is stopped on that row alone.
                    if (line == 0)
                    {
                        bool neighbourDiffers = !this.CheckIcon(winTapes[line + 1], Slot93Constants.COMPOSITE_ICON_ID);
                        bool runOfThree = this.CheckIcon(winTapes[line + 1], Slot93Constants.COMPOSITE_ICON_ID)
                                  && this.CheckIcon(winTapes[line + 2], Slot93Constants.COMPOSITE_ICON_ID)
                                  && !this.CheckIcon(winTapes[line + 3], Slot93Constants.COMPOSITE_ICON_ID);

                        if (!neighbourDiffers || !runOfThree)
                        {
                            setReelActions.Add(new FuncAction(() => this._engine.StopEntity(reel, closureLine, winTapes[closureLine]), true));
                        }
                        else
                        {
                            setReelActions.Add(
                                new ParallelAction(
                                    new FuncAction(
                                        () => this._engine.StopEntity(reel, closureLine, winTapes[closureLine]), true),
                                    new FuncAction(
                                        () => this._engine.StopEntity(reel, closureLine - 1, winTapes[closureLine]), true)));
                            line--;
                        }
                    }
                    else if (line == this._engine.ReelConfig.LineCount - 1)
                    {
                        bool neighbourDiffers = !this.CheckIcon(winTapes[line - 1], Slot93Constants.COMPOSITE_ICON_ID);
                        bool runOfThree = this.CheckIcon(winTapes[line - 1], Slot93Constants.COMPOSITE_ICON_ID)
                                  && this.CheckIcon(winTapes[line - 2], Slot93Constants.COMPOSITE_ICON_ID)
                                  && !this.CheckIcon(winTapes[line - 3], Slot93Constants.COMPOSITE_ICON_ID);

                        if (neighbourDiffers || runOfThree)
                        {
                            setReelActions.Add(new FuncAction(() => this._engine.StopEntity(reel, closureLine, winTapes[closureLine]), true));
                        }
                        else
                        {

                            setReelActions.Add(
                                new ParallelAction(
                                    new FuncAction(
                                        () => this._engine.StopEntity(reel, closureLine, winTapes[closureLine]), true),
                                    new FuncAction(
                                        () => this._engine.StopEntity(reel, closureLine - 1, winTapes[closureLine]), true)));
                            line--;
                        }
                    }
                    else
                    {
                        // Middle rows always pair with the row above.
                        setReelActions.Add(
                            new ParallelAction(
                                new FuncAction(
                                    () => this._engine.StopEntity(reel, closureLine, winTapes[closureLine]), true),
                                new FuncAction(
                                    () => this._engine.StopEntity(reel, closureLine - 1, winTapes[closureLine]), true)));
                        // Skips the row the pair has already stopped, so every row is stopped
                        // exactly once.
                        line--;
                    }
                }
                else
                {
                    setReelActions.Add(
                        new FuncAction(() => this._engine.StopEntity(reel, closureLine, winTapes[closureLine]), true));
                }

                setReelActions.Add(new EmptyAction { Duration = config.SpinStopDelay });

                // With playSound, the fall sound restarts once per reel, after its first stop
                // step.
                if (wasSound)
                {
                    wasSound = false;
                    setReelActions.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Stop(this._slot93FeatureComponent.GetFallSound()));
                    setReelActions.Add(ReelsEngine.BaseGame.ActionPlans.Sounds.Play(this._slot93FeatureComponent.GetFallSound()));
                }
            }

            // The same open-ended wait as in StartReel, ended by counting EntityStoped events for
            // this reel.
            var wait = new EmptyAction { Duration = float.NegativeInfinity };
            int countEntityInReel = this._engine.ReelConfig.LineCount;
            Action<Entity> OnEntityStoped = null;
            OnEntityStoped = (Entity entity) =>
            {
                var reelIndexIndex = this._engine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
                if (entity.Get<int>(reelIndexIndex) == reel)
                {
                    if (--countEntityInReel == 0)
                    {
                        wait.End();
                        this._engine.EntityStoped -= OnEntityStoped;
                    }
                }
            };

            // Subscribed at build time, so BuildBangAnimation registers its stop handlers before
            // the reels even start.
            this._engine.EntityStoped += OnEntityStoped;

            return new ParallelAction(wait, new SequenceAction(setReelActions));
        }
    }
}
