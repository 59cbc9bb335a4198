/*
 * Builds the win presentation as one sequence. The first data item's lines are drawn, blinked and
 * cleared while the win sound plays. Each later item then plays its icons' "repeated" animation
 * and sound while a flame object travels along the matching line and a splash object bursts on
 * each winning icon. The line positions come from the lines map and the reel count from the
 * engine's reel config. Both are captured at construction along with the "lines_flame" and
 * "splash" scene objects.
 */
using System;
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Graphics;
using Evtero.Scene;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.ReelsSceneObjects;

namespace Plugin.Common.Slot.Slot.Slot104
{
    internal class DiamondSantaSplashLineAnimation
    {
        private readonly SceneObject _flame;
        private readonly SceneObject _splash;
        private readonly IReelsConfig _config;
        private readonly DiamondSantaLinesMap _linesMap;
        private readonly List<Int32> _wildIcons;

        public DiamondSantaSplashLineAnimation(SceneObject scene, ReelEngine engine, List<Int32> wildIcons, DiamondSantaLinesMap linesMap)
        {
            _flame = scene.FindById<SceneObject>((FastString)"lines_flame");
            _splash = scene.FindById<SceneObject>((FastString)"splash");
            _config = engine.ReelConfig;
            _linesMap = linesMap;
            _wildIcons = wildIcons;
        }

        public AbstractIntervalAction StartLineAnimation(ReelEngine engine, IReelsLinesObject renderer, AnimationLinesData animationData, FastString animation, float blinkDuration, Int32 blinkIterations,
                                                         List<List<Int32>> viewReels, IReelSoundModel sounds)
        {
            // Item 0 must carry the line batch; when there is no data or no line, nothing is
            // shown.
            if (animationData == null || animationData.Count == 0 || animationData[0].LinesBatch.Count == 0)
            {
                return new EmptyAction();
            }

            var blink = Line.Blink(renderer, blinkDuration, blinkIterations);

            var winSound = sounds.GetWinSound();

            var actions = new List<AbstractIntervalAction>
                {
                    new FuncAction(() =>
                        {
                            if (winSound == null)
                            {
                                return;
                            }

                            winSound.Play();
                        }),
                    Line.AddLinesToDraw(renderer, animationData[0].LinesBatch),
                    blink,
                    Line.ClearLines(renderer),
                    new FuncAction(() =>
                        {
                            if (winSound == null)
                            {
                                return;
                            }

                            winSound.Stop();
                            // Clearing the captured sound makes any later run of this same
                            // sequence skip both Play and Stop.
                            winSound = null;
                        })
                };

            // Item i pairs with LinesBatch[i - 1], so LinesBatch needs at least Count - 1 entries.
            // icons and sound are declared inside the loop, so each iteration's closures keep
            // their own values.
            for (var i = 1; i < animationData.Count; i++)
            {
                var duration = 0f;
                var type = 0;
                // The last non-wild icon whose named animation has a positive length sets both the
                // hold time and the sound. If none qualifies, type stays 0 and the sound for index
                // 0 is used.
                foreach (var index in animationData[i].IconsBatch)
                {
                    AbstractIntervalAction action;
                    var icon = engine.IconModel.Icon(index.DrawableIndex, true, index.Reel);

                    if (icon != null && icon.Actions.TryGetValue(animation, out action) && action.Duration > 0 && !_wildIcons.Contains(index.DrawableIndex))
                    {
                        duration = action.Duration;
                        type = index.DrawableIndex;
                    }
                }

                // Durations under 1, including the unset 0, fall back to blinkDuration.
                if (duration < 1f)
                {
                    duration = blinkDuration;
                }

                var sound = engine.IconModel.GetIconSound(type);

                var icons = animationData[i].IconsBatch;

                // The animation argument serves only for the duration lookup above; playback
                // always uses "repeated".
                actions.Add(new FuncAction(() => StartAnimationOnIcon(engine, icons, sound, (FastString)"repeated")));
                // The hold time and the flame sweep run side by side, and the sweep uses
                // SplashLine's default duration of 1000.
                actions.Add(new ParallelAction(
                    new EmptyAction(duration),
                    SplashLine(animationData[i], animationData[0].LinesBatch[i - 1].Line)));
                actions.Add(new FuncAction(() =>
                    {
                        StopAnimationOnIcon(engine, icons, sound, (FastString)"repeated");
                        sound = null;
                    }));
            }

            return new SequenceAction(actions);
        }

