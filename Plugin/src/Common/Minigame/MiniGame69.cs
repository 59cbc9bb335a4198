/*
 * Runs a two-round bonus. In round 1 the player picks once and the chosen value becomes the pick
 * count; round 2 is a 16-item board where each pick either scores points or plays a big-win
 * animation that resets the pick count from the server. _picks and _pressedButtons are shared
 * state: OnUserSelection records a board click only while picks remain and the item is new,
 * ConvertResponceToMessage counts picks down and builds the animations, and InitMessage turns both
 * into board setup values. CreateRestoreMessages sets _isRestore before InitializeStartMessage so
 * the board is rebuilt from saved icons and values and play resumes at round 2.
 */
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using BrivaRix.Common.Utils;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using StartParams = Plugin.MiniGame.StartParams;

namespace Plugin.Common.Minigame
{
    internal class MiniGame69 : MiniGamePluginV3
    {
        /// <summary>
        /// Board size in round 2; unpressed lists are built over indexes 0 to 15.
        /// </summary>
        private const int ITEMS_COUNT = 16;

        private const string WIN_SCORE = "win_score";
        private const string WIN_PICKS = "win_picks";

        private const string DIM_SCORE = "dim_score";
        private const string DIM_PICKS = "dim_picks";

        private const string UP_STATE = "up";
        private const string BLINK_STATE = "blink";

        private const string UNPRESSED = "UNPRESSED"; // список цифр
        private const string INITSTATES = "INITSTATES"; // список стейтов
        private const string PICKSLEFT = "PICKSLEFT"; // цифра
        private const string PRESSED = "PRESSED"; // список цифр.
        private const string STATES = "STATES"; // список стейтов
        private const string WINPOINTS = "WINPOINTS"; // цифра

        /// <summary>
        /// Set only by CreateRestoreMessages; it selects the restore branch of
        /// InitializeStartMessage.
        /// </summary>
        private bool _isRestore;
        /// <summary>
        /// Remaining board picks; OnUserSelection refuses board clicks once this reaches zero.
        /// </summary>
        private int _picks;
        /// <summary>
        /// Board indexes already clicked; each index is added before the click reaches the base
        /// handler.
        /// </summary>
        private List<int> _pressedButtons = new List<int>();

        public MiniGame69(GameService gameService, StartParams startParams)
            : base(1, 69, gameService, startParams)
        { }

        #region Overrides of MiniGamePluginV3

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            if (_isRestore)
            {
                initMessage.Picks = ITEMS_COUNT;
                // Remaining picks are the difference, so bonusMaxLevel 5 and bonusLevel 2 leave 3;
                // saved icons, when present, are taken as the pressed board indexes.
                _picks = bonusMessage.bonusMaxLevel - bonusMessage.bonusLevel;
                if (bonusMessage.icons != null)
                    _pressedButtons = bonusMessage.icons.ToList();

                var unPressed = new List<int>();
                // Every index from 0 to 15 not yet pressed counts as unpressed.
                for (int i = 0; i < ITEMS_COUNT; i++)
                {
                    if (!_pressedButtons.Contains(i))
                        unPressed.Add(i);
                }

                InitMessage(initMessage, unPressed);
                if (bonusMessage.values != null)
                {
                    initMessage.AllValues = bonusMessage.values.OfType<object>();
                    // Set after InitMessage, so this is the last STATES value written: positive
                    // values show as score wins, all others as pick wins.
                    initMessage.SetValue(STATES, bonusMessage.values.Select(v => v > 0 ? WIN_SCORE : WIN_PICKS));
                }
                else
                    initMessage.SetValue(STATES, new object());

                initMessage.TotalWin = (int)bonusMessage.amount;

            }
            else
            {
                // A fresh start allows exactly one pick, the round-1 choice.
                _picks = 1;
                initMessage.Picks = _picks;
            }

            base.InitializeStartMessage(initMessage, bonusMessage);
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            // Must be set before InitializeStartMessage, which reads it.
            _isRestore = true;
            var resultMessage = new RoundMessage();
            InitializeStartMessage(resultMessage, bonusMessage);

