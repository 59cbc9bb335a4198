/*
 * Plays the exploding-wild feature after a spin. It finds every icon with id 12 or 13 in the
 * spin's view reels and asks the substitute icon id manager which cells each explosion transforms.
 * Explosions are chained, so each one starts from the ids left by the earlier ones. Run builds one
 * action sequence that plays the explosions one after another and then animates the final
 * transformed icons. It keeps the runner's awaiter referenced until that sequence finishes. The
 * sequence is bracketed by skip Enabled and Disabled messages, a Triggered message ends it early,
 * and GetIconId exposes the final per-cell ids through the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using static Plugin.Common.Slot.Events.SkipEvents;
using Plugin.Common.Slot.ReelEngineExtentions;
using Plugin.Common.Slot.Slot;
using Plugin.Common.Slot.Slot.Slot108;
using ReelsEngine;
using ReelsEngine.Components;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Components
{
    class Slot108SubstituteWildComponent : SubstituteWildComponent, IRunnerComponent, IListener<Triggered>
    {
        /// <summary>
        /// Time into a firework animation before the covered cells switch to their new ids; the
        /// rest of that animation becomes the wild spin wait in CreateSubstituteAction. Used when
        /// the exploding icon id is 13.
        /// </summary>
        private const float BEFORE_BIG_PETARD_MAX_COVER_DURATION = 830.0f;
        /// <summary>
        /// Same split point for every exploding icon other than id 13.
        /// </summary>
        private const float BEFORE_SMALL_PETARD_MAX_COVER_DURATION = 750.0f;
        private const int EXPLODING_FINAL_SOUND_ID = 0;
        /// <summary>
        /// Added to final ids listed in _replaceToAnimatedScatter when free spins are won, e.g. 17
        /// becomes 20.
        /// </summary>
        private const int OVERLAPPED_SCATTER_ICON_CORRECTION = 3;
        /// <summary>
        /// Added to an exploding icon's id for the entity shown while it explodes: 12 becomes 22
        /// and 13 becomes 23, the two icons whose animation durations Initialize reads.
        /// </summary>
        private const int BURNING_WILD_ICON_CORRECTION = 10;

        private readonly int[] _replaceToAnimatedScatter = { 16, 17, 18 };
        /// <summary>
        /// Cells whose id before a transformation is in this list keep their drawable when that
        /// transformation switches ids; it holds the exploding ids 12 and 13 and their +10 forms.
        /// </summary>
        private readonly int[] _skipIconTransformationList = { 22, 23, 12, 13 };

        private float _smallFireworkDuration;
        private float _bigFireworkDuration;
        private float _animationWildDuration;

        /// <summary>
        /// Exploding icons in scan order: columns right to left, and bottom to top within a column.
        /// Their positions index _transformations and the substitute actions of the sequence.
        /// </summary>
        private readonly List<IconData> _explodingIconData = new List<IconData>();
        private readonly Slot108SubstituteIconIdManager _substituteIconIdManager;
        /// <summary>
        /// Awaiter passed to Run, held with AddRef while the sequence plays and released when it
        /// finishes or on Unload.
        /// </summary>
        private Awaiter<bool> _wildComponentAwaiter;

        /// <summary>
        /// Copy of the spin's view reels, indexed [row][column]; every id lookup during a run reads
        /// it.
        /// </summary>
        private List<List<int>> _transformedViewReels;
        /// <summary>
        /// Final data per cell after all explosions, filled by the sequence and used by GetIconId.
        /// </summary>
        private List<IconData> _transformedIconData = new List<IconData>();
        /// <summary>
        /// One list per exploding icon, in the same order, holding the cells that explosion
        /// transforms with their incoming and corrected ids.
        /// </summary>
        private readonly List<List<IconData>> _transformations = new List<List<IconData>>();

        private Game _game;
        private ActionActivator _substituteActionActivator;
        private ReelEngine _reelEngine;
        private BaseSoundSceneObject _explodingFinalSound;
        private Index _drawableIndex;
        private bool _freeSpinsWonInCurrentSpin;

        public Slot108SubstituteWildComponent(Slot108SubstituteIconIdManager substituteIconIdManager)
        {
            _substituteIconIdManager = substituteIconIdManager;
        }

        /// <summary>
        /// Reads durations from the unnamed action of icons 22, 23 and 0; the first two set the
        /// explosion timing and the last sets how long the final transformed icons animate.
        /// </summary>
        public override void Initialize()
        {
            _explodingFinalSound = _iconModel.GetIconSound(EXPLODING_FINAL_SOUND_ID);
            _reelEngine = _reelsGame.ReelEngine;
            _drawableIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            _smallFireworkDuration = _iconModel.Icon(22, true, 0).Actions[string.Empty].Duration;
            _bigFireworkDuration = _iconModel.Icon(23, true, 0).Actions[string.Empty].Duration;
            _animationWildDuration = _iconModel.Icon(0, true, 0).Actions[string.Empty].Duration;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _game = context.Game;
            _reelEngine = _reelsGame.ReelEngine;
        }

        /// <summary>
        /// Registers for Triggered before the base subscription; Unsubscribe removes it after the
        /// base, in mirror order.
        /// </summary>
        public override void Subscribe()
        {
            MachineEnvironment.EventAggregator.AddListener(this);
            base.Subscribe();
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // Ignores the call while an earlier sequence is still started; the awaiter passed in
            // that case gets no AddRef.
            if (_substituteActionActivator != null && _substituteActionActivator.Started)
            {
                return;
            }

            // Uses the current spin result, or the last one in the game response when none is set.
            var spinResult = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;

            _transformedViewReels = spinResult.viewReels.Select(x => x.Select(y => y).ToList()).ToList();

            CollectExplodingWildIconData();

            // Win line id 0 marks free spins won. It must be set before the transformation loop
            // below, which passes it to CorrectIconId; set later, the ids would use the previous
            // spin's value.
            _freeSpinsWonInCurrentSpin = spinResult.winLines.Any(x => x.lineId == 0);

            // With no exploding icons the awaiter is left untouched and no sequence is built.
            if (_explodingIconData.Count == 0)
            {
                return;
            }

            // Must run in order: each call appends to _transformations, and call i reads lists 0
            // to i-1 for the ids it starts from.
            for (var i = 0; i < _explodingIconData.Count; i++)
            {
                CollectIconDataForTransformation(_explodingIconData[i], i);
            }

            _wildComponentAwaiter = awaiter;
            // The extra reference keeps the runner waiting until
            // OnCreateExplodingSequenceActionDone releases it.
            _wildComponentAwaiter.AddRef();
            var createExplodingActionSequence = new List<AbstractIntervalAction>();
            CreateExplodingWithSubstituteActions(createExplodingActionSequence);
            _substituteActionActivator = new ActionActivator(_game,
                CreateSkipAction(new SequenceAction(createExplodingActionSequence)));

            _substituteActionActivator.Start();
            _substituteActionActivator.Action.Done += OnCreateExplodingSequenceActionDone;
        }

        /// <summary>
        /// Create exploding sequence with substitute actions
        /// </summary>
        /// <param name="actionSequence">Action sequence</param>
        private void CreateExplodingWithSubstituteActions(List<AbstractIntervalAction> actionSequence)
        {
            // One substitute action per exploding icon, so explosions play one after another in
            // scan order.
            for (var i = 0; i < _explodingIconData.Count; i++)
            {
                actionSequence.Add(CreateSubstituteAction(_explodingIconData[i], i));
            }

            // The final ids are collected only when this step runs, after all explosions; the
            // empty action makes the step last at least the wild animation duration while the
            // icons animate.
            actionSequence.Add(new ParallelAction(new FuncAction(() =>
            {
                _transformedIconData = CollectTransformedIconData();
                foreach (var iconData in _transformedIconData)
                {
                    _reelEngine.StartAnimation(iconData.Entity, string.Empty);
                }
            }, true), new EmptyAction().WithDuration(_animationWildDuration)));

            actionSequence.Add(new FuncAction(() => _reelEngine.StopAllAnimations(), true));

            // Only when free spins are won: final ids 16, 17 or 18 are shifted by 3 and redrawn
            // after the animations stop.
            if (_freeSpinsWonInCurrentSpin)
            {
                actionSequence.Add(
                    new FuncAction(() =>
                    {
                        var scatterToSubstitute = _transformedIconData.Where(iconData => _replaceToAnimatedScatter.Contains(iconData.CorrectedId));
                        foreach (var iconData in scatterToSubstitute)
                        {
                            iconData.CorrectedId += OVERLAPPED_SCATTER_ICON_CORRECTION;
                            iconData.Entity.Set(_drawableIndex, iconData.CorrectedId);
                        }
                    }, true));
            }
        }

        /// <summary>
        /// Clearing the activator lets the next Run start a new sequence; releasing the awaiter
        /// frees the waiting runner.
        /// </summary>
        private void OnCreateExplodingSequenceActionDone()
        {
            _substituteActionActivator.Action.Done -= OnCreateExplodingSequenceActionDone;
            _substituteActionActivator = null;
            _wildComponentAwaiter.Release();
            _wildComponentAwaiter = null;
        }

        /// <summary>
        /// Create skip substitute wild components sequence action
        /// </summary>
        /// <param name="action">Action that represents substitute wild components action</param>
        /// <returns>Action sequence</returns>
        private AbstractIntervalAction CreateSkipAction(SequenceAction action)
        {
            // Brackets the explosion sequence with the Enabled and Disabled skip messages.
            return new SequenceAction(new List<AbstractIntervalAction>
            {
                new FuncAction(() => MachineEnvironment.EventAggregator.SendMessageAsync<Enabled>(), true),
                action,
                new FuncAction(() => MachineEnvironment.EventAggregator.SendMessageAsync<Disabled>(), true)
            });
        }

        /// <summary>
        /// When skip action triggered, stop substitute wild components actions
        /// </summary>
        /// <param name="message">Skip triggered event</param>
        public void Handle(Triggered message)
        {
            // Expects a run in progress: the activator is non-null only from Run until
            // OnCreateExplodingSequenceActionDone or Unload clears it.
            _substituteActionActivator.End();
        }

        /// <summary>
        /// Create substitute sequence action
        /// </summary>
        private SequenceAction CreateSubstituteAction(IconData explodedEntity, int transformationNumber)
        {
            var run = new List<AbstractIntervalAction>();

            // One firework animation is split in two: wait the cover duration, switch ids, then
            // wait the rest. E.g. with a big firework duration of 1000, id 13 waits 830 and then
            // 170.
            float beforeTransformationWithCoverDuration;
            float wildSpinDuration;
            if (explodedEntity.Id == 13)
            {
                beforeTransformationWithCoverDuration = BEFORE_BIG_PETARD_MAX_COVER_DURATION;
                wildSpinDuration = _bigFireworkDuration - beforeTransformationWithCoverDuration;
            }
            else
            {
                beforeTransformationWithCoverDuration = BEFORE_SMALL_PETARD_MAX_COVER_DURATION;
                wildSpinDuration = _smallFireworkDuration - beforeTransformationWithCoverDuration;
            }

            // First step: show the exploding cell as its +10 firework icon, in both the reel
            // engine and the drawable index.
            var substituteExplodedEntity = new FuncAction(() =>
            {
                _reelEngine.SubstituteEntity(explodedEntity.Reel, explodedEntity.Line, explodedEntity.Id, explodedEntity.Id + BURNING_WILD_ICON_CORRECTION);
                explodedEntity.Entity.Set(_drawableIndex, explodedEntity.Id + BURNING_WILD_ICON_CORRECTION);
            }, true);

            run.Add(new SequenceAction(
                new EmptyAction().WithDuration(beforeTransformationWithCoverDuration),
                new FuncAction(() =>
                {
                    // Redraws every cell of this explosion with its corrected id, except those
                    // whose incoming id is in the skip list; the exploding cell then gets its own
                    // corrected id.
                    foreach (var iconData in _transformations[transformationNumber])
                    {
                        if (_skipIconTransformationList.Contains(iconData.Id))
                        {
                            continue;
                        }
                        iconData.Entity.Set(_drawableIndex, iconData.CorrectedId);
                    }

                    explodedEntity.Entity.Set(_drawableIndex, explodedEntity.CorrectedId);
                }, true),
                new EmptyAction().WithDuration(wildSpinDuration),
                new FuncAction(() => _reelEngine.SubstituteEntity(explodedEntity.Reel, explodedEntity.Line, explodedEntity.Id, explodedEntity.CorrectedId), true),
                new FuncAction(() =>
                {
                    // Stops animations on all entities carrying the substitute marker.
                    var substituteFilter = _reelEngine.EntitiesEngine.GetComponentIndex(SubstituteSystem.SubstituteMarker);
                    var filter = _reelEngine.EntitiesEngine.GetFilterByIndex(substituteFilter);
                    var entities = _reelEngine.EntitiesEngine.GetEntities(filter);
                    foreach (var entity in entities.Array)
                    {
                        _reelEngine.StopAnimation(entity);
                    }
                }, true),
                new FuncAction(() =>
                {
                    // Only the last explosion plays the final sound.
                    if (transformationNumber == (_explodingIconData.Count - 1))
                    {
                        _explodingFinalSound.Play();
                    }
                }, true)));

            // Marked entities are removed once the timed steps end, before the next explosion's
            // action starts.
            return new SequenceAction(
                substituteExplodedEntity,
                new ParallelAction(run),
                new FuncAction(() => _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker), true));
        }

        /// <summary>
        /// Collect all exploding wild icon entities
        /// </summary>
        private void CollectExplodingWildIconData()
        {
            // Resets all per-run lists; Run calls this before any transformation data is built.
            _explodingIconData.Clear();
            _transformations.Clear();
            _transformedIconData.Clear();

            // Takes the column count from row 0 and scans columns from last to first, rows bottom
            // to top; e.g. with 5 columns, hits in column 4 come first. The column becomes the
            // IconData reel and the row its line.
            for (var column = _transformedViewReels[0].Count - 1; column >= 0; column--)
            {
                for (var row = _transformedViewReels.Count - 1; row >= 0; row--)
                {
                    if (_transformedViewReels[row][column] == 12 || _transformedViewReels[row][column] == 13)
                    {
                        _explodingIconData.Add(new IconData(_transformedViewReels[row][column], column, row, _reelEngine.GetStopedEntity(column, row), 0));
                    }
                }
            }
        }

        /// <summary>
        /// Collect should be transformed icons of the possible exploded icines
        /// </summary>
        /// <param name="explodingIconData">Icon data of the exploding icon</param>
        /// <param name="transformationIndex">Sequences of the icon data for final transformation</param>
        private void CollectIconDataForTransformation(IconData explodingIconData, int transformationIndex)
        {
            // The manager judges each cell from its id in the view-reel copy, but the id
            // transformed comes from GetTransformedIconId, so a cell already changed by an earlier
            // explosion continues from that result.
            var iconData = new List<IconData>();

            for (var row = _transformedViewReels.Count - 1; row >= 0; row--)
            {
                for (var column = _transformedViewReels[row].Count - 1; column >= 0; column--)
                {
                    if (_substituteIconIdManager.IconShouldBeTransformed(row, column, _transformedViewReels[row][column], explodingIconData))
                    {
                        var transformedIconId = GetTransformedIconId(transformationIndex, row, column);
                        var correctedIconId = _substituteIconIdManager.CorrectIconId(transformedIconId, _freeSpinsWonInCurrentSpin);

                        var data = new IconData(transformedIconId, column, row, _reelEngine.GetStopedEntity(column, row),
                            correctedIconId);

                        iconData.Add(data);

                        // The exploding icon's CorrectedId is filled here, and only if the manager
                        // selects its own cell.
                        if (explodingIconData.Line == row && explodingIconData.Reel == column)
                        {
                            explodingIconData.CorrectedId = correctedIconId;
                        }
                    }
                }
            }

            // Lands at index transformationIndex because Run calls this in order starting at 0.
            _transformations.Add(iconData);
        }

        /// <summary>
        /// Collect final transformed icons
        /// </summary>
        private List<IconData> CollectTransformedIconData()
        {
            // Walks explosions from last to first and keeps the first entry per cell, so the
            // latest explosion wins: a cell changed by explosions 0 and 2 keeps explosion 2's
            // data.
            var toTransform = new List<IconData>();
            for (var i = _transformations.Count - 1; i >= 0; i--)
            {
                for (var j = 0; j < _transformations[i].Count; j++)
                {
                    var iconData = _transformations[i][j];
                    if (!toTransform.Any(x => x.Line == iconData.Line && x.Reel == iconData.Reel))
                    {
                        toTransform.Add(iconData);
                    }
                }
            }

            return toTransform;
        }

        /// <summary>
        /// The data is empty from the start of a Run until the sequence's animation step has run.
        /// </summary>
        public int GetIconId(int id, int reel, int line)
        {
            return _substituteIconIdManager.GetIconId(id, reel, line, _transformedIconData);
        }

        /// <summary>
        /// Get transformed iconId for the cell in reels.
        /// </summary>
        /// <param name="transformationIndex">Transformation sequence</param>
        /// <param name="line">Line</param>
        /// <param name="reel">Reel</param>
        private int GetTransformedIconId(int transformationIndex, int line, int reel)
        {
            // Cells of the first explosion start from the view-reel id; later ones take the
            // corrected id of the most recent earlier explosion covering the cell, else the
            // view-reel id.
            if (transformationIndex == 0)
            {
                return _transformedViewReels[line][reel];
            }

            for (var i = transformationIndex - 1; i >= 0; i--)
            {
                var iconData = _transformations[i].FirstOrDefault(x => x.Line == line && x.Reel == reel);

                if (iconData != null)
                {
                    return iconData.CorrectedId;
                }
            }

            return _transformedViewReels[line][reel];
        }

        /// <summary>
        /// Stops any running sequence and releases a held awaiter so it is not left referenced,
        /// then unloads the base.
        /// </summary>
        public override void Unload(LoadContext context)
        {
            _responseWrapper = null;
            _drawableIndex = null;
            _game = null;
            _reelEngine = null;
            _reelsGame = null;
            _explodingFinalSound = null;

            if (_substituteActionActivator != null)
            {
                _substituteActionActivator.Stop();
                _substituteActionActivator = null;
            }

            if (_wildComponentAwaiter != null)
            {
                _wildComponentAwaiter.Release();
                _wildComponentAwaiter = null;
            }
            base.Unload(context);
        }
    }
}
