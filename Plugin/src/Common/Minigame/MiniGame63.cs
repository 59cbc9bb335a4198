/*
 * Runs a pick-two bonus against a row of goal thresholds. In each pass the player picks two of
 * twelve items and every pick is stored with its win. After the second pick the wins are added one
 * by one to a running total that fills a progress bar and passes goals in order. `_lastTotalWin`,
 * `_subStageIndex` and `_currentProgress` carry that state across responses, while `_itemInfos`
 * holds the current pair until its feedback clears it. When the server closes the game, passing
 * every goal wins and anything less loses; restoring rebuilds the total and goal index from saved
 * picks, then replays the unfinished pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using Evtero;
using Evtero.Actions;
using Evtero.SceneV2.Widgets;
using MinigameEngine.Infrastructure.Messaging;
using MinigameEngine.Core.Messaging;
using MinigameEngine;
using Plugin.MiniGame;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame
{
    public class MiniGame63 : MiniGamePluginV3
    {
        /// <summary>
        /// One pick of the current pair: the item index and the level amount the server gave for
        /// it.
        /// </summary>
        private class ItemInfo
        {
            public int _id;
            public int _win;
        }
        
        /// <summary>
        /// Goal thresholds compared against the running total `_lastTotalWin`, so they are
        /// cumulative: goal k is passed when the total reaches `_initValues[k]`.
        /// </summary>
        private List<int> _initValues = null;
        private int _lastTotalWin = 0;
        /// <summary>
        /// Number of goals passed so far, which is also the index of the goal being filled; it
        /// equals `_initValues.Count` once all are passed.
        /// </summary>
        private int _subStageIndex = 0;
        /// <summary>
        /// Progress bar value; each goal spans ONE_GOAL_PERCENT of it, and it is set to 1 once
        /// every goal is passed.
        /// </summary>
        private float _currentProgress = 0;
        /// <summary>
        /// Looked up by id the first time a progress action begins, then reused.
        /// </summary>
        private ProgressBar _progressBar = null;
        private List<ItemInfo> _itemInfos = new List<ItemInfo>();
        /// <summary>
        /// Picks left in the current pair; reset to PICK_COUNT when the pair's feedback starts.
        /// </summary>
        private int _picks = PICK_COUNT;
        private const int ITEM_COUNT = 12;
        private const int PICK_COUNT = 2;
        private const float ONE_GOAL_PERCENT = 0.2f;
        /// <summary>
        /// Time for the bar to cross one whole goal; partial moves get a proportional share.
        /// </summary>
        private const int GOAL_PASS_TIME = 4000;

        public MiniGame63(GameService gameService, StartParams startParams)
            : base(1, 63, gameService, startParams)
        {
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);

            if (bonusMessage != null)
            {
                _initValues = bonusMessage.values;
            }

            // bonusMessage is checked here too, like the lines above, so a null message skips the
            // multiplier.
            if (bonusMessage != null)
                initMessage.SetValue("multi", "X" + Convert.ToString(bonusMessage.multiplayer));

            if (_initValues != null)
            {
                initMessage.AllValues = _initValues.Cast<object>();
            }
        }

        /// <summary>
        /// Plays out a finished pair: marks both picks and announces the collect stage before the
        /// first goal only. It then feeds each pick's win into the goals in pick order and shows
        /// the board values. If the game is still open, it offers a fresh pair in the current
        /// goal's colour. `_itemInfos` is emptied only at the end because the builders above read
        /// it.
        /// </summary>
        private IEnumerable<IMessageCore> GetPickedSlotsFeedbackMessages(List<int> allValues)
        {
            // As an iterator this runs on the first MoveNext, so `_picks` is reset only as the
            // messages are consumed.
            _picks = PICK_COUNT;

            IEnumerable<object> checkedIndexes = _itemInfos.Select(x => x._id).OfType<object>();
            RoundMessage checkedMessage = new RoundMessage(MessageResult.AutoMarked);
            checkedMessage.SetValue("Checked", checkedIndexes);
            yield return checkedMessage;
            if (_subStageIndex == 0)
                yield return new RoundMessage(MessageResult.StageCollectBonus);

            for (int i = 0; i < _itemInfos.Count; i++)            
            {
                foreach (var msg in GetSlotWinMessages(_itemInfos[i]))
                    yield return msg;
            }

            yield return GetPostSlotWinMessage(allValues);


            if (BonusGameState != BonusState.Closed)
            {
                RoundMessage unselectMessage = new RoundMessage(MessageResult.Unselect)
                                               {
                                                   Picks = _picks
                                               };
                unselectMessage.SetValue("Color", GetSubStageColor(_subStageIndex));
                unselectMessage.SelectionArgs = new SelectionEventArgs(allValues, -1);
                unselectMessage.SelectionArgs.RestoreDefaults = true;

                yield return unselectMessage;
            }

            _itemInfos = new List<ItemInfo>();
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            // Round 0 is the intro handled in OnUserSelection, so only later rounds record picks.
            if (MiniGameEngine.CurrentRoundIndex > 0)
            {
                _itemInfos.Add(new ItemInfo()
                {
                    _id = response.userSelection,
                    _win = Convert.ToInt32(response.levelAmount)
                });

                // The pick message is built before `_picks` is decreased, which is why it reports
                // `_picks - 1` as the picks left.
                yield return GetSlotPickMessage(response.userSelection);
                _picks--;

                // The second pick triggers the feedback, enumerated in full before the closed
                // check below, so `_subStageIndex` already includes this pair's wins.
                if (_picks == 0)
                {
                    foreach (var msg in GetPickedSlotsFeedbackMessages(response.icons))
                        yield return msg;
                }               

                if (BonusGameState == BonusState.Closed)
                {
                    // A win needs every goal passed: with three goals `_subStageIndex` must be 3.
                    bool win = _subStageIndex == _initValues.Count;
                    if (win)
                    {
                        yield return new RoundMessage(MessageResult.TotalWin) { TotalWin = Convert.ToInt32(response.amount) };
                    }

                    RoundMessage goalMessage = new RoundMessage(MessageResult.GoalRiched);
                    goalMessage.SetValue("CoinsState", win ? "play" : "lose");
                    yield return goalMessage;

                    // Only a win gets a finish formula; a loss passes null.
                    string finishFormula = win ? BonusHelper.GetFinishFormula(response.totalWin, response.multiplayer, (int)response.totalbet) : null;
                    IRoundMessage finishMessage = GetFinishMessage(response, finishFormula);
                    finishMessage.SetValue("resultState", win ? "win" : "lose");

                    yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
                }
            }
        }

        /// <summary>
        /// Animates the bar between two values over the given time with linear interpolation; if no
        /// widget with id "progress" is found, the action still runs but changes nothing.
        /// </summary>
        private Evtero.Actions.AbstractAction GetProgeressBarAction(float from, float to, int time)
        {
            InterpolateAction<float> progress = new InterpolateAction<float>().WithParameters(time, from, to, MathHelper.LinearInterpolation);
            progress.Beginning += () =>
            {
                if (_progressBar == null)
                    _progressBar = Scene.FindById<ProgressBar>("progress");
            };

            progress.ValueChange += (x) =>
            {
                if (_progressBar != null)
                    _progressBar.Numeric.Value = x;
            };

            return progress;
        }

        /// <summary>
        /// Returns the indexes 0 to `icons.Count - 1` that are not among the pair's picked ids:
        /// with 12 icons and picks 3 and 7, ten indexes remain.
        /// </summary>
        private List<int> GetNotChechedIndexes(IReadOnlyList<int> icons)
        {
            List<int> result = new List<int>();

            for (int i = 0; i < icons.Count; i++)
            {
                int count = _itemInfos.Where(x => x._id == i).Count();
                if (count == 0)
                {
                    result.Add(i);
                }
            }

            return result;
        }

        private RoundMessage GetPostSlotWinMessage(List<int> allValues)
        {
            RoundMessage result = new RoundMessage(MessageResult.AutoUnmarked);

            result.SetValue("Checked", _itemInfos.Select(x => x._id).OfType<object>());
            result.SetValue("NotChecked", GetNotChechedIndexes(allValues).Cast<object>());
            result.AllValues = allValues.OfType<object>();

            return result;
        }

        /// <summary>
        /// Goals 1 to 3 each have their own colour; goal 0 and any higher index use "default".
        /// </summary>
        private string GetSubStageColor(int subStage)
        {
            switch (subStage)
            {
                case 1:
                    return "blue";
                case 2:
                    return "green";
                case 3:
                    return "violet";
                default:
                    return "default";
            }
        }

        /// <summary>
        /// Turns a raise of the total into bar movement. The current goal's width is its threshold
        /// minus the previous one, and a full goal adds ONE_GOAL_PERCENT. Thresholds 100 and 250
        /// with `_subStageIndex` 1 and a raise of 75 add 75 * 0.2 / 150 = 0.1 to
        /// `_currentProgress`.
        /// </summary>
        private float GetNextProgress(float valPromotion)
        {
            float goalVal = _initValues[_subStageIndex];
            if (_subStageIndex > 0)
                goalVal -= _initValues[_subStageIndex - 1];

            return valPromotion * ONE_GOAL_PERCENT / goalVal + _currentProgress;
        }

        private void AddProgressBarLogic(RoundMessage msg, float valPromotion, int time)
        {
            float nextProgress;
            if (_subStageIndex < _initValues.Count)
            {
                nextProgress = GetNextProgress(valPromotion);
            }
            else
                nextProgress = 1;

            // The "ProgressBar" action is always present, as an EmptyAction when the value does
            // not move. `_currentProgress` is updated at once so the next step starts from the new
            // value.
            msg.DynamicActions.Add("ProgressBar", _currentProgress != nextProgress ? GetProgeressBarAction(_currentProgress, nextProgress, time) : new EmptyAction());
            _currentProgress = nextProgress;
        }

        private IMessageCore GetSlotPickMessage(int selection, bool skipSound = false)
        {
            RoundMessage result = new RoundMessage(MessageResult.SignedSlot) { SelectedValue = selection, Picks = _picks - 1, SelectionArgs = GetSelectionArgs(selection) };

            // After the pair's last pick nothing else can be chosen, so NotChecked is empty;
            // otherwise every one of the ITEM_COUNT items except this one stays open.
            if (result.Picks == 0)
            {
                result.SetValue("DialogState", "need");
                result.SetValue("NotChecked", new List<int>());
            }
            else
            {                
                // skipSound, used when restoring, gives the "default" dialog state instead of
                // "another".
                result.SetValue("DialogState", skipSound ? "default" : "another");
                List<int> numbers = new List<int>();

                for (int i = 0; i < ITEM_COUNT; i++)
                {
                    if (i != selection)
                        numbers.Add(i);
                }

                result.SetValue("NotChecked", numbers);                 
            }


            // Amount still missing to the goal being filled: threshold 250 and total 175 give 75.
            result.SetValue("OddMoney", _initValues[_subStageIndex] - _lastTotalWin);

            return result;
        }

        /// <summary>
        /// Builds one step of a win moving the total from startVal to endVal. It also sets
        /// `_lastTotalWin` to endVal, so calls must follow the total in order.
        /// </summary>
        private IMessageCore GetSlotWinMessage(int id, int startVal, int endVal, int slotWin)
        {
            RoundMessage result = new RoundMessage(MessageResult.Picked) { SelectedValue = id };

            result.SetValue("StartValue", startVal);
            result.SetValue("EndValue", endVal);

            float valPromotion = endVal - startVal;
            result.SetValue("Win", slotWin);

            // DecrementGoal is what remains of the current goal after this step; once all goals
            // are passed it is 0.
            if (_subStageIndex < _initValues.Count)
                result.SetValue("DecrementGoal", _initValues[_subStageIndex] - _lastTotalWin - valPromotion);
            else
                result.SetValue("DecrementGoal", 0);

            int time;
            // The animation time is the step's share of GOAL_PASS_TIME: a raise of 75 in a goal
            // 150 wide takes 2000; after the last goal a step takes the full 4000.
            if (_subStageIndex < _initValues.Count)
            {
                int goalVal = _initValues[_subStageIndex] - (_subStageIndex > 0 ? _initValues[_subStageIndex - 1] : 0);
                time = (int)(valPromotion * GOAL_PASS_TIME / goalVal);
            }                
            else
                time = GOAL_PASS_TIME;

            result.SetValue("Time", time);
            AddProgressBarLogic(result, valPromotion, time);

            _lastTotalWin = endVal;

            return result;
        }

        /// <summary>
        /// Sent just after `_subStageIndex` moved on, so PrevGoalIndex is the goal just reached.
        /// GoalBoxIndex is held at the last goal once all are passed: with 3 goals, after the
        /// third, box 2, tab 3, prev 2.
        /// </summary>
        private IMessageCore GetGoalRichedMessage()
        {
            RoundMessage result = new RoundMessage(MessageResult.PlaySwichLevelsIdle);

            if (_initValues != null)
                result.SetValue("GoalBoxIndex", _subStageIndex < _initValues.Count ?  _subStageIndex : _initValues.Count - 1);

            result.SetValue("GoalTabIndex", _subStageIndex);
            result.SetValue("PrevGoalIndex", _subStageIndex - 1);

            return result;
        }

        /// <summary>
        /// Splits one pick's win at each threshold it crosses, yielding a step up to each passed
        /// goal plus a goal message, then a step for the rest. Thresholds 100 and 250, total 80 and
        /// win 200 give 80→100 with Win 20, a goal message, 100→250 with Win 150, a goal message,
        /// then 250→280 with Win 200, the item's full win.
        /// </summary>
        private IEnumerable<IMessageCore> GetSlotWinMessages(ItemInfo info)
        {
            var finalWin = info._win;

            // The test is strict, so a win landing exactly on a threshold skips the loop and is
            // counted by the check after the last step.
            while (_subStageIndex < _initValues.Count && _lastTotalWin + finalWin > _initValues[_subStageIndex])
            {
                finalWin = _lastTotalWin + finalWin - _initValues[_subStageIndex];
                yield return GetSlotWinMessage(info._id, _lastTotalWin, _initValues[_subStageIndex], _initValues[_subStageIndex] - _lastTotalWin);
                _subStageIndex++;
                yield return GetGoalRichedMessage();

                if (finalWin == 0)
                    yield break;
            }

            yield return GetSlotWinMessage(info._id, _lastTotalWin, _lastTotalWin + finalWin, info._win);

            // Exact hit: total 80 and win 20 end at 100, so goal 0 is counted as passed here.
            if (_subStageIndex < _initValues.Count && _lastTotalWin == _initValues[_subStageIndex])
            {
                _subStageIndex++;
                yield return GetGoalRichedMessage();
            }
        }

        /// <summary>
        /// Rebuilds the board from restored state: goals 0 to `_subStageIndex` are marked. The bar
        /// is set without animation to the passed goals times ONE_GOAL_PERCENT plus the part of the
        /// current goal already covered. Thresholds 100 and 250, total 175 and `_subStageIndex` 1
        /// give 0.2 + 75 * 0.2 / 150 = 0.3.
        /// </summary>
        private IMessageCore GetRestoreMessage()
        {
            RoundMessage result = new RoundMessage(MessageResult.Restore);
            List<int> overcomedIndexes = new List<int>();

            for (int i = 0; i <= _subStageIndex; i++)
                overcomedIndexes.Add(i);

            result.TotalWin = _lastTotalWin;

            result.SetValue("Color", GetSubStageColor(_subStageIndex));
            result.SetValue("OvercomedIndexes", overcomedIndexes);
            result.SetValue("SubStage", _subStageIndex);
            int valPromotion = 0;
            if (_initValues != null && _subStageIndex - 1 >= 0)
            {
                valPromotion = _lastTotalWin - _initValues[_subStageIndex - 1];                
            }

            _currentProgress = _subStageIndex * ONE_GOAL_PERCENT;
            _currentProgress = GetNextProgress(valPromotion);
            // Copied so the action sets the value computed here even if `_currentProgress` changes
            // before it begins.
            float progressForLambda = _currentProgress;
            EmptyAction progressBarAction = new EmptyAction();
            progressBarAction.Beginning += () =>
            {
                if (_progressBar == null)
                    _progressBar = Scene.FindById<ProgressBar>("progress");

                if (_progressBar != null)
                    _progressBar.Numeric.Value = progressForLambda;
            };
            result.DynamicActions.Add("ProgressBar", progressBarAction);


            return result;
        }

        /// <summary>
        /// additionalIcons holds the picked item ids in order and userChoices the matching wins;
        /// the last pair may be half done or finished.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            RoundMessage externalInit = new RoundMessage();
            InitializeStartMessage(externalInit, bonusMessage);

            // Throws if additionalIcons is not a List<object>. A null value is handled by the test
            // that follows.
            List<int> additionalIcons = bonusMessage.additionalIcons?.Cast<int>().ToList();
            // No picks yet: the round starts fresh.
            if (additionalIcons == null || additionalIcons.Count == 0)
            {
                RestoreMessages.Add(new RoundMessage(MessageResult.StartNewRound));
                return new NextRoundMessage(1, externalInit);
            }
            if (bonusMessage.userChoices == null || bonusMessage.userChoices.Count == 0)
            {
                return new NextRoundMessage(1, externalInit);
            }

            

            // Only one pick made: it is replayed as the pending first pick of a pair, leaving one
            // pick.
            if (additionalIcons.Count == 1)
            {
                _itemInfos.Add(new ItemInfo()
                {
                    _id = additionalIcons[0],
                    _win = Convert.ToInt32(bonusMessage.userChoices[0])
                });
                RestoreMessages.Add(GetSlotPickMessage(additionalIcons[0]));
                _picks--;
            }
            else
            {
                //later we'll check if we need one more slot pick
                int picked = additionalIcons.Count % 2 == 0 ? 2 : 1;

                // Wins before the replayed picks go straight into the total: with six icons, the
                // first four wins are summed here.
                for (int k = 0; k < bonusMessage.userChoices.Count - picked; k++)
                    _lastTotalWin += (int)bonusMessage.userChoices[k];

                // `_subStageIndex` becomes one past the last threshold the total has reached:
                // thresholds 100, 250 and 400 with a total of 260 give 2.
                for (int k = 0; k < _initValues.Count; k++)
                {
                    if (_lastTotalWin >= _initValues[k])
                        _subStageIndex = k + 1;
                }

                RestoreMessages.Add(GetRestoreMessage());

                int i = additionalIcons.Count - picked;
                _itemInfos.Add(new ItemInfo()
                {
                    _id = additionalIcons[i],
                    _win = Convert.ToInt32(bonusMessage.userChoices[i])
                });
                RestoreMessages.Add(GetSlotPickMessage(additionalIcons[i], true));
                _picks--;

                if (picked == 2)
                {
                    i = additionalIcons.Count - 1;
                    _itemInfos.Add(new ItemInfo()
                    {
                        _id = additionalIcons[i],
                        _win = Convert.ToInt32(bonusMessage.userChoices[i])
                    });
                    RestoreMessages.Add(GetSlotPickMessage(additionalIcons[i]));
                    _picks--;


                    // A completed pair is played through the same feedback as live play, using the
                    // last saved level's values as the board.
                    foreach (var msg in GetPickedSlotsFeedbackMessages(bonusMessage.savedDataByLevels.Last().Cast<int>().ToList()))
                        RestoreMessages.Add(msg);
                }
            }

            return new NextRoundMessage(1, externalInit);
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // Round 0 is the intro: a selection there sends an empty message and moves to round 1
            // without a server response; later selections go to the base class.
            if (MiniGameEngine.CurrentRoundIndex == 0)
            {
                //new rounds
                RoundMessage firstBonusMessage = new RoundMessage();
                MiniGameEngine.ProceedMessage(firstBonusMessage, false);
                MiniGameEngine.ProceedMessage(new NextRoundMessage(1, firstBonusMessage), false);
            }
            else
            {
                //round message
                base.OnUserSelection(sender, e);
            }            
        }
    }
}
