/*
 * Builds the timed action plans for a cascading reel game: spinning each reel up and down cell by
 * cell, exploding winning icons and letting the icons above fall into the gaps, and highlighting
 * line, ways and scatter wins. Each public Build method returns a tree of sequence, parallel,
 * delay and callback actions. The callbacks call into the shared FreeFallReelsEngine, and engine
 * events end open-ended waits. Win cells are flat indexes, split into reel = index % reel count
 * and row = index / reel count. Icon data for the highlights comes from the CreateIconInfo and
 * CreateAnimation helpers, which subclasses may override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Color = Evtero.Color;

namespace Plugin.Common
{
    namespace Slot.Slot.Slot57
    {
        /// <summary>
        /// Extends the base plan builder and also keeps the engine as FreeFallReelsEngine, so that
        /// entity start, stop, move and hide calls and the entity events are available.
        /// </summary>
        internal class FreeFallActionPlanBuilder : BaseActionPlanBuilder
        {
            /// <summary>
            /// The same engine the base receives, kept with its concrete type for entity-level
            /// calls and events.
            /// </summary>
            private readonly FreeFallReelsEngine _engine;
            /// <summary>
            /// Name of the icon animation played on each winning cell before it is hidden; its
            /// length is read from the icon's action table.
            /// </summary>
            private readonly FastString _bangAnimName;
            /// <summary>
            /// Pause inserted after each single icon move while a reel cascades.
            /// </summary>
            private readonly float _fallDelay;
            /// <summary>
            /// Start offset added for each successive reel that has exploded cells, so the cascades
            /// ripple across the reels.
            /// </summary>
            private readonly float _reelsDelay;
            /// <summary>
            /// Selects ways-style highlighting, with bound lines around each winning cell, instead
            /// of numbered paylines.
            /// </summary>
            private readonly bool _isNWays;

            public FreeFallActionPlanBuilder(FreeFallReelsEngine engine, ILineModel lineModel,
                IReelsLinesObject lineRenderer, IReelsIconsObject animRenderer, FastString animationName,
                FastString bangAnimName, float fallDelay, float reelsDelay,
                IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
                IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator,
                bool isNWays = false)
                : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator,
                    featureActivator, wildIcons, wildEnumerator)
            {
                _engine = engine;
                _bangAnimName = bangAnimName;
                _fallDelay = fallDelay;
                _reelsDelay = reelsDelay;
                _isNWays = isNWays;
            }

            /// <summary>
            /// Spins up one reel. After a stagger of reel × SpinStartDelay, each cell starts, from
            /// the highest row down to row 0, with SpinStartDelay between cells; for example, reel
            /// 2 with delay 0.1 starts its first cell after 0.2 s. The returned parallel group also
            /// holds a wait that ends only when the engine has reported every cell of this reel
            /// accelerated.
            /// </summary>
            private AbstractIntervalAction StartReel(int reel, ISpinConfig config)
            {
                List<AbstractIntervalAction> entityActions = new List<AbstractIntervalAction>();
                entityActions.Add(new EmptyAction() {Duration = reel * config.SpinStartDelay,});

                for (int i = _engine.ReelConfig.LineCount - 1; i >= 0; --i)
                {
                    // Copy of the loop variable, so each callback starts its own row rather than
                    // the final value of i.
                    int closreClosereLine = i;
                    entityActions.Add(new FuncAction(() =>
                    {
                        _engine.StartEntity(reel, closreClosereLine, new Vector2D(0f, config.SpinSpeed),
                            config.AccelerationDuration);
                    }));
                    entityActions.Add(new EmptyAction() {Duration = config.SpinStartDelay,});
                }

                AbstractIntervalAction wait = new EmptyAction();
                // No fixed length: the wait stays open until the handler below calls End.
                wait.Duration = float.NegativeInfinity;
                // Counts down by one for each accelerated entity of this reel; zero means the
                // whole reel is at speed.
                int countEntityInReel = _engine.ReelConfig.LineCount;

                // Declared before it is assigned so that the lambda can remove itself from the
                // event.
                Action<Entity> OnEntityAccelerated = null;
                OnEntityAccelerated = entity =>
                {
                    // Only entities whose reel index component matches this reel are counted.
                    Index reelIndex = _engine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
                    int entityReel = entity.Get<int>(reelIndex);

                    if (entityReel == reel)
                    {
                        if (--countEntityInReel == 0)
                        {
                            wait.End();
                            _engine.EntityAccelerated -= OnEntityAccelerated;
                        }
                    }
                };

                // The handler is attached when the plan is built, not when the plan starts
                // running.
                _engine.EntityAccelerated += OnEntityAccelerated;

                return new ParallelAction(wait, new SequenceAction(entityActions));
            }

            /// <summary>
            /// Clears the drawn lines, starts the looping spin sound, then runs the start of every
            /// reel in parallel. The reels still begin one after another because of the per-reel
            /// delay in StartReel.
            /// </summary>
            public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds,
                IAnticipationConfig anticipatorConfig)
            {
                List<AbstractIntervalAction> entityActions = new List<AbstractIntervalAction>();

                for (int i = 0; i < _engine.ReelConfig.ReelCount; ++i)
                {
                    int closureReel = i;
                    entityActions.Add(StartReel(closureReel, config));
                }

                return new SequenceAction(ActionPlans.Line.ClearLines(lineRenderer), Sounds.PlayLooping(sounds.GetStartSpinSound()),
                    new ParallelAction(entityActions));
            }

            public override AbstractIntervalAction CheckAnticipationsBehavior(List<List<int>> viewReels,
                IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
            {
                // The anticipation settings are ignored; the reels stop the same way as in a
                // normal stop.
                return BuildStopRegularSpinPlan(viewReels, spinConfig, sounds);
            }

            /// <summary>
            /// Mirror of StartReel for stopping. After reel × SpinStopDelay, rows stop from the
            /// highest down to row 0, each landing on winTapes[row], and the stop sound restarts
            /// after every cell. The group finishes once the engine has reported every entity of
            /// this reel stopped.
            /// </summary>
            private AbstractIntervalAction StopReel(int reel, List<int> winTapes, ISpinConfig config, IReelSoundModel sounds)
            {
                List<AbstractIntervalAction> entityActions = new List<AbstractIntervalAction>();
                entityActions.Add(new EmptyAction() {Duration = reel * config.SpinStopDelay,});

                for (int i = _engine.ReelConfig.LineCount - 1; i >= 0; --i)
                {
                    int closreLine = i;

                    entityActions.Add(new FuncAction(() =>
                    {
                        // winTapes holds this reel's final icons indexed by row, so it needs at
                        // least LineCount entries.
                        _engine.StopEntity(reel, closreLine, winTapes[closreLine]);
                    }));
                    entityActions.Add(new EmptyAction() {Duration = config.SpinStopDelay,});
                    // Stopping the sound before playing it restarts it for each landing cell
                    // instead of overlapping it.
                    entityActions.Add(Sounds.Stop(sounds.GetStopReelSound()));
                    entityActions.Add(Sounds.Play(sounds.GetStopReelSound()));
                }

                AbstractIntervalAction wait = new EmptyAction();
                wait.Duration = float.NegativeInfinity;
                // Counts down by one for each stopped entity of this reel; the handler
                // unsubscribes when it reaches zero.
                int countEntityInReel = _engine.ReelConfig.LineCount;

                Action<Entity> OnEntityStoped = null;
                OnEntityStoped = entity =>
                {
                    Index reelIndex = _engine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
                    int entityReel = entity.Get<int>(reelIndex);

                    if (entityReel == reel)
                    {
                        if (--countEntityInReel == 0)
                        {
                            wait.End();
                            _engine.EntityStoped -= OnEntityStoped;
                        }
                    }
                };

                _engine.EntityStoped += OnEntityStoped;

                return new ParallelAction(wait, new SequenceAction(entityActions));
            }

            /// <summary>
            /// Cascades one reel after its winning cells are hidden. Every surviving entity above
            /// the lowest exploded row moves down by the number of exploded rows below it. The
            /// hidden entities are then reused to refill the vacated top rows, each taking its new
            /// icon from newViewReels. Example: exploded rows [4, 2] move row 3 to 4, row 1 to 3
            /// and row 0 to 2; then the entity from row 4 goes to row 1 and the one from row 2 to
            /// row 0. Each move is followed by fallDelay. lines must be non-empty.
            /// </summary>
            private AbstractIntervalAction ExplodeIconsOnReel(int reel, int[] lines, float fallDelay,
                List<List<int>> newViewReels, ISpinConfig config)
            {
                Vector2D maxVelocity = new Vector2D(0, config.SpinSpeed);
                // Descending order puts the lowest exploded row first, which the delta walk below
                // relies on.
                Array.Sort(lines, (x, y) => y - x);

                List<AbstractIntervalAction> entityActions = new List<AbstractIntervalAction>();

                List<Entity> hiden = new List<Entity>();

                // Entities are looked up now, while the plan is built, so they refer to the board
                // as it was before any move.
                for (int j = 0; j < lines.Length; j++)
                {
                    Entity hidenEntity = _engine.GetStopedEntity(reel, lines[j]);

                    hiden.Add(hidenEntity);
                }

                // delta counts the exploded rows at or below the current row; indexDelta points at
                // the next exploded row still ahead in the upward walk.
                int delta = 1;
                int indexDelta = 1;
                for (int i = lines[0] - 1; i >= 0; --i)
                {
                    // An exploded row is skipped, and it adds one to the drop distance of every
                    // row above it.
                    if (indexDelta < lines.Length && i == lines[indexDelta])
                    {
                        delta++;
                        indexDelta++;
                    }
                    else
                    {
                        Entity entity = _engine.GetStopedEntity(reel, i);
                        int path = i + delta;

                        entityActions.Add(new FuncAction(() =>
                        {
                            // The cell's icon index is set to the post-cascade icon before the
                            // entity arrives there.
                            _engine.IconEnumerator.SetWinIndex(reel, path, newViewReels[reel][path]);
                            _engine.MoveEntityTo(entity, path, maxVelocity);
                        }));

                        entityActions.Add(new EmptyAction() {Duration = fallDelay,});
                    }
                }

                // After the walk, delta equals the number of exploded rows, so counting it down
                // gives target rows delta-1 down to 0.
                for (int i = 0; i < hiden.Count; i++)
                {
                    int closure = i;
                    delta--;
                    int path = delta;
                    entityActions.Add(new FuncAction(() =>
                    {
                        _engine.IconEnumerator.SetWinIndex(reel, path, newViewReels[reel][path]);
                        _engine.MoveEntityTo(hiden[closure], path, maxVelocity);
                    }));

                    entityActions.Add(new EmptyAction() {Duration = fallDelay,});
                }

                return new SequenceAction(entityActions);
            }


            /// <summary>
            /// Plays the bang animation on every cell of oldWinLines, hides those entities, runs
            /// the BuildAfterBangAnimation hook, then cascades each affected reel. The reels are
            /// staggered by _reelsDelay in reel order, counting only reels that had exploded cells.
            /// newViewReels supplies the icons that land in each row.
            /// </summary>
            public virtual AbstractIntervalAction BuildBangAnimation(List<Line> oldWinLines, List<Line> newWinLines,
               List<List<int>> oldViewReels,  List<List<int>> newViewReels, ISpinConfig config, IReelSoundModel sounds, long totalWin, long totalBet)
            {
                SetArray<int>[] reels = new SetArray<int>[_engine.ReelConfig.ReelCount];
                // Groups the winning flat indexes by reel; for example, with 5 reels, index 12 is
                // reel 2, row 2. Reels with no winning cell stay null.
                foreach (Line line in oldWinLines)
                {
                    foreach (int index in line.IconsIndexes)
                    {
                        int reel = index % _engine.ReelConfig.ReelCount;
                        int path = index / _engine.ReelConfig.ReelCount;
                        if (reels[reel] == null)
                        {
                            reels[reel] = new SetArray<int>();
                        }

                        reels[reel].Add(path);
                    }
                }

                List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

                List<AbstractIntervalAction> iconActions = new List<AbstractIntervalAction>();

                for (int i = 0; i < _engine.ReelConfig.ReelCount; i++)
                {
                    for (int j = 0; reels[i] != null && j < reels[i].Array.Length; j++)
                    {
                        int path = reels[i].Array[j];

                        float delay = 0f;

                        List<AbstractIntervalAction> animationActions = new List<AbstractIntervalAction>();

                        // If the icon has its own bang action, its duration sets how long to wait
                        // before stopping the animation; otherwise the wait is zero.
                        SceneObject renderer = engine.IconModel.Icon(oldViewReels[i][path], true,0);
                        AbstractIntervalAction ignore;
                        if (renderer != null &&
                            renderer.Actions.TryGetValue(_bangAnimName, out ignore))
                        {
                            delay = ignore.Duration;
                        }

                        animationActions.Add(ActionPlans.Line.StartAnimationOnIcon(engine, i, path, _bangAnimName));
                        animationActions.Add(new EmptyAction() {Duration = delay});
                        // Fetched while the plan is built, before any cascade moves the entities.
                        Entity hidenEntity = _engine.GetStopedEntity(i, path);
                        animationActions.Add(ActionPlans.Line.StopAnimationOnIcon(engine, i, path, _bangAnimName));
                        animationActions.Add(new FuncAction(() =>
                        {
                            _engine.HideEntity(hidenEntity);
                        }));
                        iconActions.Add(new SequenceAction(animationActions));
                    }
                }

                // The explode sound is chosen by the smallest non-wild icon id among the old win
                // cells, or by -1 when there is none.
                var explodeSound = (_engine.IconModel as FreeFallIconModel).GetExplodeSound(GetMaxIconId(oldWinLines, oldViewReels));
                // The sound and the bang animations are added only when at least one cell
                // explodes.
                if (iconActions.Count > 0)
                {
                    actions.Add(Sounds.Play(explodeSound));
                    actions.Add(new ParallelAction(iconActions));
                }

                actions.Add(BuildAfterBangAnimation(totalWin, totalBet));
                List<AbstractIntervalAction> fallActions = new List<AbstractIntervalAction>();

                // Offset from the start of the fall group. For example, with _reelsDelay 0.2 and
                // explosions on reels 0 and 3, reel 0 falls at 0 and reel 3 at 0.2.
                float totalDelay = 0.0f;
                for (int reel = 0; reel < _engine.ReelConfig.ReelCount; reel++)
                {
                    if (reels[reel] == null)
                        continue;
                    fallActions.Add(new SequenceAction(new EmptyAction() {Duration = totalDelay,},
                        ExplodeIconsOnReel(reel, reels[reel].Array, _fallDelay, newViewReels, config)));

                    totalDelay += _reelsDelay;
                }

                // Placed inside the parallel group, so the stop sound plays as the falls begin
                // rather than after them.
                fallActions.Add(Sounds.Play(sounds.GetStopReelSound()));
                actions.Add(new ParallelAction(fallActions));

                if (actions.Count == 0)
                {
                    return new EmptyAction();
                }

                return new SequenceAction(actions);
            }

            /// <summary>
            /// Hook run between the bang animations and the cascade; the default adds nothing.
            /// </summary>
            protected virtual AbstractIntervalAction BuildAfterBangAnimation(long totalWin, long totalBet)
            {
                return new EmptyAction();
            }

            /// <summary>
            /// Stops all reels in parallel, each staggered by its own stop delay. The spin loop
            /// fades out only after every reel has reported all its entities stopped.
            /// </summary>
            public override AbstractIntervalAction BuildStopRegularSpinPlan(List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
            {
                List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
                for (int i = 0; i < _engine.ReelConfig.ReelCount; i++)
                {
                    int closreReel = i;

                    actions.Add(StopReel(closreReel, viewReels[closreReel], config, sounds));
                }

                return new SequenceAction(new ParallelAction(actions), Sounds.FadeStop(sounds.GetStartSpinSound()));
            }


            /// <summary>
            /// Returns the smallest icon id among the distinct winning cells once the wild icon ids
            /// are removed. It returns -1 when only wilds won or no cell won. The result chooses
            /// the explode sound.
            /// </summary>
            private int GetMaxIconId(List<Line> winLines, List<List<int>> viewReels)
            {
                var totalWinIcons = winLines.SelectMany(p => p.IconsIndexes).Distinct().ToList()
                    .Select(p => viewReels[p % reelCount][p / reelCount]).Except(WildIcons.Select(p => p.IconIndex))
                    .ToList();
                if (totalWinIcons.Count <= 0)
                {
                    return -1;
                }

                return totalWinIcons.Min();
            }

            /// <summary>
            /// Plays the win sound and holds the plan until the sound's player reports that it
            /// finished, then stops the sound. The finish handler sets the wait's Skip flag and
            /// removes itself from the event.
            /// </summary>
            private AbstractIntervalAction GetSoundAction(IReelSoundModel sounds)
            {
                var soundObject = sounds.GetWinSound();
                List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>()
                {
                    Sounds.Play(soundObject),
                };  
                WaitAction totalWinWaitAction = new WaitAction();
                Action onWinSoundStoped = null;
                onWinSoundStoped = () =>
                {
                    totalWinWaitAction.Skip = true;
                    soundObject.Player.PlayingFinished -= onWinSoundStoped;
                };

                soundObject.Player.PlayingFinished += onWinSoundStoped;

                actions.Add(totalWinWaitAction);
                
                actions.Add(Sounds.Stop(soundObject));
                return new SequenceAction(actions);
            }


            /// <summary>
            /// Shows only the first item's lines: it draws them, blinks them and clears them,
            /// alongside the win sound wait. It returns an empty action when the first item has no
            /// lines. animationData must contain at least one item.
            /// </summary>
            private AbstractIntervalAction FreeSpinLineAnimation(IReelsLinesObject renderer,
                AnimationLinesData animationData, FastString animation, float blinkDuration, int blinkIterations, IReelSoundModel sounds)
            {
                // Always zero, so the blink is used directly and the TimedAction branch is never
                // taken.
                const float iterationsDelay = 0f;
                AbstractIntervalAction blink = ActionPlans.Line.Blink(lineRenderer, blinkDuration, blinkIterations);

                List<AbstractIntervalAction> animationActions = new List<AbstractIntervalAction>();
                if (animationData[0].LinesBatch.Count > 0)
                {
                    animationActions.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[0].LinesBatch));
                    animationActions.Add(iterationsDelay > 0
                        ? new TimedAction(blink, iterationsDelay)
                        : blink);
                    animationActions.Add(ActionPlans.Line.ClearLines(renderer));
                }

                if (animationActions.Count > 0)
                {
                    return new ParallelAction(new SequenceAction(animationActions),
                        GetSoundAction(sounds));
                }

                return new EmptyAction();
            }


            /// <summary>
            /// Builds ways data: item 0 highlights every winning cell, followed by one item per win
            /// line. The icon info is computed once and shared by all items.
            /// </summary>
            protected virtual AnimationLinesData CreateAnimationSingleLinesData(List<Line> winLines, List<List<int>> viewReels)
            {
                var info = CreateIconInfo(winLines, viewReels);
                var allLines = CreateAnimationAllLinesData(winLines, viewReels, info);
                foreach (var winLine in winLines)
                {
                    allLines.Add(CreateSingleLineAnimationItem(
                        winLine, info
                    ));
                }

                return allLines;
            }

            /// <summary>
            /// Colors all bound lines of one win line with a single color. It starts with the first
            /// icon's color; if the line has any non-wild icon, the first non-wild icon's color is
            /// used instead, so a line that starts with wilds takes its paying symbol's color. Each
            /// cell adds its icon to IconsBatch and its bound line to LinesBatch.
            /// </summary>
            protected virtual AnimationLinesDataItem CreateSingleLineAnimationItem(Line line, Dictionary<int, IconInfo> iconInfo)
            {
                var dataItem = new AnimationLinesDataItem();
                var tmpIcons = line.IconsIndexes.Select(p => iconInfo[p].DrawId).ToList();
                Color boundColor = GetBoundColor(tmpIcons[0]);
                if (tmpIcons.Any(p => WildIcons.FindIndex(x => x.IconIndex == p) == -1))
                {
                    int firstNonWild = tmpIcons.First(p => WildIcons.FindIndex(x => x.IconIndex == p) == -1);
                    boundColor = GetBoundColor(firstNonWild);
                }

                foreach (int iconIndex in line.IconsIndexes)
                {
                    dataItem.IconsBatch.Add(
                        new IconIndex(iconInfo[iconIndex].ReelId, iconInfo[iconIndex].LineId, iconInfo[iconIndex].DrawId)
                    );
                    dataItem.LinesBatch.Add(new ColoringLine(boundColor,
                        lineModel.GetSymbolBoundLine(iconIndex).Line));
                }

                return dataItem;
            }

            /// <summary>
            /// Wraps the all-cells item as the only entry; the icon info is computed here when the
            /// caller does not pass it.
            /// </summary>
            protected virtual AnimationLinesData CreateAnimationAllLinesData(IEnumerable<Line> winLines, List<List<int>> viewReels,
                Dictionary<int, IconInfo> info = null)
            {
                return new AnimationLinesData
                {
                    CreateAllLinesAnimationItem(info ?? CreateIconInfo(winLines, viewReels))
                };
            }

            /// <summary>
            /// Adds one bound line per distinct winning cell, colored by that cell's own icon. It
            /// fills no icon batch.
            /// </summary>
            protected AnimationLinesDataItem CreateAllLinesAnimationItem(IReadOnlyDictionary<int, IconInfo> iconInfo)
            {
                var dataItem = new AnimationLinesDataItem();
                foreach (int iconIndex in iconInfo.Keys)
                {
                    var line = lineModel.GetSymbolBoundLine(iconIndex);
                    dataItem.LinesBatch.Add(new ColoringLine(GetBoundColor(iconInfo[iconIndex].DrawId), line.Line));
                }

                return dataItem;
            }

            /// <summary>
            /// Color of the first line-data entry for the given icon, or white when there is no
            /// line model.
            /// </summary>
            protected Color GetBoundColor(int index)
            {
                if (lineModel == null)
                {
                    return Color.White;
                }

                var lineData = lineModel.GetLineData(index);
                return lineData[0].Color;
            }

            /// <summary>
            /// Position and icon of one winning cell: flat index, reel, row and the icon shown
            /// there.
            /// </summary>
            internal struct IconInfo
            {
                internal int Index { get; set; }
                internal int ReelId { get; set; }
                internal int LineId { get; set; }
                internal int DrawId { get; set; }
            }

            /// <summary>
            /// Maps each distinct winning flat index to its reel, row and icon. For example, with 5
            /// reels, index 7 becomes reel 2, row 1 and icon viewReels[2][1]. A cell shared by
            /// several lines appears once.
            /// </summary>
            protected virtual Dictionary<int, IconInfo> CreateIconInfo(IEnumerable<Line> winLines,
                IReadOnlyList<List<int>> viewReels)
            {
                return winLines.SelectMany(p => p.IconsIndexes).Distinct().ToList()
                    .Select(p => new IconInfo()
                    {
                        Index = p,
                        ReelId = p % reelCount,
                        LineId = p / reelCount,
                        DrawId = viewReels[p % reelCount][p / reelCount]
                    }).ToDictionary(p => p.Index, p => p);
            }

            /// <summary>
            /// Highlights regular wins and plays their sounds in parallel. Ways mode uses per-cell
            /// bound lines. Otherwise, item 0 holds the payline of every win line and each later
            /// item holds one win line.
            /// </summary>
            public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines,
                List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
            {
                List<AbstractIntervalAction> totalActions = new List<AbstractIntervalAction>();
                AnimationLinesData allLinesData = new AnimationLinesData();
                if (_isNWays)
                {
                    allLinesData = CreateAnimationSingleLinesData(winLines, viewReels);
                }
                else
                {
                    AnimationLinesDataItem tmpAllLinesData = new AnimationLinesDataItem();
                    // Lines with LineIndex 0 get no payline; the others use LineIndex minus one as
                    // the index into the line model.
                    foreach (Line line in winLines.Where(line => line.LineIndex != 0))
                    {
                        tmpAllLinesData.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
                    }

                    allLinesData.Add(tmpAllLinesData);

                    //только по одной линии
                    foreach (Line winLine in winLines)
                    {
                        tmpAllLinesData = MakeExcludedLineDataItem(winLine, viewReels, -1);
                        allLinesData.Add(
                            tmpAllLinesData); //every single winline animation with its symbol bound and symbol lines
                    }
                }

                totalActions.Add(new ParallelAction(
                    ActionPlans.Line.StartLineAnimations(engine, lineRenderer, allLinesData, animationName, config.BlinkDuration,
                        config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
                    Sounds.StartLineSound(engine, allLinesData, animationName, config.BlinkDuration,
                        config.BlinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));

                return new SequenceAction(totalActions);
            }


            /// <summary>
            /// With no wins, the plan only waits NoWinDelay. Otherwise it builds one item holding
            /// either the bound lines of all winning cells (ways) or all paylines, and passes it to
            /// FreeSpinLineAnimation, which shows only that first item.
            /// </summary>
            public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines,
                List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
            {
                if (winLines.Count == 0)
                {
                    return Sounds.Delay(config.NoWinDelay);
                }

                AnimationLinesData allLinesData = new AnimationLinesData();
                if (_isNWays)
                {
                    allLinesData = CreateAnimationAllLinesData(winLines, viewReels);
                }
                else
                {
                    AnimationLinesDataItem tmpAllLinesData = new AnimationLinesDataItem();
                    foreach (Line line in winLines.Where(line => line.LineIndex != 0))
                    {
                        tmpAllLinesData.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
                    }

                    allLinesData.Add(
                        tmpAllLinesData); //this contains all lines animation, without exceptions and symbolBounds
                }

                return FreeSpinLineAnimation(lineRenderer, allLinesData,
                    animationName, config.BlinkDuration, config.BlinkIterations, sounds);
            }

            /// <summary>
            /// Ways mode builds its own scatter plan; other modes use the base version. Item 0
            /// collects the expanding wilds found on the reels, and item 1 holds the cells of the
            /// first win line with LineIndex 0, drawn in yellow. The plan stops the spin sound,
            /// runs the wild start actions, plays the line animations with sound, then stops the
            /// wilds.
            /// </summary>
            public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines,
                List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
            {
                if (_isNWays)
                {
                    AnimationLinesData newAllLinesData = new AnimationLinesData();
                    AnimationLinesDataItem allLinesBatch = new AnimationLinesDataItem();
                    newAllLinesData.Add(allLinesBatch);

                    // Stays null when no win line has LineIndex 0, which leaves item 1 empty.
                    List<int> winLine = null;
                    for (int i = 0; i < winLines.Count; i++)
                    {
                        if (winLines[i].LineIndex == 0)
                        {
                            winLine = winLines[i].IconsIndexes;
                            break;
                        }
                    }

                    List<AbstractIntervalAction> wildAnimationActions = new List<AbstractIntervalAction>();
                    List<AbstractIntervalAction> stopWildActions = new List<AbstractIntervalAction>();

                    for (int i = 0; i < viewReels.Count; i++)
                    {
                        foreach (var winIcon in WildIcons)
                        {
                            for (int j = 0; j < viewReels[i].Count; j++)
                            {
                                int lineIndex = j;
                                int wild = winIcon.IconIndex;
                                // prevTarget is the icon one row up, or -1 on row 0, so a wild run
                                // is detected only at its first row.
                                int nextIndex = j > 0 ? j - 1 : j;
                                int target = viewReels[i][lineIndex];
                                int prevTarget = (lineIndex != nextIndex) ? viewReels[i][nextIndex] : -1;
                                int count = viewReels[i].Count;
                                // Length of the run of this wild from row j onward, passed as the
                                // wild's size when its position is looked up.
                                var countedIcons = viewReels[i]
                                    .GetRange(lineIndex, count - lineIndex)
                                    .TakeWhile(p => p == wild).ToList();
                                var rangeFromLineIndex = Enumerable.Range(lineIndex, count - lineIndex).ToList();
                                var wildSize = countedIcons.Count();
                                if (lineIndex != -1 && ContainsReel(winLines, viewReels, i, rangeFromLineIndex) &&
                                    target != prevTarget && target == winIcon.IconIndex &&
                                    wildActivator != null) // wild anim start 
                                {
                                    int closureReel = i;
                                    var wildPosition = WildEnumerator.GetIconPosition(j, wildSize);
                                    var wildIndex = WildEnumerator.GetIconIndex(winIcon.IconIndex, i, viewReels);
                                    // do wild swap
                                    if (WildEnumerator.WildSize == count && !winIcon.IsLong)
                                    {
                                        // Reached when the wild size equals the reel height and
                                        // the wild is not marked long. It overwrites the whole
                                        // column of viewReels with the wild, so later rows match
                                        // the row above and start no new run, and the line
                                        // animations see the swapped column.
                                        for (int k = 0; k < viewReels[closureReel].Count; k++)
                                        {
                                            viewReels[i][k] = winIcon.IconIndex;
                                        }
                                    }

                                    allLinesBatch.Wilds.Add(i);

                                    // The start, the delay of the animation's length and the extra
                                    // wild animation all go into one list that later runs as a
                                    // single parallel group, so that stage lasts as long as the
                                    // longest wild animation.
                                    wildAnimationActions.Add(new FuncAction(() =>
                                    {
                                        wildActivator.Start(closureReel, wildPosition, wildIndex, lineIndex);
                                    }));

                                    wildAnimationActions.Add(Sounds.Delay(wildActivator.AnimationDuration(closureReel,
                                        wildPosition,
                                        wildIndex, lineIndex)));

                                    wildAnimationActions.Add(new FuncAction(() =>
                                    {
                                        StartAdditionalWildAnimation(viewReels);
                                    }));


                                    stopWildActions.Add(new FuncAction(() =>
                                    {
                                        wildActivator.Stop(closureReel, wildPosition, wildIndex, lineIndex);
                                    }));

                                    allLinesBatch.IconsBatch.Add(new IconIndex(i, j, wild));
                                }
                            }
                        }
                    }

                    // A fresh item for the scatter line; the wilds item stays as entry 0.
                    allLinesBatch = new AnimationLinesDataItem();

                    if (winLine != null)
                    {
                        foreach (int winIcon in winLine)
                        {
                            allLinesBatch.LinesBatch.Add(new ColoringLine(Color.Yellow,
                                lineModel.GetSymbolBoundLine(winIcon).Line));
                            // Splits the flat index into reel and row to read the current icon,
                            // which may already be a swapped-in wild.
                            int reelId = winIcon % reelCount;
                            int workAttemptId = winIcon / reelCount;
                            int icon = viewReels[reelId][workAttemptId];
                            allLinesBatch.IconsBatch.Add(new IconIndex(reelId, workAttemptId, icon));
                        }
                    }

                    newAllLinesData.Add(allLinesBatch);

                    List<AbstractIntervalAction> resultActions = new List<AbstractIntervalAction>();

                    resultActions.Add(Sounds.Stop(sounds.GetStartSpinSound()));
                    resultActions.Add(new ParallelAction(wildAnimationActions));
                    resultActions.Add(new ParallelAction(
                        ActionPlans.Line.StartLineAnimations(engine, lineRenderer, newAllLinesData, animationName,
                            config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels,
                            wildActivator), Sounds.StartLineSound(engine, newAllLinesData, animationName,
                            config.BlinkDuration,
                            config.BlinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
                    resultActions.Add(new ParallelAction(stopWildActions));

                    return new SequenceAction(resultActions);
                }

                return base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds);
            }
        }
    }
}
