/*
 * Runs a bonus with four persons and a wild, where each pick lands on one of them, and converts
 * responses into round messages. ConvertResponceToMessage maps a pick's level amount either to
 * person 1 to 4 or, when negative or equal to 5, to the wild branch, and counts hits per person in
 * _eatPositions. Once the bonus state is Closed, it emits the reveal, a big-win range message if
 * the fourth person has exactly four hits, and the finish message. Restore caches the values and
 * replays recorded icons and choices through the same conversion. OnRoundReady either proceeds at
 * once on a fresh start or starts the round once after restore.
 */
using System.Collections.Generic;
using System.Linq;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Plugin;

namespace Plugin.Common.Minigame
{
    internal class MiniGame85 : MiniGamePluginV3
    {
        /// <summary>
        /// Persons are numbered 1 to 4 and use slots 0 to 3 of _eatPositions.
        /// </summary>
        private const int PERSONS_COUNT = 4;
        /// <summary>
        /// Negative level amounts become 5, one past the last person, which selects the wild
        /// branch.
        /// </summary>
        private const int WILD_INDEX = 5;

        private const int ITEMS_COUNT = 14;

        private const string LIST_EAT_INDEXES = "listEatIndexes";
        private const string LIST_PERSONS_INDEXES = "listPersonsIndexes";
        private const string PERSON_INDEX = "personIndex";
        private const string EAT_INDEX = "eatIndex";
        private const string BORDER_STATE = "borderState";

        private const string DEFAULT_STATE = "default";
        private const string LOOP_STATE = "loop";

        /// <summary>
        /// Hit counts per person. This class never resets them, so counts from the restore replay
        /// carry into live play.
        /// </summary>
        readonly int[] _eatPositions = new int[PERSONS_COUNT];

        private bool _isRestored;
        /// <summary>
        /// Last non-null values list; it is used when a response carries none, and for the big-win
        /// range.
        /// </summary>
        private List<int> _values;

        public MiniGame85(GameService gameService, MiniGame.StartParams startParams)
            : base(1, 85, gameService, startParams)
        {
        }

        protected override INextRoundMessage CreateRestoreMessages(Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage)
        {
            _isRestored = true;
            var choises = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var restoredIcons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            // Cached before replay, so the wild branch and the big-win scan have values even when
            // the synthetic responses carry none.
            _values = bonusMessage.values;
            for (int i = 0; i < restoredIcons.Count; i++)
            {
                var restoredMessage = new Slots.Common.Plugin.Model.BonusLevelResponse
                    {
                        levelAmount = restoredIcons[i],
                        userSelection = choises[i]
                    };
                foreach (var msg in ConvertResponceToMessage(restoredMessage, 0))
                {
                    RestoreMessages.Add(msg);
                }
            }
            var initRoundMessage = new RoundMessage();
            PrepareBonusGame(initRoundMessage, bonusMessage);
            return new NextRoundMessage(0, initRoundMessage);
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage)
        {
            PrepareBonusGame(initMessage, bonusMessage);
            base.InitializeStartMessage(initMessage, bonusMessage);
        }

        private void PrepareBonusGame(IRoundMessage initMessage, Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage)
        {
            UpdateValues(initMessage, bonusMessage);
            initMessage.Picks = ITEMS_COUNT;
            // Person indexes 1 to 4.
            initMessage.SetValue(LIST_PERSONS_INDEXES, Enumerable.Range(1, PERSONS_COUNT));
        }

        private void UpdateValues(IRoundMessage initMessage, Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage)
        {
            if (bonusMessage.values != null)
            {
                _values = bonusMessage.values;
            }
            initMessage.AllValues = _values.Cast<object>();
        }
        
        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(Slots.Common.Plugin.Model.BonusLevelResponse response, int localSelection)
        {
            var msg = GetRoundMessage((int)response.amount, 0, (int)response.levelAmount, response.userSelection);
            int index = (int)response.levelAmount;
            if (index < 0)
            {
                index = WILD_INDEX;
            }
            // 4 + 1 = 5 is the wild branch, which reports a snapshot of all hit counts.
            if (index == _eatPositions.Length + 1)
            {
                msg.Result = MessageResult.HighlightWinCounter;
                UpdateValues(msg, response);
                msg.SetValue(LIST_PERSONS_INDEXES, Enumerable.Range(1, PERSONS_COUNT));
                msg.SetValue(LIST_EAT_INDEXES, new List<int>(_eatPositions));
            }
            else
            {
                // personPos is the count before this hit. Example: person 2's second hit gives
                // eatIndex 1 and leaves the count at 2.
                var personPos = _eatPositions[index - 1];
                _eatPositions[index - 1]++;
                // The closing pick is marked Bonus and earlier picks HighlightWin.
                msg.Result = BonusGameState == BonusState.Closed 
                    ? MessageResult.Bonus 
                    : MessageResult.HighlightWin;
                msg.SetValue(PERSON_INDEX, index);
                msg.SetValue(EAT_INDEX, personPos);
                msg.SetValue(BORDER_STATE, IsNextStepWin(personPos, index) ? LOOP_STATE : DEFAULT_STATE);
            }

            yield return msg;

            if (BonusGameState == BonusState.Closed)
            {
                // Big win only when the fourth person has exactly four hits.
                var isBigWin = _eatPositions.Last() == PERSONS_COUNT;
                var icons = response.icons;
                for (var i = 0; i < icons.Count; i++)
                {
                    // Rewrites -1 to the wild index in place, inside the response's own list.
                    if (icons[i] == -1)
                    {
                        icons[i] = WILD_INDEX;
                    }
                }

                var msg1 = GetRoundMessage(0, 0, 0, response.userSelection);
                msg1.Result = MessageResult.ReButton;
                msg1.AllValues = icons.Cast<object>();

                yield return msg1;

                if (isBigWin)
                {
                    var msg2 = new RoundMessage(MessageResult.Winning);
                    // lowest and highest both start at the first value.
                    int lowest = _values.First();
                    int highest = _values.First();
                    for (var i = 0; i < _values.Count(); i++)
                    {
                        if (_values[i] > highest)
                        {
                            highest = _values[i];
                        } else if (_values[i] < lowest)
                        {
                            lowest = _values[i];
                        }
                    }
                    // The lowest value travels as SelectedValue and the highest as TotalWin.
                    msg2.SelectedValue = lowest;
                    msg2.TotalWin = highest;
                    yield return msg2;
                }
                yield return new RoundMessage(MessageResult.Results);

                var messageBonus = GetFinishMessage(response);
                messageBonus.SetValue("WinType", isBigWin ? "win" : "lose");
                yield return new NextRoundMessage(1, messageBonus);
            }
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            // Fresh start at round 0: proceeds at once and skips the restore path.
            if (!_isRestored && MiniGameEngine.CurrentRoundIndex == 0 && e.RoundContext.Result == MessageResult.Start)
            {
                MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.HighlightReelPreprocessingComplete));
                return;
            }
            if (_isRestored)
            {
                // After restore, the round starts once; clearing the flag stops later rounds from
                // restarting it.
                _isRestored = false;
                MiniGameEngine.CurrentRound.Start();
            }
        }

        private static bool IsNextStepWin(int currentStepIndex, int indexPerson)
        {
            // Loop for person 4 at count 2 (its third hit) or persons 1 to 3 at count 1 (their
            // second hit); for example, person 3 with count 1 gives loop.
            return (indexPerson == PERSONS_COUNT && currentStepIndex == 2) ||
                   (indexPerson < PERSONS_COUNT && currentStepIndex == 1);
        }
    }
}
