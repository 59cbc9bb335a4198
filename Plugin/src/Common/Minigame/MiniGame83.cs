/*
 * Runs a bonus that starts with three picks and turns each response into round messages. A pick
 * whose selected value is not positive reveals a dove, which grants extra picks while the game
 * stays open. ConvertResponceToMessage counts picks down and tags every message with a left,
 * center or right direction taken from the picked index. At the close it sends a win or lose
 * screen, depending on how many doves were found. Restore replays recorded icons and choices as
 * synthetic responses with a running amount, and suppresses StartNextRound while doing so. A
 * frame-pulse handler, subscribed in Start and removed in Dispose, sends
 * HighlightReelPreprocessingComplete eight seconds after round 0 becomes ready following a
 * selection, unless a new selection cancels it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Slots.Common.Plugin;

namespace Plugin.Common.Minigame
{
    internal class MiniGame83 : MiniGamePluginV3
    {
        /// <summary>
        /// Item indexes up to 4 count as left, 5 to 12 as center, and anything higher as right.
        /// </summary>
        const int LEFT_MAX_ITEM_INDEX = 4;
        const int CENTER_MAX_ITEM_INDEX = 12;
        /// <summary>
        /// Winning everything takes more than three doves, that is at least four.
        /// </summary>
        const int MAX_DOVE_INDEX = 3;
        /// <summary>
        /// In seconds, compared against the game's total elapsed time.
        /// </summary>
        const int MESSAGE_DELAY_DURATION = 8;

        const int START_AVAILABLE_PICKS = 3;

        const string LEFT_PATTERN = "left";
        const string CENTER_PATTERN = "center";
        const string RIGHT_PATTERN = "right";
        const string DIRACTION_PATTERN = "direction";

        /// <summary>
        /// Remaining picks. Start and restore reset it to 3, each converted response decrements it,
        /// and dove wins raise it while the game is open.
        /// </summary>
        private int _countedPicks;
        /// <summary>
        /// Doves found so far; its value before a dove pick becomes that dove's index.
        /// </summary>
        private int _doveWinIndex;

        /// <summary>
        /// Delayed-message state: None is idle, ToShow is armed, Delay waits for the deadline, and
        /// Showing means the message was sent.
        /// </summary>
        private MessageState _messageState = MessageState.None;

        private bool _isDisposed;
        private bool _isUserSelected;
        /// <summary>
        /// Deadline measured in total game seconds.
        /// </summary>
        private double _timeToShow;
        /// <summary>
        /// Suppresses StartNextRound while restore replays picks; OnRoundReady clears it.
        /// </summary>
        private bool _isRestored;

        private enum DoveStartPosition
        {
            Left,
            Center,
            Right
        }

        private enum MessageState
        {
            None,
            Delay,
            ToShow,
            Showing
        }

        public MiniGame83(GameService gameService, MiniGame.StartParams startParams)
            : base(1, 83, gameService, startParams)
        {
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage)
        {
            InitStartMessage(initMessage, bonusMessage);
            base.InitializeStartMessage(initMessage, bonusMessage);
        }

        private void InitStartMessage(IRoundMessage initMessage, Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage)
        {
            _countedPicks = START_AVAILABLE_PICKS;
            initMessage.Picks = _countedPicks;
            initMessage.TotalWin = (int)bonusMessage.totalWin;
        }

        protected override INextRoundMessage CreateRestoreMessages(Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage)
        {
            var initRoundMessage = new RoundMessage();
            // Also resets _countedPicks to 3, so the replayed decrements reproduce the original
            // counts.
            InitStartMessage(initRoundMessage, bonusMessage);
                
            var allAmount = 0d;
            if (bonusMessage.icons != null && bonusMessage.icons.Count > 0)
            {
                _isUserSelected = true;
                _isRestored = true;
                // Running amount example: icons 50, -2 and 30 give amounts 50, 50 and 80, because
                // non-positive icons add nothing.
                for (int i = 0; i < bonusMessage.icons.Count; i++)
                {
                    var responseBonusMessage = new Slots.Common.Plugin.Model.BonusLevelResponse
                        {
                            levelAmount = bonusMessage.icons[i],
                            userSelection = (int)bonusMessage.userChoices[i]
                        };
                    if (responseBonusMessage.levelAmount > 0)
                    {
                        allAmount += responseBonusMessage.levelAmount;
                    }
                    responseBonusMessage.amount = allAmount;
                    foreach (var message in ConvertResponceToMessage(responseBonusMessage, 0))
                    {
                        RestoreMessages.Add(message);
                    }
                }

                // Appended once, after all replayed picks.
                RestoreMessages.Add(new RoundMessage(MessageResult.HighlightReelPreprocessingComplete));
            }

            return new NextRoundMessage(0, initRoundMessage);
        }

        public override void Start()
        {
            base.Start();
            // Subscribed after base.Start has run; Dispose removes the handler.
            MiniGameEngine.CurrentRound.Scene.Game.FramePulsate += GameOnFramePulsate;
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(Slots.Common.Plugin.Model.BonusLevelResponse response, int localSelection)
        {
            // Decremented before the message is built, so it shows the picks left after this one;
            // the first pick turns 3 into 2.
            _countedPicks--;
            var msg = GetRoundMessage((int) response.amount, _countedPicks, (int)response.levelAmount, response.userSelection);

            SetDirection(msg);

            // A positive selected value is an ordinary Bonus pick; zero or negative goes to the
            // dove branch.
            if (msg.SelectedValue > 0)
            {
                msg.Result = MessageResult.Bonus;
                yield return msg;
            }
            else
            {
                var doveMsg = msg;
                
                // Example: selected value -2 with 1 pick left, while the game is open, gives
                // PicksWin 2 and Picks 3. A zero value also lands here and adds nothing.
                var win = (int)Math.Abs(doveMsg.SelectedValue);
                doveMsg.SetValue("PicksLeft", _countedPicks);
                doveMsg.SetValue("PicksWin", win);
                SetDoveFlip(doveMsg, response.userSelection, _doveWinIndex);
                
                // doveIndex gets the count before this dove, and bgStep the count after it.
                doveMsg.SetValue("doveIndex", _doveWinIndex++);
                doveMsg.SetValue("bgStep", _doveWinIndex);
                var collapseValue = "default";
                // Extra picks are granted only while the game stays open. On the closing pick the
                // collapse stays "default" and the count is not raised.
                if (BonusGameState != BonusState.Closed)
                {
                    collapseValue = "show";
                    doveMsg.SetPicksManually = true;
                    _countedPicks += win;
                }
                doveMsg.Picks = _countedPicks;
                doveMsg.SetValue("picksCollapse", collapseValue);
                doveMsg.Result = MessageResult.Winning;
                yield return doveMsg;
            }

            if (BonusGameState != BonusState.Closed && !_isRestored)
            {
                yield return new RoundMessage(MessageResult.StartNextRound);
            }

            // last win
            if (BonusGameState == BonusState.Closed)
            {
                // Example: after four doves _doveWinIndex is 4, which exceeds 3.
                var isWinAll = MAX_DOVE_INDEX < _doveWinIndex;
                if (isWinAll)
                {
                    var somethingMessage = new RoundMessage(MessageResult.HighlightWinCounter)
                        {
                            TotalWin = (int) response.amount,
                            AllValues = response.icons.Cast<object>()
                        };
                    yield return somethingMessage;
                }
                else
                {
                    var loseMessage = new RoundMessage(MessageResult.ReButton)
                        {
                            AllValues = response.icons.Cast<object>(),
                            States = response.icons.Select(x => x > 0 ? "dim_win" : "dim_bigwin")
                        };
                    yield return loseMessage;
                }

                yield return new RoundMessage(MessageResult.Results);

                var finishMsg = GetFinishMessage(response);
                finishMsg.SetValue("pageState", isWinAll ? "win" : "lose");
                yield return new NextRoundMessage(1, finishMsg);
            }
        }

        private void SetDirection(IRoundMessage roundMessage)
        {
            string directionPattern;
            // Uses the message's selection index, while SetDoveFlip uses response.userSelection.
            switch (GetItemPosition(roundMessage.SelectionArgs.Index))
            {
                case DoveStartPosition.Left:
                    directionPattern = LEFT_PATTERN;
                    break;
                case DoveStartPosition.Center:
                    directionPattern = CENTER_PATTERN;
                    break;
                default:
                    directionPattern = RIGHT_PATTERN;
                    break;
            }

            roundMessage.SetValue(DIRACTION_PATTERN, directionPattern);
        }

        private DoveStartPosition GetItemPosition(int selectedItemIndex)
        {
            // Examples: 3 is Left, 12 is Center and 13 is Right.
            if (selectedItemIndex <= LEFT_MAX_ITEM_INDEX)
            {
                return DoveStartPosition.Left;
            }

            if (selectedItemIndex <= CENTER_MAX_ITEM_INDEX)
            {
                return DoveStartPosition.Center;
            }

            return DoveStartPosition.Right;
        }

        private void SetDoveFlip(IRoundMessage roundMessage, int selectedItemIndex, int doveIndex)
        {
            string flipPattern;
            switch (GetItemPosition(selectedItemIndex))
            {
                case DoveStartPosition.Left:
                    // A left pick flips left only for the first dove, a center pick for the first
                    // two, and a right pick for the first three. For example, a center pick gives
                    // left at dove index 1 and right at index 2.
                    flipPattern = doveIndex == 0 ? LEFT_PATTERN : RIGHT_PATTERN;
                    break;
                case DoveStartPosition.Center:
                    flipPattern = doveIndex < 2 ? LEFT_PATTERN : RIGHT_PATTERN;
                    break;
                default:
                    flipPattern = doveIndex < 3 ? LEFT_PATTERN : RIGHT_PATTERN;
                    break;
            }

            roundMessage.SetValue("flip", flipPattern);
        }

        public override void Dispose()
        {
            // Set before unsubscribing, so any pulse still delivered returns at once.
            _isDisposed = true;
            // Unsubscribes only when the whole chain from engine to scene exists.
            if (MiniGameEngine != null && MiniGameEngine.CurrentRound != null && MiniGameEngine.CurrentRound.Scene != null)
            {
                MiniGameEngine.CurrentRound.Scene.Game.FramePulsate -= GameOnFramePulsate;
            }
            base.Dispose();
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            _isUserSelected = true;
            // A new selection cancels a delayed message that is pending or already sent.
            _messageState = MessageState.None;
            base.OnUserSelection(sender, e);
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            // Arms the delay only for round index 0, after a selection, while the game is open.
            // Restore with icons also sets _isUserSelected.
            if (MiniGameEngine.CurrentRoundIndex == 0 && _isUserSelected && BonusGameState != BonusState.Closed)
            {
                _messageState = MessageState.ToShow;
            }
            // Cleared on every ready round, so conversions after restore emit StartNextRound
            // again.
            _isRestored = false;
        }

        private void GameOnFramePulsate(float gameTime)
        {
            // Only ToShow and Delay do any work. Showing holds until OnUserSelection resets the
            // state to None.
            if (_messageState == MessageState.None || _messageState == MessageState.Showing || _isDisposed) return;

            // Reads the scene's total time rather than the gameTime argument.
            double totalSeconds = Scene.Game.TotalTime.TotalSeconds;

            switch (_messageState)
            {
                    case MessageState.ToShow:
                        // Example: armed at 100.0 s, the deadline is 108.0 s and the message goes
                        // out on the first pulse after that.
                        _timeToShow = totalSeconds + MESSAGE_DELAY_DURATION;
                        _messageState = MessageState.Delay;
                    break;
                    case MessageState.Delay:
                        if (_timeToShow < totalSeconds)
                        {
                            _messageState = MessageState.Showing;
                            // Sent once per arming, because the state moves on to Showing.
                            MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.HighlightReelPreprocessingComplete));
                        }
                    break;
            }
        }
    }
}