        /// <summary>
        /// An icon with no stopped entity at its reel and line is skipped, and the sound still
        /// plays.
        /// </summary>
        private static void StartAnimationOnIcon(ReelEngine engine, List<IconIndex> icons, BaseSoundSceneObject sound, FastString animation)
        {
            foreach (var index in icons)
            {
                var entity = engine.GetStopedEntity(index.Reel, index.Line);
              
                if (entity == null)
                {
                    continue;
                }

                engine.StartAnimation(entity, animation);
            }

            if (sound != null)
            {
                sound.Play();
            }
        }

        private static void StopAnimationOnIcon(ReelEngine engine, List<IconIndex> icons, BaseSoundSceneObject sound, FastString animation)
        {
            foreach (var index in icons)
            {
                var entity = engine.GetStopedEntity(index.Reel, index.Line);

                if (entity == null)
                {
                    continue;
                }

                engine.StopAnimation(entity, animation);
            }

            if (sound != null)
            {
                sound.Stop();
            }
        }

        /// <summary>
        /// Splits the duration into ReelCount + 1 equal slots, with the first and last moves each
        /// taking half a slot. With 5 reels and 1000, a slot is about 166.7. The first move takes
        /// 83.3, the next four take 166.7 each and the exit move takes 83.3. A final 83.3 wait then
        /// comes before the splash resets.
        /// </summary>
        private AbstractIntervalAction SplashLine(AnimationLinesDataItem data, Polyline line, Single duration = 1000)
        {
            var actions = new List<AbstractIntervalAction>();

            var nodeDuration = duration / (_config.ReelCount + 1);
            // True when the second icon lies on a higher reel, so the sweep runs toward higher
            // reel indices. The batch needs at least two icons.
            var direction = data.IconsBatch[1].Reel - data.IconsBatch[0].Reel > 0;

            actions.Add(new FuncAction(() =>
                {
                    _flame.Model.Position = _linesMap.GetStartPosition(line, direction);
                    _flame.PostStateMachineEvent("anim");
                }));

            for (var i = 0; i < _config.ReelCount; i++)
            {
                // Steps past the icon batch get no splash and use the column for this direction.
                // With 5 reels running backwards, i = 0 maps to reel 4.
                var icon = i < data.IconsBatch.Count ? data.IconsBatch[i] : null;
                var axisX = direction ? i : _config.ReelCount - i - 1;
                var position = icon == null ? _linesMap.GetPosition(axisX, line) : _linesMap.GetPosition(icon.Reel, line);

                actions.Add(new MoveToPosition(_flame, position)
                    .WithInterpolateFunction(Vector2D.LinearInterpolation)
                    .WithDuration(i == 0 ? nodeDuration / 2 : nodeDuration));

                if (icon != null)
                {
                    actions.Add(new FuncAction(() =>
                        {
                            _splash.Model.Position = position;
                            // Posting default before play resets the splash state machine, so it
                            // plays afresh at each icon.
                            _splash.PostStateMachineEvent("default");
                            _splash.PostStateMachineEvent("play");
                        }));
                }
            }

            actions.Add(new MoveToPosition(_flame, _linesMap.GetEndPosition(line, direction))
                .WithInterpolateFunction(Vector2D.LinearInterpolation)
                .WithDuration(nodeDuration / 2));

            actions.Add(new FuncAction(() => _flame.PostStateMachineEvent("default")));
            actions.Add(new EmptyAction(nodeDuration / 2));
            actions.Add(new FuncAction(() => _splash.PostStateMachineEvent("default")));

            return new SequenceAction(actions);
        }
    }
}