            // Restore always resumes on the board round.
            return new NextRoundMessage(2, resultMessage);
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, 
            int localSelection)
        {
            switch (MiniGameEngine.CurrentRoundIndex)
            {
                case 1:
                    // The value under the chosen item becomes the board pick count.
                    _picks = response.icons[response.userSelection];

                    var firstRoundMessage = new RoundMessage
                    {
                        SelectionArgs = GetSelectionArgs(localSelection),
                        Result = MessageResult.Start,
                        AllValues = response.icons.OfType<object>(),
                        Picks = _picks
                    };

                    yield return firstRoundMessage;

                    // Prepares round 2 with all 16 items; in a fresh game nothing is pressed yet,
                    // so every item gets the blink state.
                    var winMessageParameters = new RoundMessage(MessageResult.PrepareValues) { Picks = ITEMS_COUNT };
                    var unPressed = new List<int>();
                    for (int i = 0; i < ITEMS_COUNT; i++)
                    {
                        if (!_pressedButtons.Contains(i))
                            unPressed.Add(i);
                    }
                    InitMessage(winMessageParameters, unPressed);
                    winMessageParameters.TotalWin = (int)response.amount;

                    yield return new NextRoundMessage(2, winMessageParameters);

                    break;
                case 2:
                    // Decremented first so the message from CreateStartMessage shows the count
                    // after this pick.
                    _picks--;
                    yield return CreateStartMessage();
                    // A positive levelAmount is a score win; zero or below takes the big-win path,
                    // which replaces _picks from the server.
                    if (response.levelAmount > 0)
                        yield return CreateWinMessage(response, localSelection);
                    else
                        yield return CreateBigWinMessage(response, localSelection);

                    if (BonusGameState == BonusState.Closed)
                    {
                        yield return CreateFinishMessage(response);
                        var finishMessage = GetFinishMessage(response);
                        yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
                    }
                    break;
            }
        }

        private void InitMessage(IRoundMessage initMessage, List<int> unPressed)
        {
            initMessage.SetValue(UNPRESSED, unPressed);
            // One state per unpressed item: all up once anything is pressed, all blink otherwise.
            initMessage.SetValue(INITSTATES, unPressed.Select(i => _pressedButtons.Count > 0 ? UP_STATE : BLINK_STATE));
            initMessage.SetValue(PICKSLEFT, _picks);
            initMessage.SetValue(PRESSED, _pressedButtons);
            initMessage.SetValue(STATES, _pressedButtons.Select(i => i > 0 ? WIN_SCORE : WIN_PICKS));
        }

        private IRoundMessage CreateStartMessage()
        {
            var startRoundMessage = new RoundMessage
            {
                Result = MessageResult.CustomMessage
            };
            startRoundMessage.SetValue(PICKSLEFT, _picks);
            return startRoundMessage;
        }

        private IRoundMessage CreateWinMessage(BonusLevelResponse response, int localSelection)
        {
            var winRoundMessage = new RoundMessage
            {
                Result = MessageResult.StartWinAnimation,
                SelectionArgs = GetSelectionArgs(localSelection),
                TotalWin = (int)response.amount
            };

            winRoundMessage.SetValue(WINPOINTS, response.levelAmount);

            return winRoundMessage;
        }

        private IRoundMessage CreateBigWinMessage(BonusLevelResponse response, int localSelection)
        {
            // The pick count comes from the server, not from local counting; for example 8 max and
            // 3 used leave 5.
            _picks = response.bonusMaxLevel - response.bonusLevel;
            var winRoundMessage = new RoundMessage
                {
                    Result = MessageResult.StartBigWinAnimation,
                    SelectionArgs = GetSelectionArgs(localSelection)
                };

            winRoundMessage.SetValue(PICKSLEFT, _picks);

            return winRoundMessage;
        }

        private IRoundMessage CreateFinishMessage(BonusLevelResponse response)
        {
            var finishAnimMsg = new RoundMessage
            {
                Result = MessageResult.FinishRound,
                AllValues = response.icons.OfType<object>()
            };

            // Positive values dim as score, all others as picks.
            finishAnimMsg.SetValue(STATES, response.icons.Select(i => i > 0 ? DIM_SCORE : DIM_PICKS));

            return finishAnimMsg;
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // Only board clicks are filtered; round-1 clicks go straight to the base handler.
            if (MiniGameEngine.CurrentRoundIndex == 2)
            {
                // если уже нажата — игнорить клик
                if (!_pressedButtons.Contains(e.Index) && _picks > 0)
                {
                    // Recorded before the base handler runs, so a second click on this item is
                    // refused.
                    _pressedButtons.Add(e.Index);
                }
                else
                    return;
            }

            base.OnUserSelection(sender, e);
        }

        #endregion
    }
}
