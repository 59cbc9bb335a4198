/*
 * Plays the transformation of special reel icons after a spin: every icon id above
 * MAX_SIMPLE_ICON_ID on the visible reels is animated and then redrawn as a regular icon id. Load
 * keeps references from the context. Initialize looks up the drawable component index and the
 * optional butterfly sound object. Run builds and starts the action plan, holding the caller's
 * awaiter with AddRef until the plan's Done event releases it. Unload stops a plan that is still
 * running.
 */
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Evtero.Scene;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.ReelEngineExtentions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot88
{
    internal class Slot88ButterflyAnimComponent : SlotComponent, IRunnerComponent
    {
        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            _responseWrapper = context.ResponseWrapper;
            _gameScene = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
            _game = context.Game;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (null != _reelsGame.ReelEngine)
            {
                _drawableIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            }
            // May be null, in which case the play event is left out of the plan.
            _butterflySound = _gameScene.FindById<SceneObject>("butterfly_sound");
        }

        public override void Unload(LoadContext context)
        {
            _butterflySound = null;
            _responseWrapper = null;
            _gameScene = null;
            _drawableIndex = null;
            _game = null;
            _reelsGame = null;
            // Stops a plan still running when the component is unloaded.
            if (null != _iconsActivator)
            {
                _iconsActivator.Stop();
            }
            base.Unload(context);
        }

        public void Run(Awaiter<bool> awaiter)
        {
            if (null == _responseWrapper)
            {
                return;
            }
            // Uses the current spin result, falling back to the last spin result from the game
            // response.
            var spinResult = _responseWrapper.SpinResult ?? _responseWrapper.GameResponse.lastSpinResult;
            FindIconsData(spinResult.viewReels);
            // With no special icons the awaiter is never referenced, so the caller is not held.
            if (_iconsData.Count == 0)
            {
                return;
            }
            _butterflyAwaiter = awaiter;
            // The extra reference keeps the awaiter pending until OnButterflyActionDone releases
            // it.
            _butterflyAwaiter.AddRef();
            _iconsActivator = new ActionActivator(_game, new SequenceAction(new[] { CreateStartButterflyActions() }));
            _iconsActivator.Start();
            _iconsActivator.Action.Done += OnButterflyActionDone;
        }

        private void OnButterflyActionDone()
        {
            // Detaches and clears the activator before releasing the awaiter, leaving the
            // component ready for the next Run.
            _iconsActivator.Action.Done -= OnButterflyActionDone;
            _iconsActivator = null;
            _butterflyAwaiter.Release();
            _butterflyAwaiter = null;
        }

        private void FindIconsData(List<List<int>> viewReels)
        {
            // The list is reused across runs, so it is cleared first.
            _iconsData.Clear();
            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    // Ids above MAX_SIMPLE_ICON_ID (16) are transformed. The outer index is stored
                    // as Line and the inner index as Reel, and the entity is looked up in that
                    // same (inner, outer) order.
                    if (viewReels[i][j] > Slot88Constants.MAX_SIMPLE_ICON_ID)
                    {
                        _iconsData.Add(new IconData
                        {
                            Id = viewReels[i][j],
                            Reel = j,
                            Line = i,
                            Entity = _reelsGame.ReelEngine.GetStopedEntity(j, i)
                        });
                    }
                }
            }
        }

        private AbstractIntervalAction CreateStartButterflyActions()
        {
            var startButterflyActions = new List<AbstractIntervalAction>();

            // The sound event joins the same parallel group, so it starts together with the icon
            // animations.
            if (null != _butterflySound)
            {
                startButterflyActions.Add(new FuncAction(() => _butterflySound.PostStateMachineEventAsync("play")));
            }
            for (int i = 0; i < _iconsData.Count; i++)
            {
                int index = i;
                // Length of the default animation of icon MAX_SIMPLE_ICON_ID. The same value is
                // read for every icon.
                float stopSimpleBoomAnimDuration = _reelsGame.ReelEngine.IconModel.Icon(Slot88Constants.MAX_SIMPLE_ICON_ID, true).Actions[Constants.DEFAULT_ANIMATION_ID].Duration;
                startButterflyActions.Add(new FuncAction(() => _reelsGame.ReelEngine.StartAnimation(_iconsData[index].Entity, Constants.DEFAULT_ANIMATION_ID)));
                // Runs alongside the icon's animation. It waits until WAIT_ANIMATION_DURATION
                // before the animation's end and then substitutes the corrected icon at the icon's
                // position. Next it stops animations on all substitute-marked entities, waits
                // WAIT_ANIMATION_DURATION, and sets the original entity's drawable to the
                // corrected id. For a duration of 2000, the substitution happens at 900 and the
                // drawable change at 2000.
                startButterflyActions.Add(new SequenceAction(new[]{
                                                                      new EmptyAction().WithDuration(
                                                                                                     stopSimpleBoomAnimDuration
                                                                                                     -
                                                                                                     Slot88Constants.WAIT_ANIMATION_DURATION), new FuncAction(() => _reelsGame.ReelEngine.SubstituteEntity(_iconsData[index].Reel,
                                                                                                                     _iconsData[index].Line,
                                                                                                                     Slot88Constants.MAX_SIMPLE_ICON_ID,
                                                                                                                     CorrectIconId(_iconsData[index].Id))),
                                                                      new FuncAction(() =>
                                                                      {
                                                                          var substitutionMarkerIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(SubstituteSystem.SubstituteMarker);
                                                                          var substitutedEntitiesFilter = _reelsGame.ReelEngine.EntitiesEngine.GetFilterByIndex(substitutionMarkerIndex);
                                                                          foreach (Entity entity in _reelsGame.ReelEngine.EntitiesEngine.GetEntities(substitutedEntitiesFilter).Array)
                                                                          {
                                                                              _reelsGame.ReelEngine.StopAnimation(entity, "");
                                                                          }
                                                                      }),
                                                                      new EmptyAction().WithDuration(Slot88Constants.WAIT_ANIMATION_DURATION), new FuncAction(() => _iconsData[index].Entity.Set(_drawableIndex, CorrectIconId(_iconsData[index].Id)))
                                                                  }));
            }

            // Entities carrying the substitute marker are removed only after every icon's sequence
            // has finished.
            return new SequenceAction(new AbstractIntervalAction[]{
                                                                      new ParallelAction(startButterflyActions), new FuncAction(() => ReelEngineExtension.RemoveEntitiesByFilter(_reelsGame.ReelEngine.EntitiesEngine, SubstituteSystem.SubstituteMarker))
                                                                  });
        }

        /// <summary>
        /// Maps a special id to a regular one. Ids 17 to 27 subtract 15 (17 becomes 2, 27 becomes
        /// 12), and 28 and 29 subtract 28, giving 0 and 1. Any other id subtracts 16, so 30 and 31
        /// become 14 and 15. Only ids above 16 reach it from FindIconsData.
        /// </summary>
        private int CorrectIconId(int oldID)
        {
            int correctIconValue = 0;
            if (oldID > Slot88Constants.MAX_SIMPLE_ICON_ID && oldID < Slot88Constants.MIN_BUTTERFLY_TRANSFORM_ID_TO_HORSE)
            {
                correctIconValue = oldID - Slot88Constants.CORRECT_SIMPLE_ICON_VALUE;
            }
            else if (oldID > Slot88Constants.MAX_BUTTERFLY_TRANSFORM_ID && oldID < Slot88Constants.MAX_BUTTERFLY_TRANSFORM_ID_TO_HORSE + 1)
            {
                correctIconValue = oldID - Slot88Constants.CORRECT_HORSE_ICONS_VALUE;
            }
            else
            {
                correctIconValue = oldID - Slot88Constants.MAX_SIMPLE_ICON_ID;
            }
            return correctIconValue;
        }

        /// <summary>
        /// Icons found by the last FindIconsData call. The plan's closures read it by index while
        /// the plan runs.
        /// </summary>
        private List<IconData> _iconsData = new List<IconData>();
        private GraphicsSlotGame<BaseReelsGame> _gameScene;
        private ResponseWrapper _responseWrapper;
        private BaseReelsGame _reelsGame;
        private Game _game;
        private Index _drawableIndex;
        /// <summary>
        /// Non-null only while a plan is running, and cleared in OnButterflyActionDone.
        /// </summary>
        private ActionActivator _iconsActivator;
        private Awaiter<bool> _butterflyAwaiter;
        private SceneObject _butterflySound;
    }
}
