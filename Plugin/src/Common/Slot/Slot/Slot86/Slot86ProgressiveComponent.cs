/*
 * Drives the slot 86 progressive ladder. When a spin shows big (17) or small (12) progressive
 * icons, Run works out how many progress units were gained and builds an animation that flies
 * objects from those icons to the character, raises the ladder one unit at a time and makes the
 * character jump up step by step. Jump targets come from a queue built by GenerateJumpQueue; in a
 * bonus, targets past the first multiple of 10 are held in a second queue and replayed when
 * ProgressiveBonusFinished arrives. Two action activators keep the main animation and the jumps
 * apart, so a new spin request can cut the jumps short on their own. The awaiter passed to Run
 * stays open until both the animation and the jump sequence release it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Actions;
using Evtero.Scene;
using Plugin.Common.Slot.Slot.Slot68;
using ReelsEngine.ReelsSceneObjects;
using Slots.Common;
using Slots.Common.Plugin.Model;
using Awaiter = ReelsEngine.Awaiter<bool>;

namespace Plugin.Common.Slot.Slot.Slot86
{
    internal class Slot86ProgressiveComponent : Slot68ProgressiveComponent, IListener<Plugin.Common.Slot.Events.SlotEvents.ProgressiveBonusFinished>
    {
        private TextSceneObject _prizeKeysTxt;
        private ActionActivator _actionActivator;
        private ActionActivator _jumpActionActivator;
        /// <summary>
        /// Marker moved vertically to the first unlit ladder piece in UpdateProgress.
        /// </summary>
        private SceneObject _marker;
        /// <summary>
        /// Extra reference on the Run awaiter, released once by the jump sequence and then cleared
        /// so it is never released twice.
        /// </summary>
        private Awaiter _awaiter;

        /// <summary>
        /// Progress values the character still has to jump to, consumed one per jump.
        /// </summary>
        private Queue<int> _tarzanJumpQueue = new Queue<int>();
        /// <summary>
        /// Jump targets beyond the bonus point, moved into the main queue by Handle after the
        /// progressive bonus ends.
        /// </summary>
        private Queue<int> _tarzanAfterBonusJumpQueue = new Queue<int>();

        /// <summary>
        /// Progress units gained on the current spin; set in Run and read when building the jump
        /// queue and when sharing units between icon kinds.
        /// </summary>
        private int _currentProgressDelta;

        public Slot86ProgressiveComponent(IProgressiveNameConvention nameConvention, string flyingObjScneName, int specialIconId, int prizesQuantity )
            :base(nameConvention, flyingObjScneName, specialIconId, prizesQuantity)
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            _prizeKeysTxt = _gameScene.FindById<TextSceneObject>(_nameConvention.PrizeKeys);
            _marker = _gameScene.FindById<SceneObject>("light_liana");

            // Removes the inherited StoppingSpin handler from the stop phase, so it does not run
            // for this game.
            _reelsGame.GameLogic.Stopping.Exited -= StoppingSpin;

            if (_starHolder != null)
                _starHolder.DrawOrder = 99;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);

            // Each new spin request can cut a running jump sequence short through StopTarzan.
            _reelsGame.StartMakeRequest += StopTarzan;
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);

            if (_reelsGame != null)
                _reelsGame.StartMakeRequest -= StopTarzan;

            // Stops and drops both activators so no action keeps running after unload; they are
            // recreated lazily on next use.
            if (_actionActivator != null)
            {
                _actionActivator.Stop();
                _actionActivator = null;
            }
            if(_jumpActionActivator != null)
            {
                _jumpActionActivator.Stop();
                _jumpActionActivator = null;
            }
        }
           
        public override void OnSlotStarted()
        {
            // Falls back to the last spin result in the game response when the wrapper holds no
            // spin result.
            var msg = _responseWrapper.SpinResult != null ? _responseWrapper.SpinResult : _responseWrapper.GameResponse.lastSpinResult;

            ParseProgressState(msg);
            UpdateTarzanPosition();
            

            _isInitialized = true;
        }

        /// <summary>
        /// Replaces the base spin handling without calling it: plays the spin feedback and ends any
        /// flight still in progress.
        /// </summary>
        protected override void OnSpin()
        {
            if(_spinFeedback != null)
                _spinFeedback.PostStateMachineEventAsync(_nameConvention.SpinFeedBackState);

            if (_flyingObjActivator != null)
                _flyingObjActivator.Action.End();
        }

        protected override void OnReachProgressEnd()
        {   
        }

        protected override void OnGameEnded()
        {
        }

        /// <summary>
        /// No separate progressive game component is created for this game.
        /// </summary>
        public override ProgressiveGameComponent CreateProgressiveGameComponent(LoadContext context)
        {
            return null;
        }

        /// <summary>
        /// After the last bonus (id 3), progress is reset before the new state is parsed; any other
        /// bonus only parses. The character is then placed, and targets held back past the bonus
        /// point become the main queue and play as a non-bonus sequence, which releases any held
        /// awaiter before jumping.
        /// </summary>
        public void Handle(Plugin.Common.Slot.Events.SlotEvents.ProgressiveBonusFinished message)
        {
            if (message.StartParams.ProgressiveBonusId == Slot86Helper.LAST_PROGRESSIVE_BONUS_ID)
            {
                _isInitialized = false;
                ResetProgress();
                ParseProgressState(message.SpinResult);
            }
            else
            {
                ParseProgressState(message.SpinResult);
            }
            _isInitialized = true;

            UpdateTarzanPosition();

            if (_tarzanAfterBonusJumpQueue.Count > 0)
            {
                _tarzanJumpQueue = new Queue<int>(_tarzanAfterBonusJumpQueue);
                _tarzanAfterBonusJumpQueue.Clear();

                GetJumpActionActivator().Stop();
                GetJumpActionActivator(GetTarzanJumpsAction(false)).Start();
            }
        }

        /// <summary>
        /// On a new spin request outside autospins, a jump sequence still running is replaced by a
        /// single jump to _currentProgress, so the character lands on its final step at once.
        /// </summary>
        private void StopTarzan()
        {
            if (_gameScene == null || _gameScene.SlotStateListener == null || _gameScene.SlotStateListener.IsAutoSpins)
                return;

            if (GetJumpActionActivator().Action != null && !GetJumpActionActivator().Action.IsDone)
            {
                _tarzanJumpQueue.Clear();
                _tarzanJumpQueue.Enqueue(_currentProgress);

                GetJumpActionActivator().Stop();
                GetJumpActionActivator(GetTarzanJumpsAction(false)).Start();
            }
        }

        protected override void ParseProgressState(SpinResult spinRes)
        {
            base.ParseProgressState(spinRes);

            if (_prizeKeysTxt == null || spinRes == null || spinRes.bonusLobbyInfo == null || spinRes.bonusLobbyInfo.bonusGameInfo == null)
                return;

            var bonus = spinRes.bonusLobbyInfo.bonusGameInfo;
            _prizeKeysTxt.Text = bonus.Sum(x => x.userStars).ToString();
           
        }

        /// <summary>
        /// A progress of -1 means advance one unit: with _progressSize 30 and 7 units, the count
        /// becomes 8 and progress 8/30. Any other value is a fraction turned back into units with
        /// rounding: 0.33 of 30 is 9.9, plus 0.5 gives 10.4, truncated to 10.
        /// </summary>
        protected override void UpdateProgress(float progress = -1)
        {
            if(progress == -1)
            {
                _accurateProgress++;
                progress = (float)_accurateProgress / _progressSize;
            }
            else
            {
                _accurateProgress = (int)(progress *_progressSize + 0.5f);
            }

            if(_currentProgressTxt != null)
                _currentProgressTxt.Text = _accurateProgress.ToString();

            if(_accurateProgress > _progressSize)
            {
                _accurateProgress = _progressSize;
                progress = 1;
            }

            // Each ladder piece stands for two units, so 7 units light ladders 0 to 2. Only pieces
            // from the last lit count upward are lit, so this method never turns a piece off.
            var progressItemsCount = _accurateProgress / 2;
            for (int i = _enableProgressItems; i < progressItemsCount; ++i)
            {
                var ladder = _gameScene.FindById<SceneObject>(string.Format("ladder_{0}", i));
                if (ladder != null)
                    ladder.PostStateMachineEvent(_enableLadderState);
            }
            _enableProgressItems = progressItemsCount;

            // The marker moves to the height of the first unlit piece, ladder_{count}; if no such
            // piece exists the marker stays where it is.
            var step = _gameScene.FindById<SceneObject>(string.Format("ladder_{0}", _enableProgressItems));
            if(step != null && _marker != null)
                _marker.Model.Position = new Vector2D(_marker.Model.Position.X, step.Model.Position.Y);
        }

        /// <summary>
        /// Places the character on ladder_{_currentProgress / 2} without a jump: even progress
        /// shows the after-step state, odd the after-move state. Progress 7 puts it on ladder_3 in
        /// the after-move state.
        /// </summary>
        private void UpdateTarzanPosition()
        {
            if (_promotionObj == null)
                return;

            var even = _currentProgress % 2 == 0;
            _promotionObj.PostStateMachineEvent(even ? _elfAfterStepState : _elfAfterMoveState);
            var step = _gameScene.FindById<SceneObject>(string.Format("ladder_{0}", _currentProgress / 2));
            if (step != null)
                _promotionObj.Model.Position = step.Model.Position;
        }

        /// <summary>
        /// Defers building the jump sequence until this action runs, so it reads the queue
        /// GenerateJumpQueue filled after the sequence was built, and starts it on the jump
        /// activator so it runs alongside the main animation.
        /// </summary>
        private AbstractIntervalAction GetStartTarzanJumpsAction(bool isBonus)
        {
            return new FuncAction(() =>
            {
                GetJumpActionActivator().Stop();
                GetJumpActionActivator(GetTarzanJumpsAction(isBonus)).Start();
            }, true);
        }

        private AbstractIntervalAction GetTarzanJumpsAction(bool isBonus)
        {
            // With nothing to jump to, or no character state machine, the result only releases the
            // held awaiter.
            if (_tarzanJumpQueue.Count == 0 || _promotionObj == null || _promotionObj.StateMachine == null)
                return new FuncAction(() =>
                {
                    if (_awaiter != null)
                    {
                        _awaiter.Release();
                        _awaiter = null;
                    }
                }, true);

            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

            // One shared action reused for every jump: each run dequeues the next value, posts the
            // move state for even values and the step state for odd ones, and moves the character
            // to ladder_{value / 2}.
            var jumpAction = new FuncAction(() =>
            {
                if (_tarzanJumpQueue.Count == 0)
                    return;

                var progress = _tarzanJumpQueue.Dequeue();

                var even = progress % 2 == 0;
                _promotionObj.PostStateMachineEvent(even ? _elfMoveState : _elfStepState);

                var step = _gameScene.FindById<SceneObject>(string.Format("ladder_{0}", progress / 2));
                if (step != null)
                    _promotionObj.Model.Position = step.Model.Position;

            }, true);

            Action actionDone = () =>
            {
                if (_awaiter != null)
                {
                    _awaiter.Release();
                    _awaiter = null;
                }
            };
            // Outside a bonus the awaiter is released before any jump, so the spin need not wait
            // for the climb; in a bonus it is released only after the jumps and the jump to the
            // house.
            if (!isBonus)
                actions.Add(new FuncAction(actionDone, true));

            var durationMove = _promotionObj.StateMachine.FindStateById(_elfMoveState).EnterAction.Duration;
            var durationStep = _promotionObj.StateMachine.FindStateById(_elfStepState).EnterAction.Duration;
            // Each jump lasts as long as its state's enter animation, with parities assumed to
            // alternate from the first queued value: queue 4, 5, 6 gives move, step, move.
            var nextEven = _tarzanJumpQueue.Peek() % 2 == 0;
            // The number of jumps is fixed by the queue length when the sequence is built.
            for (int i = 0; i < _tarzanJumpQueue.Count; ++i)
            {
                actions.Add(new ParallelAction(jumpAction, new TimedAction(new EmptyAction(), nextEven ? durationMove : durationStep)));
                nextEven = !nextEven;
            }

            if (isBonus)
            {
                actions.Add(GetTarzanJumpToHouseAction());
                actions.Add(new FuncAction(actionDone, true));
            }

            return new SequenceAction(actions);
        }

        /// <summary>
        /// Posts the character's win state and holds for 700 ms.
        /// </summary>
        private AbstractIntervalAction GetTarzanJumpToHouseAction()
        {
            var changeStateAction = new FuncAction(() =>
            {
                if(_promotionObj != null)
                    _promotionObj.PostStateMachineEvent("win");
            }, true);

            return new SequenceAction(changeStateAction, 
                                      new TimedAction(new EmptyAction(), 700));
        }

        /// <summary>
        /// Raises progress by a whole number of units, one UpdateProgress call each, so ladder
        /// pieces and marker move unit by unit; a count of zero or less does nothing.
        /// </summary>
        private AbstractIntervalAction GetUpdateProgressAction(int progress)
        {
            return new FuncAction(() =>
            {
                for (int i = 0; i < progress; ++i)
                    UpdateProgress();
            }, true);
        }

        private SceneObject GetFlyingObject(int lineIndex, int reelIndex)
        {
            if (_sceneBuilder == null || _flyingItemRes == null)
                return null;

            var flyingObj = _sceneBuilder.BuildSceneObject<SceneObject>("root", _flyingItemRes);
            if (flyingObj == null)
                return null;

            _starHolder.AddChild(flyingObj);

            flyingObj.Model.Position = _iconRendererObject.Model.Position + new Vector2D(_reelConfig.SymbolSize.X * (ELF_STAR_POS.X + reelIndex),
                                                                                         _reelConfig.SymbolSize.Y * (ELF_STAR_POS.Y + lineIndex));

            flyingObj.Visible = false;

            return flyingObj;
        }

        /// <summary>
        /// Waits delay ms, then flies one object per icon in parallel straight to the character
        /// over length ms; each shows itself in the given state as it starts and is disposed when
        /// it arrives. If an object can't be built, that icon and every later one get none.
        /// </summary>
        private AbstractIntervalAction GetFlyingObjectsActions(List<IconInfo> wildIcons, string state, int delay, int length)
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();

            for (int k = 0; k < wildIcons.Count; ++k)
            {
                var flyingObj = GetFlyingObject(wildIcons[k].LineIndex, wildIcons[k].ReelIndex);
                if (flyingObj == null)
                    break;

                var moveAction = new MoveToObject(flyingObj, _promotionObj).WithInterpolateFunction((a, b, c) => a + (b - a) * c).WithDuration(length);
                moveAction.Beginning += () =>
                {
                    flyingObj.Visible = true;
                    flyingObj.PostStateMachineEvent(state);
                };
                moveAction.Done += () =>
                {
                    flyingObj.Visible = false;
                    _starHolder.RemoveChild(flyingObj, ComponentRemoveMode.Dispose);
                }; 
                actions.Add(moveAction);
            }
            return new SequenceAction(new InterpolateAction<int>().WithDuration(delay), new ParallelAction(actions));
        }

        /// <summary>
        /// Big icons animate, fly gifts and grant 5 units; small icons then animate, fly stars and
        /// grant the remaining units. The jump sequence is started once, after the first group
        /// present, and covers the whole gain.
        /// </summary>
        private AbstractIntervalAction CreateAnimationActions(List<IconInfo> tarzanWilds, List<IconInfo> janeWilds, bool isBonus)
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            List<AbstractIntervalAction> iterations = new List<AbstractIntervalAction>();

            if (tarzanWilds != null)
            {
                for (int i = 0; i < tarzanWilds.Count; ++i)
                {
                    actions.Add(Slot86Helper.GetWildIconAnim(_reelsGame, tarzanWilds[i]));
                }
                actions.Add(GetFlyingObjectsActions(tarzanWilds, "gift", 3300, 1000));
                actions.Add(new TimedAction(new EmptyAction(), 2700));
                iterations.Add(new ParallelAction(actions));
                iterations.Add(GetUpdateProgressAction(5));
                iterations.Add(GetStartTarzanJumpsAction(isBonus));
            }
            if (janeWilds != null)
            {
                actions.Clear();
                for (int i = 0; i < janeWilds.Count; ++i)
                {
                    actions.Add(Slot86Helper.GetWildIconAnim(_reelsGame, janeWilds[i]));
                }
                // Small icons get what is left after the big icons' 5 units: a gain of 7 with both
                // kinds present gives 5 then 2.
                var progressDelta = tarzanWilds == null ? _currentProgressDelta : _currentProgressDelta - 5;
                actions.Add(GetFlyingObjectsActions(janeWilds, "star", 1700, 1000));
                actions.Add(new TimedAction(new EmptyAction(), 2600));
                iterations.Add(new ParallelAction(actions));
                iterations.Add(GetUpdateProgressAction(progressDelta));
                if (tarzanWilds == null)
                    iterations.Add(GetStartTarzanJumpsAction(isBonus));
            }

            // Runs now, before any of the sequence plays, so the queue starts from
            // _accurateProgress as it stands before the update actions raise it.
            GenerateJumpQueue(isBonus);
            
            return new SequenceAction(iterations);
        }

        /// <summary>
        /// Queues each value from _accurateProgress + 1 through _accurateProgress +
        /// _currentProgressDelta. In a bonus, values after the first multiple of 10 go to the
        /// after-bonus queue: from 8 with a gain of 5, 9 and 10 are jumped now and 11 to 13 after
        /// the bonus.
        /// </summary>
        private void GenerateJumpQueue(bool isBonus)
        {
            _tarzanJumpQueue.Clear();
            _tarzanAfterBonusJumpQueue.Clear();

            var afterBonus = false;
            for (int i = _accurateProgress + 1; i <= _accurateProgress + _currentProgressDelta; ++i)
            {
                if (!afterBonus)
                    _tarzanJumpQueue.Enqueue(i);
                else
                    _tarzanAfterBonusJumpQueue.Enqueue(i);

                afterBonus |= isBonus && i % 10 == 0;
            }
        }

        /// <summary>
        /// Creates the activator on first use and reuses it after; a non-null action replaces its
        /// current one. Callers Stop it before setting a new action and Start it afterwards.
        /// </summary>
        private ActionActivator GetActionActivator(AbstractAction action = null)
        {
            if(_actionActivator == null)
            {
                _actionActivator = (action == null) ? new ActionActivator(_gameScene.Game) : new ActionActivator(_gameScene.Game, action);
            }
            else
            {
                if(action != null)
                    _actionActivator.Action = action; 
            }

            return _actionActivator;
        }
            
        /// <summary>
        /// Same lazy pattern for the activator that plays jumps, so stopping jumps never stops the
        /// main animation.
        /// </summary>
        private ActionActivator GetJumpActionActivator(AbstractAction action = null)
        {
            if(_jumpActionActivator == null)
            {
                _jumpActionActivator = (action == null) ? new ActionActivator(_gameScene.Game) : new ActionActivator(_gameScene.Game, action);
            }
            else
            {
                if(action != null)
                    _jumpActionActivator.Action = action; 
            }

            return _jumpActionActivator;
        }

        public override void Run(Awaiter awaiter = null)
        {
            var msg = _responseWrapper.SpinResult != null ? _responseWrapper.SpinResult : _responseWrapper.GameResponse.lastSpinResult;
            // Nothing happens unless the first progressive state is active, and the awaiter is
            // then left untouched.
            if (msg.progressiveStates == null || msg.progressiveStates.Count == 0 || !msg.progressiveStates[0].isActive)
                return;

            // A lower new value means progress wrapped past the end, so the gain counts only up to
            // the end: size 30, current 27, new 2 gives 3.
            _currentProgressDelta = msg.progressiveStates[0].currentProgress - _currentProgress;
            if (_currentProgressDelta < 0)
                _currentProgressDelta = _progressSize - _currentProgress;

            ParseProgressState(msg);

            var tarzanWilds = Slot86Helper.GetWildList(msg.viewReels, Slot86Helper.BIG_PROGRESSIVE_ICON_ID, Slot86Helper.BIG_PROGRESSIVE_ICON_ID);
            var janeWilds = Slot86Helper.GetWildList(msg.viewReels, Slot86Helper.SMALL_PROGRESSIVE_ICON_ID, Slot86Helper.SMALL_PROGRESSIVE_ICON_ID);
            // No big or small progressive icons means no animation and no hold on the awaiter.
            if(tarzanWilds == null && janeWilds == null)
                return;

            var isBonus = Slot86Helper.IsProgressiveGameReceived(msg.progressiveStates);
            // Two references: one released when the whole sequence is done, the other held in
            // _awaiter for the jump sequence to release.
            awaiter.AddRef();
            awaiter.AddRef();
            _awaiter = awaiter;
            AbstractIntervalAction action = CreateAnimationActions(tarzanWilds, janeWilds, isBonus);

            GetActionActivator().Stop();
            GetActionActivator(action).Start();

            Utils.SubscribeFireOnceEvent(a => action.Done += a, a => action.Done -= a, () => { awaiter.Release(); });
        }
    }
}
