/*
 * Builds the win-line presentation as one sequence of actions. Batch 0 of the animation data only
 * draws its lines and blinks. Every later batch starts the repeated animation on each animated
 * icon, draws its lines and blinks for as long as the longest icon animation found. It then stops
 * the animation on every icon of the batch and clears the lines. Before a long icon's animation
 * starts, its row is moved to the row that the long icon is anchored on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.LongIcons
{
    internal class LongIconsLineAnimations
    {
        /// <summary>
        /// Length used when a drawable index is in longIndexes but has no matching entry in
        /// longIcons.
        /// </summary>
        private const int MIN_LONG_ICON_LENGTH = 2;

        /// <summary>
        /// Animation name used both to start and to stop the icon animations.
        /// </summary>
        private static readonly FastString _repeated = FastString.Make("repeated");

        /// <summary>
        /// getCorrectLongIconLine, when given, replaces LongIconLineUtils.GetCorrectLongIconLine
        /// and receives the batch entry, its drawable index, current line, long length and that
        /// reel's view column; an EmptyAction is returned when no action was added.
        /// </summary>
        public static AbstractIntervalAction StartLineAnimations(ReelEngine engine,
                                                                 IReelsLinesObject renderer,
                                                                 AnimationLinesData animationData,
                                                                 FastString animation,
                                                                 float blinkDuration,
                                                                 int blinkIterations,
                                                                 List<IconDescr> wildIcons,
                                                                 List<List<int>> viewReels,
                                                                 IReelAnimationActivator wildActivator,
                                                                 List<int> longIndexes,
                                                                 List<IconDescr> longIcons,
                                                                 Func<IconIndex, int, int, int, List<int>, int> getCorrectLongIconLine = null)
        {
            float maxIconDuration = 0;
            var blinkAction = Line.Blink(renderer, blinkDuration, blinkIterations);

            var actions = new List<AbstractIntervalAction>();

            if (animationData[0].LinesBatch.Count > 0)
            {
                actions.Add(Line.AddLinesToDraw(renderer, animationData[0].LinesBatch));
                actions.Add(maxIconDuration > 0 ? new TimedAction(blinkAction, maxIconDuration) : blinkAction);
            }

            for (int i = 1; i < animationData.Count; i++)
            {
                // The duration is reset per batch, so each blink is timed only by the icons of its
                // own batch.
                maxIconDuration = 0;

                foreach (var iconIndex in animationData[i].IconsBatch)
                {
                    if (iconIndex.IsAnimated)
                    {
                        // The duration comes from the animated scene's action named by animation;
                        // a missing scene or action leaves the current maximum unchanged.
                        var iconScene = engine.IconModel.Icon(iconIndex.DrawableIndex, true, iconIndex.Reel);

                        AbstractIntervalAction action;
                        if (iconScene != null && iconScene.Actions.TryGetValue(animation, out action))
                            if (action.Duration > maxIconDuration)
                                maxIconDuration = action.Duration;

                        // When the batch has wilds, the duration is taken from the wild activator
                        // for the first batch entry whose drawable index is a wild icon, replacing
                        // the value found above.
                        if (animationData[i].Wilds.Count > 0 && wildActivator != null)
                        {
                            var wild = animationData[i].IconsBatch
                                                       .FindAll(p => wildIcons.Any(wildIcon => wildIcon.IconIndex == p.DrawableIndex))
                                                       .FirstOrDefault();

                            if (wild != null)
                                maxIconDuration = wildActivator.AnimationDuration(iconIndex.Reel, wild.Line, wild.DrawableIndex, WildActivator.CycleAnimation);
                        }

                        // если меняем на длинную иконку, то корректируем линию
                        if (longIndexes.Contains(iconIndex.DrawableIndex))
                        {
                            // The default resolver scans this column up and down from the current
                            // row for the run of entries equal to the drawable index. It returns
                            // the run's first row when that row is above 0, otherwise run length
                            // minus icon length. For column [5,5,2] at row 1 with length 3, the
                            // run is rows 0 to 1, giving 2 - 3 = -1. For [2,5,5] at row 2, it
                            // gives 1.
                            var viewReel = viewReels[iconIndex.Reel];

                            var length = MIN_LONG_ICON_LENGTH;

                            foreach (var icon in longIcons)
                            {
                                if (icon.IconIndex == iconIndex.DrawableIndex)
                                {
                                    length = icon.Length;
                                    break;
                                }
                            }

                            // получаем верную линию
                            iconIndex.Line = getCorrectLongIconLine != null
                                ? getCorrectLongIconLine(
                                    iconIndex,
                                    iconIndex.DrawableIndex,
                                    iconIndex.Line,
                                    length,
                                    viewReel)
                                : LongIconLineUtils.GetCorrectLongIconLine(iconIndex.DrawableIndex, iconIndex.Line, length,
                                    viewReel);
                        }

                        // Because the corrected line is written back into the batch entry, the
                        // stop actions added after the blink address the same row.
                        actions.Add(Line.StartAnimationOnIcon(engine, iconIndex.Reel, iconIndex.Line, _repeated));
                    }
                    else if (wildActivator != null)
                    {
                        // Entries that are not animated only contribute a duration taken from the
                        // wild activator.
                        maxIconDuration = wildActivator.AnimationDuration(
                                                iconIndex.Reel,
                                                iconIndex.Line,
                                                iconIndex.DrawableIndex,
                                                WildActivator.CycleAnimation);
                    }
                }
                actions.Add(Line.AddLinesToDraw(renderer, animationData[i].LinesBatch));
                // With no duration found, the blink runs on its own timing; otherwise it is held
                // for maxIconDuration.
                actions.Add(maxIconDuration > 0 ? new TimedAction(blinkAction, maxIconDuration) : blinkAction);
                // Stop actions are added for every entry of the batch, animated or not.
                actions.AddRange(animationData[i].IconsBatch.Select(iconIndex => Line.StopAnimationOnIcon(engine, iconIndex.Reel, iconIndex.Line, _repeated)));
                actions.Add(Line.ClearLines(renderer));
            }

            if (actions.Count > 0)
                return new SequenceAction(actions);

            return new EmptyAction();
        }
    }
}
