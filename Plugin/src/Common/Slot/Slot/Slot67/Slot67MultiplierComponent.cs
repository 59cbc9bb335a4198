/*
 * Plays a free spins multiplier effect on a winning spin. It finds a block of one special icon on
 * the view reels, builds its animated object, runs that object's play animation and flies a glow
 * particle from the icon to the footer's win holder. Then it shows the win amount in the footer.
 * Initialize must run before Run, because it moves the particle under the win holder. The awaiter
 * passed to Run is held with a reference until the win holder's anim state exits.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Scene;
using ReelsEngine;
using Slots.Common.Plugin.Model;
using System.Collections.Generic;
using System.Linq;
using GameComponent = Evtero.GameComponent;
using Plugin.Common.Slot.Footer;

namespace Plugin.Common.Slot.Slot.Slot67
{
    class Slot67MultiplierComponent : Slot67BigIconAnimationComponent
    {
        private Slot67ReelsGame _slot67ReelsGame = null;
        private int _freeSpinsMultiplier;
        /// <summary>
        /// Duration given to the glow particle's move toward the win holder.
        /// </summary>
        private readonly int _flyingObjectTime = 600;
        private FooterComponent _footer;
        private long _winAmount;
        protected ActionActivator _flyingObjActivator;
        private Awaiter<bool> _animAwaiter;
        private SceneObject _flyingObject;
        private SceneObject _winHolder;
        /// <summary>
        /// The two lists run in parallel: animated object i was built from icon data i.
        /// </summary>
        private List<BigIconData> _bigWildsIconsData = new List<BigIconData>();
        private List<SceneObject> _wildAnimatedObjects = new List<SceneObject>();

        public Slot67MultiplierComponent(FooterComponent footer, string scenePathPattern)
            : base(scenePathPattern)
        {
            _footer = footer;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (_footer != null)
            {
                _footer.Footer.SetPaysBothWaysEnable(true, false);
                _winHolder = _footer.Footer.Scene.FindById<SceneObject>("win_holder");
                // The glow particle is moved from the game scene into the win holder, so its
                // position is set and animated in the win holder's local space.
                _flyingObject = _gameScene.FindById<SceneObject>("glow_particle");
                _gameScene.RemoveChild(_flyingObject, ComponentRemoveMode.None);
                _winHolder.AddChild(_flyingObject);
            }
        }

        public override void Load(Slot.LoadContext context)
        {
            base.Load(context);
            // Stays null when the base reels game is another type. In that case the auto spin
            // check in Run is skipped.
            _slot67ReelsGame = _reelsGame as Slot67ReelsGame;
        }

        public override void Unload(Slot.LoadContext context)
        {
            if (_flyingObjActivator != null)
            {
                // Stops a fly sequence still in progress, so it does not keep posting events to
                // scene objects during unload.
                _flyingObjActivator.Stop();
            }
            base.Unload(context);
        }

        protected override void OnSpin()
        {
            // Switches the pays-both-ways display back to its spin-time setting. Initialize set
            // the opposite flags.
            _footer.Footer.SetPaysBothWaysEnable(false, true);
            base.OnSpin();
        }

        public override void Run(Awaiter<bool> awaiter = null)
        {
            if (_responseWrapper == null)
            {
                return;
            }
            // Falls back to the last spin result stored in the game response when the wrapper
            // holds no current spin result.
            SpinResult spinResult = _responseWrapper.SpinResult != null
                ? _responseWrapper.SpinResult
                : _responseWrapper.GameResponse.lastSpinResult;
            // The effect is played only for a spin that has win lines, a multiplier above 1 and a
            // nonzero win, and never while auto spins remain.
            if(spinResult.winLines.Count == 0 || 
                spinResult.freeSpinsMultiplier <= 1 ||
                spinResult.winAmount == 0)
            {
                return;
            }
            if(_slot67ReelsGame != null && _slot67ReelsGame.GetAutoSpinsCount() > 0)
            {
                return;
            }
            _winAmount = spinResult.winAmount;
            _freeSpinsMultiplier = spinResult.freeSpinsMultiplier;
            FindBigIcons(spinResult.viewReels, spinResult.winLines);
            BuildSpecialObjects(_bigWildsIconsData, _wildAnimatedObjects);
            _animAwaiter = awaiter;
            // One sequence is built and started per animated object. Each one replaces
            // _flyingObjActivator, so the field only ever refers to the most recently built
            // sequence.
            for (int i = 0; i < _wildAnimatedObjects.Count; i++)
            {
                SetFlyingObjectPosition(_wildAnimatedObjects[i], _bigWildsIconsData[i]);
                CreateAnimationSequence(_wildAnimatedObjects[i]);
                if (_flyingObjActivator != null)
                {
                    _flyingObjActivator.Start();
                }
            }
        }

        /// <summary>
        /// Places the particle at the center of the big icon. It adds the big icon animation's
        /// world position and half the block's side to the object's position. For example, a 2-wide
        /// block with 100×100 icons is shifted by 100 on each axis. The result is then converted
        /// into the win holder's local space.
        /// </summary>
        private void SetFlyingObjectPosition(SceneObject animObject, BigIconData iconData)
        {
            Vector2D globalPosition = new Vector2D(animObject.Model.Position.X + 
                _bigIconAnimationPosition.Model.WorldPosition.X + iconData.Size * _iconSize.X / 2,
                animObject.Model.Position.Y + 
                _bigIconAnimationPosition.Model.WorldPosition.Y + iconData.Size * _iconSize.Y / 2);
            _flyingObject.Model.Position = _winHolder.TransformWorldToLocal(globalPosition);
        }
        private void CreateAnimationSequence(SceneObject animObject)
        {
            List<AbstractIntervalAction> list = new List<AbstractIntervalAction>();
            Evtero.States.State wildPlayState = animObject.StateMachine.FindStateById<Evtero.States.State>("play");
            // One reference is added per sequence. The matching Release happens when the win
            // holder's anim state exits, so a waiting caller resumes only after the footer
            // animation ends.
            _animAwaiter?.AddRef();
            AbstractIntervalAction startWildAnimAction = new TimedAction(new FuncAction(() =>
            {
                animObject.StateMachine.PostEvent(new ParamEvent<FastString>("play"));
            }, true), wildPlayState.EnterAction.Duration);
            list.Add(startWildAnimAction);
            AbstractIntervalAction startGlowAnimAction = new TimedAction(new FuncAction(() =>
            {
                // The particle's draw order is raised before its anim event is posted.
                _flyingObject.DrawOrder = 100;
                _flyingObject.PostStateMachineEventAsync("anim");
            }, true), 100);
            list.Add(startGlowAnimAction);
            list.Add(new MoveToObject(_flyingObject, _winHolder)
                .WithInterpolateFunction((a, b, t) => a + (b - a) * t)
                .WithDuration(_flyingObjectTime));
            list.Add(new FuncAction(() =>
            {
                _flyingObject.PostStateMachineEventAsync("default");
                _winHolder.PostStateMachineEventAsync("anim");
                // The particle is reset, the win holder animates and the footer shows the stored
                // win amount only once the particle has arrived.
                _footer.Footer.SetWin(_winAmount,0);
            }, true));
            Evtero.States.State winHolderAnim = _winHolder.StateMachine.FindStateById<Evtero.States.State>("anim");
            System.Action onWinWolderAnimEnded = null;
            onWinWolderAnimEnded = () =>
            {
                // The handler removes itself, so later exits of the same state do not release the
                // awaiter again.
                winHolderAnim.Exited -= onWinWolderAnimEnded;
                _animAwaiter?.Release();
            };
            winHolderAnim.Exited += onWinWolderAnimEnded;
            SequenceAction sequenceAction = new SequenceAction(list);
            _flyingObjActivator = new ActionActivator(_scene.Game, sequenceAction);
            _flyingObjActivator.Action.Done += () =>
            {
                // The field is cleared once the sequence completes, so Unload only stops a
                // sequence that is still running.
                _flyingObjActivator = null;
            };
        }

        protected override string BuildScenePath(BigIconData data)
        {
            // The multiplier fills the first two placeholders and the block's side fills the last
            // two. For example, a multiplier of 3 and a size of 2 give the arguments 3, 3, 2, 2.
            return string.Format(_scenePathPattern, _freeSpinsMultiplier, _freeSpinsMultiplier, data.Size, data.Size);
        }

        /// <summary>
        /// Scans viewReels, indexed [line][reel], for the first special icon. It counts identical
        /// ids to its right on that line to get the block's side. Then it walks down the starting
        /// reel until the id changes. The first block whose top line and side fit inside the grid
        /// is stored, and the method returns, so each call records at most one block.
        /// </summary>
        protected override void FindBigIcons(List<List<int>> viewReels, List<WinLineResult> winLines)
        {
            if (viewReels == null)
            {
                return;
            }
            _wildAnimatedObjects.Clear();
            _bigWildsIconsData.Clear();
            int lines = viewReels.Count;
            int reels = viewReels[0].Count;
            for (int i = 0; i < lines; i++)
            {
                for (int j = 0; j < reels; j++)
                {
                    if (_specialIcons.Contains(viewReels[i][j]))
                    {
                        BigIconData bigIconData = new BigIconData();
                        bigIconData.Id = viewReels[i][j];
                        bigIconData.Reel = j;
                        bigIconData.Size = 1;
                        bool endOfShapeRow = false;
                        for (int k = i; k < lines; k++)
                        {
                            if (!endOfShapeRow)
                            {
                                // Only the block's first line is measured across the reels. Each
                                // equal id to the right adds one to Size.
                                for (int n = j + 1; n < reels; n++)
                                {
                                    if (bigIconData.Id == viewReels[k][n])
                                    {
                                        bigIconData.Size++;
                                    }
                                    else
                                    {
                                        endOfShapeRow = true;
                                        bigIconData.Line = k;
                                        break;
                                    }
                                }
                                endOfShapeRow = true;
                                bigIconData.Line = k;
                            }
                            if (bigIconData.Id != viewReels[k][j])
                            {
                                bigIconData.Line = k - bigIconData.Size;
                                // The outer loop continues from the first line that differs,
                                // because the i++ that follows moves it to k.
                                i = k - 1;
                                break;
                            }
                        }
                        // Skips past the block's columns. When no block is stored, the j++ of the
                        // loop also applies.
                        j += bigIconData.Size;
                        if (bigIconData.Line >= 0 &&
                            (bigIconData.Line + bigIconData.Size) <= lines
                            && !_bigWildsIconsData.Contains(bigIconData))
                        {
                            _bigWildsIconsData.Add(bigIconData);
                            return;
                        }
                    }
                }
            }
        }
    }
}
