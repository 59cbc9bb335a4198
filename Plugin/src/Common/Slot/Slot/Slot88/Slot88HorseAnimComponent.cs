/*
 * During continuing free spins, flies a plus_one marker from each icon of the line with id 0 to
 * the footer's win_holder and raises the footer's free spins counter. Load and ProcessEnvironment
 * capture the game, scene, response, reel config and icon renderer. Initialize, which needs both,
 * reparents the marker and rebuilds the animations of icons 14 and 0. Run finds the cells, holds
 * the awaiter and plays one step per cell in sequence, and OnHorseActionsDone releases the
 * awaiter. The static flag is shared by all instances.
 */
using System;
using System.Collections.Generic;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Entities;
using Index = Evtero.Entities.Index;
using Evtero.Scene;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using Slots.Common.Plugin.Model;
using XLog;
using Plugin.Common.Slot.EnvironmentComponents;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Slot.Slot88
{
    class Slot88HorseAnimComponent : EnvironmentComponent, Components.IRunnerComponent
    {
        private IReelsConfig _reelConfig;
        private SceneObject _iconRendererObject;
        private SceneObject _gameScene;
        private ResponseWrapper _responseWrapper;
        private BaseReelsGame _reelsGame;
        private Awaiter<bool> _animationAwaiter;
        private ActionActivator _iconsActivator;
        private Game _game;
        /// <summary>
        /// Each entry is (reel, line, icon index from viewReels). FindScatterIcons fills the list,
        /// MakeSequenceActions reads it, and each qualifying Run clears it first.
        /// </summary>
        private List<Tuple<int, int, int>> _findedScatterIcons = new List<Tuple<int, int, int>>();
        private FooterComponent _footer;
        /// <summary>
        /// Being static, it holds the value from the last Run of any instance. It is set before
        /// Run's second early exit, so it changes even when nothing plays.
        /// </summary>
        private static bool _isContinuosFreeSpins;

        private SceneObject _extraFreeSpin;
        private Index _drawableIndex;
        private TextSceneObject _freeSpinsText;
        private SceneObject _freeSpinsWinHolder;

        public Slot88HorseAnimComponent(FooterComponent footer)
        {
            _footer = footer;
        }

        public override void ProcessEnvironment(MachineEnvironment environment)
        {
            _reelConfig = environment.ReelEngine.ReelConfig;
            _iconRendererObject = (SceneObject)environment.IconRenderObject;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _reelsGame = context.ReelsGame;
            _responseWrapper = context.ResponseWrapper;
            _gameScene = context.GameScene;
            _game = context.Game;
        }

        public override void Initialize()
        {
            base.Initialize();

            _extraFreeSpin = _gameScene.FindById<SceneObject>("plus_one");
            _extraFreeSpin.DrawOrder = 100;
            // The marker is detached from its scene parent before being added to the win holder,
            // so its position is later set in the holder's local space.
            _extraFreeSpin.SceneParent.RemoveChild(_extraFreeSpin);

            _freeSpinsWinHolder = _footer.Footer.Scene.FindById<SceneObject>("win_holder");
            _freeSpinsWinHolder.AddChild(_extraFreeSpin);

            _freeSpinsText = _footer.Footer.Scene.FindById<TextSceneObject>("freespins_text");
            _drawableIndex = _reelsGame.ReelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.DrawableIndex);

            InitHorseActions();
        }

        private void InitHorseActions()
        {
            SceneObject koniki0 = _reelsGame.ReelEngine.IconModel.Icon(14, true);

            // The ANIMATION_ID action is replaced by the parallel action collected under that same
            // id; the same is done for icon 14 here and for icon 0 below.
            ParallelAction koniki0Parallel = koniki0.CollectParallelAction((FastString)Slot88Constants.ANIMATION_ID);
            koniki0.Actions.Remove((FastString)Slot88Constants.ANIMATION_ID);
            koniki0.Actions.Add((FastString)Slot88Constants.ANIMATION_ID, koniki0Parallel);

            SceneObject koniki8 = _reelsGame.ReelEngine.IconModel.Icon(0, true);

            ParallelAction koniki8Parallel = koniki8.CollectParallelAction((FastString)Slot88Constants.ANIMATION_ID);
            koniki8.Actions.Remove((FastString)Slot88Constants.ANIMATION_ID);
            koniki8.Actions.Add((FastString)Slot88Constants.ANIMATION_ID, koniki8Parallel);
        }

        public override void Unload(LoadContext context)
        {
            if (_freeSpinsWinHolder != null)
            {
                _freeSpinsWinHolder.RemoveChild(_extraFreeSpin);
            }
            
            _responseWrapper = null;
            _gameScene = null;
            _reelConfig = null;
            _iconRendererObject = null;
            _game = null;
            _drawableIndex = null;

            if (_iconsActivator != null)
            {
                _iconsActivator.Stop();
            }
            _reelsGame = null;

            base.Unload(context);
        }
        public void Run(Awaiter<bool> awaiter)
        {
            // Returning without touching the awaiter lets the caller proceed at once; the later
            // early exit works the same way.
            if (_responseWrapper == null)
            {
                return;
            }

            // Prefers the current response's spin result and falls back to the game response's
            // last spin result.
            SpinResult lastSpinResult = _responseWrapper.SpinResult != null ? _responseWrapper.SpinResult : _responseWrapper.GameResponse.lastSpinResult;

            // A free spins count that differs from the total counts as continuing free spins: 3 of
            // 10 sets the flag, while 10 of 10 clears it.
            _isContinuosFreeSpins = lastSpinResult.freeSpins != lastSpinResult.totalFreeSpins;

            // Plays only when there are wins, free spins remain, the flag is set and some win line
            // has id 0.
            if (lastSpinResult.winLines.Count == 0
                || lastSpinResult.freeSpins == 0
                || !_isContinuosFreeSpins
                || !lastSpinResult.winLines.Exists(line => line.lineId == 0))
            {
                return;
            }

            _findedScatterIcons.Clear();

            List<int> winIcons = new List<int>();

            // Icons from every line with id 0 are gathered, so a cell listed by two such lines is
            // added twice.
            for (int i = 0; i < lastSpinResult.winLines.Count; i++)
            {
                if (lastSpinResult.winLines[i].lineId == 0)
                {
                    winIcons.AddRange(lastSpinResult.winLines[i].icons);
                }
            }

            winIcons.Sort();
            FindScatterIcons(winIcons, lastSpinResult.viewReels);

            _animationAwaiter = awaiter;
            // The extra reference keeps the caller waiting until OnHorseActionsDone releases it
            // after the whole sequence ends.
            _animationAwaiter.AddRef();

            _iconsActivator = new ActionActivator(_game, new SequenceAction(MakeSequenceActions()));
            _iconsActivator.Action.Done += OnHorseActionsDone;
            _iconsActivator.Start();
        }

        List<AbstractIntervalAction> MakeSequenceActions()
        {

            List<AbstractIntervalAction> actionsInner = new List<AbstractIntervalAction>();

            foreach (Tuple<int, int, int> scatterIcon in _findedScatterIcons)
            {
                int reelScatter = scatterIcon.Item1;
                int lineScatter = scatterIcon.Item2;
                int iconIndex = scatterIcon.Item3;

                // Icons 28 and 30 are looked up as 14, and 29 and 31 as 15, only to size the wait
                // below. The animation itself starts on the stopped entity unchanged.
                if (iconIndex == 28 || iconIndex == 30)
                {
                    iconIndex = 14;
                }

                if (iconIndex == 29 || iconIndex == 31)
                {
                    iconIndex = 15;
                }

                Entity currentEnt = _reelsGame.ReelEngine.GetStopedEntity(reelScatter, lineScatter);

                // Each step lasts as long as its longer branch: either the marker flight (about
                // 1500 plus 700) or the icon's collected action duration plus 150.
                actionsInner.Add(new ParallelAction(
                    new SequenceAction(MakeExtraFreeSpinAnimation(reelScatter, lineScatter)),
                    new ParallelAction(
                        new FuncAction(() => { _reelsGame.ReelEngine.StartAnimation(currentEnt, FastString.Empty); },
                            true),
                        new EmptyAction() { Duration = _reelsGame.ReelEngine.IconModel.Icon(iconIndex, true).CollectParallelAction(FastString.Empty).Duration + 150 })));
            }
            return actionsInner;
        }

        List<AbstractIntervalAction> MakeExtraFreeSpinAnimation(int reel, int line)
        {
            List<AbstractIntervalAction> actInner = new List<AbstractIntervalAction>();

            actInner.Add(new FuncAction(() =>
            {
                Vector2D worldPosition = new Vector2D(_iconRendererObject.Model.WorldPosition.X + _reelConfig.SymbolSize.X * reel + _reelConfig.SymbolSize.X / 2, _iconRendererObject.Model.WorldPosition.Y + _reelConfig.SymbolSize.Y * line);
                _extraFreeSpin.Model.Position = _freeSpinsWinHolder.TransformWorldToLocal(worldPosition);
            }, true));

            actInner.Add(new ParallelAction(
                    new FuncAction(() =>
                    {
                        _extraFreeSpin.PostStateMachineEventAsync(Slot88Constants.ANIMATION_ID);
                    }, true),
                     new EmptyAction() { Duration = 1500F}));

            AbstractIntervalAction move = ((MoveToObject)new MoveToObject(_extraFreeSpin, _freeSpinsWinHolder)
                    .WithInterpolateFunction((a, b, t) => a + (b - a) * t))
                .WithDuration(700F);

            move.Done += () =>
            {
                _extraFreeSpin.PostStateMachineEvent(Slot88Constants.PARTICLES_ANIMATION_ID);
                // int.Parse throws if the footer text is not a plain integer. Each marker adds
                // one, so three cells raise the counter by three.
                int currnetFreeSpins = int.Parse(_freeSpinsText.TextLineRenderer.Text);
                currnetFreeSpins++;
                _freeSpinsText.TextLineRenderer.Text = currnetFreeSpins.ToString();
            };

            actInner.Add(move);

            return actInner;
        }

        void OnHorseActionsDone()
        {
            // Unsubscribes, drops the activator and releases the reference Run added, so the
            // caller's awaiter can complete.
            _iconsActivator.Action.Done -= OnHorseActionsDone;
            _iconsActivator = null;
            _animationAwaiter.Release();
            _animationAwaiter = null;
        }

        public static bool GetFreeSpinsState()
        {
            return _isContinuosFreeSpins;
        }

        void FindScatterIcons(List<int> indexes, List<List<int>> viewReels)
        {
            foreach (int index in indexes)
            {
                int line = index / _reelConfig.ReelCount;
                int reel = index % _reelConfig.ReelCount;
                _findedScatterIcons.Add(new Tuple<int, int, int>(reel, line, viewReels[line][reel]));
            }
        }
    }
}
