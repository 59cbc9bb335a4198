/*
 * Turns server responses of a 20-pick bonus game into an ordered stream of client round messages,
 * and rebuilds that stream when a session is restored. Each pick may first produce a go-side
 * message, then always a result message. When the bonus state is Closed, it adds a half-win
 * message if needed, a finish-selection message and a finish message. The start side, next side
 * and throw side, together with the bone and maracas counters, are shared across calls. They
 * decide which messages appear, whether the total win is halved, and which level, blink states and
 * finish type are sent. After each pick round, OnRoundReady adds a go-around message when the
 * engine is idle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Plugin.MiniGame;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Minigame.MiniGame43
{
    public class MiniGame43 : MiniGamePluginV3
    {
        private const int MAX_LEVEL = 3;
        private const int COUNT_PICS = 20;
        private const int SIDE_SPLITTER = 9;
        private const int ItemIdxIncludeLeft = 5;
        private const int ItemIdxIncludeRight = 14;
        private const int Multiplier = 2;
        /// <summary>
        /// State string sent when a counter is zero, and as the default blink state when both
        /// counters sit at MAX_LEVEL-1.
        /// </summary>
        private const string DefaultState = "deafult";
        private const string DefaultGoAroundManValue = "default";

        private enum MoveSide
        {
            left,
            right,
            none
        }

        /// <summary>
        /// The values 0, 1 and 2 line up with the raw icon integers cast to this type in restore
        /// and in ConvertResponceToMessage.
        /// </summary>
        [Flags]
        private enum WinResult
        {
            Coin,
            Bone,
            Maracas
        }

        /// <summary>
        /// Number of Bone results so far; SetCountWinItem increments it and the maracas counter,
        /// and both feed level, blink states, halving and finish type.
        /// </summary>
        private int _maracasInvoke;
        private int _boneInvoke;

        private MoveSide _currentStartMovingSide;
        private MoveSide _nextStartMovingSide;
        private MoveSide _currentTrowSide;

        /// <summary>
        /// Cleared by OnRoundReady and set when a response has been fully enumerated; while false,
        /// the next pick emits a go-side message even without a side change.
        /// </summary>
        private bool _roundIsRuning;
        private int _lastSelection;
        private int _amount;

        public MiniGame43(GameService gameService, StartParams startParams)
            : base(1, 43, gameService, startParams)
        {
            InitParams();
        }

        /// <summary>
        /// Start message: 20 picks and a start side of left, matching the values InitParams sets.
        /// </summary>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            initMessage.Picks = COUNT_PICS;
            initMessage.SetValue("StartMovingSide", MoveSide.left.ToString());
            initMessage.SelectedValue = 4;
        }

        protected void InitParams()
        {
            _currentStartMovingSide = MoveSide.left;
            _currentTrowSide = MoveSide.none;
            _nextStartMovingSide = MoveSide.left;
        }

        /// <summary>
        /// Replays stored picks in order, so side state and counters are rebuilt exactly as in live
        /// play. totalWin is a running sum of icons, e.g. icons 10 and 20 give 10, then 30. values
        /// and icons must hold at least as many entries as selections. With no stored picks, only a
        /// go-around message using zeros and the initial left side is added.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var selections = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var values = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            var totalWin = 0;
            var selectedValue = 0;
            var selectedCounter = 0;
            for (int i = 0; i < selections.Count; i++)
            {
                selectedCounter = selections[i];
                var currentWin = (WinResult) values[i];
                selectedValue = bonusMessage.icons[i];
                totalWin += selectedValue;
                // Unlike live play, a go-side message is queued here only on a real side change.
                _currentTrowSide = GetMoveSide(selectedCounter);
                _nextStartMovingSide = _currentTrowSide;
                if (_nextStartMovingSide != _currentStartMovingSide)
                {
                    var go = CreateGoSideMessage(totalWin, selectedValue, selectedCounter);
                    RestoreMessages.Add(go);
                }

                // CreateRoundMessage also increments the bone/maracas counters, which is how
                // restore rebuilds them.
                var restoreStep = CreateRoundMessage(totalWin, selectedValue, selectedCounter, currentWin);
                RestoreMessages.Add(restoreStep);
                _currentStartMovingSide = _currentTrowSide;
            }
            // The replay always ends with a go-around message, built from the last pick's values.
            var msg = CreateGoAroundMessage(totalWin, selectedValue, selectedCounter);
            RestoreMessages.Add(msg);
            var init = new RoundMessage();
            InitializeStartMessage(init, bonusMessage);
            return new NextRoundMessage(1, init);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads (idx &lt;= 9 and idx != 5) or idx
        /// == 14. So 3 gives right, 5 gives left, 12 gives left and 14 gives right.
        /// </summary>
        private MoveSide GetMoveSide(int idx)
        {
            if (idx <= SIDE_SPLITTER && idx != ItemIdxIncludeLeft || idx == ItemIdxIncludeRight)
            {
                return MoveSide.right;
            }
            return MoveSide.left;
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            base.OnRoundReady(sender, e);
            _roundIsRuning = false;
            // The go-around uses the values stored by the last conversion, with a total win of 0.
            // It is only sent after a Coin, Bone or Maracas round.
            if (!MiniGameEngine.IsBusy)
            {
                if (e.RoundContext.Result == MessageResult.Maracas || e.RoundContext.Result == MessageResult.Bone ||
                    e.RoundContext.Result == MessageResult.Coin)
                {
                    var msg = CreateGoAroundMessage(0, _amount, _lastSelection);
                    MiniGameEngine.ProceedMessage(msg, false);
                }
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the caller enumerates it. The state updates
        /// at the end and the queue stop happen only if enumeration reaches them.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response,
            int localSelection)
        {
            _lastSelection = response.userSelection;
            _currentTrowSide = GetMoveSide(response.userSelection);
            _nextStartMovingSide = _currentTrowSide;

            var totalWin = (int)response.amount;
            var selected = (int)response.levelAmount;
            _amount = selected;
            bool isSideChange = _nextStartMovingSide != _currentStartMovingSide;

            // This reduces to isSideChange || !_roundIsRuning. The go-side message uses the old
            // start side and the new throw side, since _currentStartMovingSide is updated only at
            // the end.
            if (isSideChange || (!isSideChange && !_roundIsRuning ))
            {
                yield return CreateGoSideMessage(totalWin, selected, response.userSelection);
            }

            WinResult gameResult;
            // While the game is open, the result is the value of the last entry in zIcons. Once
            // Closed, it is taken from values at the user's selection index.
            if (BonusGameState != BonusState.Closed)
            {
                gameResult = (WinResult)((Icon)((List<object>)response.zIcons).Last()).value;
            }
            else
            {
                gameResult = (WinResult)response.values[response.userSelection];
            }
            yield return CreateRoundMessage(totalWin, selected, response.userSelection, gameResult);

            if (BonusGameState == BonusState.Closed)
            {
                // Maracas outnumbering bones means a halved payout. CreateRoundMessage has already
                // divided TotalWin, and this extra message announces it.
                if (_maracasInvoke > _boneInvoke)
                {
                    var half = new RoundMessage();
                    half.Result = MessageResult.WinHalf;
                    half.TotalWin = totalWin;
                    half.SelectedValue = 4;
                    yield return half;
                }

                var message = new RoundMessage {Result = MessageResult.FinishSelection};
                // The not-selected states come from response.values, and the displayed values come
                // from the zIcons entries.
                SetFinishInformation(message, response.values, (List<object>)response.zIcons);
                yield return message;

                var finish = GetFinishMessage(response, null);
                finish.SetValue("FinishWinType", GetFinishType());
                yield return new NextRoundMessage(2, finish);

                // These run only after the consumer moves past the finish message, so all messages
                // above are yielded first.
                ClearMessagesQuery();
                StopMessagesQueue(true);
            }
            _currentStartMovingSide = _currentTrowSide;
            _roundIsRuning = true;
        }

        /// <summary>
        /// Ties count as big. For example, bones 2 and maracas 1 gives big, while maracas 2 and
        /// bones 1 gives small.
        /// </summary>
        private string GetFinishType()
        {
            if (_maracasInvoke <= _boneInvoke)
            {
                return "big";
            }
            
            return "small";
        }


        /// <summary>
        /// Only the man on the next start side gets a letter and the other keeps the default value.
        /// With a side of none, both stay default.
        /// </summary>
        private IMessageCore CreateGoAroundMessage(int totalWin, int selectedValue, int selectionIndex)
        {
            var roundMessage = GetRoundMessage(totalWin, COUNT_PICS, selectedValue, selectionIndex);
            roundMessage.SetValue("NextStartMovingSide", _nextStartMovingSide.ToString());
            string left = DefaultGoAroundManValue, right = DefaultGoAroundManValue;
            switch (_nextStartMovingSide)
            {
                case MoveSide.left:
                    left = "L";
                    break;
                case MoveSide.right:
                    right = "R";
                    break;
            }
            roundMessage.SetValue("GoAroundLeftMan", left);
            roundMessage.SetValue("GoAroundRightMan", right);
            roundMessage.Result = MessageResult.GoAround;
            return roundMessage;
        }

        private IMessageCore CreateGoSideMessage(int totalWin, int selectedValue, int selectionIndex)
        {
            var afterSelectionMessage = GetRoundMessage(totalWin, COUNT_PICS, selectedValue, selectionIndex);
            afterSelectionMessage.SetValue("StartMovingSide", _currentStartMovingSide.ToString());
            afterSelectionMessage.SetValue("TrowSide", _currentTrowSide.ToString());
            return afterSelectionMessage;
        }

        /// <summary>
        /// The counter is incremented before halving and before the level is read, so the current
        /// pick already counts. A second maracas gives MaracasState "maracas2", FlyItemCount 2 and
        /// Level 3.
        /// </summary>
        private IMessageCore CreateRoundMessage(int totalWin, int selectedValue, int selectionIndex,
            WinResult selectionType)
        {
            var afterSelectionMessage = GetRoundMessage(totalWin, COUNT_PICS, selectedValue, selectionIndex);
            afterSelectionMessage.Result = GetMessageResult(selectionType);
            SetCountWinItem(afterSelectionMessage.Result);
            if (BonusGameState == BonusState.Closed)
            {
                if (_maracasInvoke > _boneInvoke)
                {
                    // Integer division by Multiplier truncates, so a TotalWin of 11 becomes 5.
                    afterSelectionMessage.TotalWin /= Multiplier;
                }
            }
            afterSelectionMessage.SetValue("StartMovingSide", _currentStartMovingSide.ToString());
            if (afterSelectionMessage.Result == MessageResult.Maracas ||
                afterSelectionMessage.Result == MessageResult.Bone ||
                afterSelectionMessage.Result == MessageResult.Coin)
            {
                afterSelectionMessage.SetValue("NextStartMovingSide", _nextStartMovingSide.ToString());
                afterSelectionMessage.SetValue("TrowSide", _currentTrowSide.ToString());

                // Coin results get side values only. The name, table-state and fly-count helpers
                // are reached only for Bone and Maracas.
                if (afterSelectionMessage.Result != MessageResult.Coin)
                {
                    string winVariableName = GetWinVariableName(afterSelectionMessage.Result);
                    string winVariableValue = GetWinTableValue(afterSelectionMessage.Result);
                    afterSelectionMessage.SetValue(winVariableName, winVariableValue);
                    AppendBlinkParameters(afterSelectionMessage);
                    int flyItemCounter = GetFlyItemCounter(afterSelectionMessage.Result);
                    afterSelectionMessage.SetValue("FlyItemCount", flyItemCounter);

                    afterSelectionMessage.SetValue("Level", GetLevel().ToString());
                }
            }
            return afterSelectionMessage;
        }

        private void AppendBlinkParameters(IRoundMessage message)
        {
            // True only when both counters equal 2. The default blink states then fall back to
            // DefaultState, while the current blink states still show "bones2" and "maracas2".
            bool areBothHalf = _maracasInvoke == _boneInvoke && _maracasInvoke == MAX_LEVEL-1;
            message.SetValue("BoneBlinkState", GetBonesTableState());
            message.SetValue("MaracasBlinkState", GetMaracasTableState());
            message.SetValue("DefaultBoneBlinkState", areBothHalf ? DefaultState : GetBonesTableState());
            message.SetValue("DefaultMaracasBlinkState", areBothHalf ? DefaultState : GetMaracasTableState());
        }

        private void SetCountWinItem(MessageResult result)
        {
            switch (result)
            {
                case MessageResult.Bone:
                    _boneInvoke++;
                    break;
                case MessageResult.Maracas:
                    _maracasInvoke++;
                    break;
            }
        }

        /// <summary>
        /// For Bone and Maracas this is the updated count, e.g. the third bone flies 3 items.
        /// </summary>
        private int GetFlyItemCounter(MessageResult result)
        {
            switch (result)
            {
                case MessageResult.Bone:
                    return _boneInvoke;
                case MessageResult.Maracas:
                    return _maracasInvoke;
                default:
                    return 1;
            }
        }

        private string GetWinTableValue(MessageResult messageResult)
        {
            switch (messageResult)
            {
                case MessageResult.Bone:
                    return GetBonesTableState();
                case MessageResult.Maracas:
                    return GetMaracasTableState();
                default:
                    throw new ArgumentOutOfRangeException("messageResult");
            }
        }

        private string GetWinVariableName(MessageResult messageResult)
        {
            switch (messageResult)
            {
                case MessageResult.Bone:
                    return "BoneState";
                case MessageResult.Maracas:
                    return "MaracasState";
                default:
                    throw new ArgumentOutOfRangeException("messageResult");
            }
        }

        /// <summary>
        /// The level is the larger counter plus one, capped at MAX_LEVEL. Counts of 0 give 1, 1
        /// gives 2, and 2 or more give 3.
        /// </summary>
        private int GetLevel()
        {
            var max = Math.Max(_boneInvoke, _maracasInvoke) + 1;
            return max > MAX_LEVEL ? MAX_LEVEL : max;
        }

        /// <summary>
        /// Any raw icon value outside 0 to 2 ends here and throws.
        /// </summary>
        private MessageResult GetMessageResult(WinResult value)
        {
            switch (value)
            {
                case WinResult.Coin:
                    return MessageResult.Coin;
                case WinResult.Bone:
                    return MessageResult.Bone;
                case WinResult.Maracas:
                    return MessageResult.Maracas;
            }
            throw new ArgumentOutOfRangeException();
        }

        private void SetFinishInformation(IRoundMessage message, IEnumerable<int> types, List<object> values)
        {
            // Types 0, 1 and 2 map to coins, bones and maracas, and any other value falls back to
            // coins. The Select is lazy, so the mapping runs when the stored value is read.
            var stateList = types.Select(valType =>
            {
                switch (valType)
                {
                    case 0:
                        return "dimmed_coins";
                    case 1:
                        return "dimmed_bones";
                    case 2:
                        return "dimmed_maracas";
                }
                return "dimmed_coins";
            });
            message.AllValues = values.Select(item => ((Icon)item).value).Cast<object>();
            message.SetValue("NotSelectedItemState", stateList);
        }

        #region BlinkState

        /// <summary>
        /// The string carries the count, e.g. 2 maracas give "maracas2", while zero gives
        /// DefaultState.
        /// </summary>
        private string GetMaracasTableState()
        {
            return _maracasInvoke > 0
                ? string.Format("maracas{0}", _maracasInvoke)
                : DefaultState;
        }

        private string GetBonesTableState()
        {
            return _boneInvoke > 0 ? string.Format("bones{0}", _boneInvoke) : DefaultState;
        }

        #endregion
    }

}
