/*
 * Runs a pick game in which each pick either opens a win amount or, when the server sends a
 * negative amount, reveals an animal and grants extra picks. Live responses go through
 * ConvertResponceToMessage and saved progress through CreateRestoreMessages. Both feed every pick
 * through GetCustomRoundMessage, which keeps the shared pick counter and, via GetAnimalState, the
 * count of revealed animals and the buttons they sit on. When the bonus closes, that count decides
 * whether all four animals were found, which selects the WinAll path and the "win" or "lose"
 * finish type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using MinigameEngine.Core;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure;
using MinigameEngine.Infrastructure.Messaging;
using Plugin.MiniGame;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;

namespace Plugin.Common.Minigame
{
    /// <summary>
    /// Animals Pick minigame
    /// </summary>
    public class MiniGame55 : MiniGamePluginV3
    {
        /// <summary>
        /// Animal names are looked up by the index the server sends; the list's Count (4) is the
        /// number of animals that must be revealed for a full win.
        /// </summary>
        private readonly List<string> _animals = new List<string>() { "squirell", "rhino", "tiger", "dodo" };
        /// <summary>
        /// Selection indexes where an animal has already been shown, so the final reveal can leave
        /// those buttons out of WinButtons.
        /// </summary>
        private readonly List<int> _animalsBtn = new List<int>();

        /// <summary>
        /// Picks remaining as tracked here; starts at 3 from InitializeStartMessage, drops by one
        /// per pick and grows by the magnitude of each negative amount.
        /// </summary>
        private int _picks;
        /// <summary>
        /// Number of GetAnimalState calls so far, compared with _animals.Count when the bonus
        /// closes.
        /// </summary>
        private int _animalsCount;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="gameService">Service for getting/setting game-specific data</param>
        /// <param name="startParams">Start Params</param>
        public MiniGame55(GameService gameService, StartParams startParams) : base(1, 55, gameService, startParams)
        {
        }

        /// <summary>
        /// Initialize start message
        /// </summary>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);
            // The message carries 12, while the per-pick Picks values below come from _picks,
            // which starts at 3.
            initMessage.Picks = 12;

            _picks = 3;
        }

        /// <summary>
        /// Create Restore Messages
        /// </summary>
        /// <returns></returns>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            RoundMessage initMessage = new RoundMessage();
            // Resets _picks to 3 before replaying, so restored counts match a fresh game.
            InitializeStartMessage(initMessage, bonusMessage);

            var icons = bonusMessage.icons;
            var userChoices = bonusMessage.userChoices;
            var values = bonusMessage.values;

            int totalWin = 0;
            bool startAnimate = true;
            int state = 0;
            // Any saved choice means play is under way: the start animation is skipped, play
            // resumes at state 1, and an AnimalsByUserCatched message leads the replay.
            if (userChoices.Count > 0)
            {
                startAnimate = false;
                state = 1;
                RoundMessage restoreUserAnimalMessage = new RoundMessage(initMessage)
                {
                    Result = MessageResult.AnimalsByUserCatched
                };
                RestoreMessages.Add(restoreUserAnimalMessage);
            }

            for (int i = 0; i < userChoices.Count; i++)
            {
                int userChoice = (int)userChoices[i];
                // icons holds the saved amount for each pick in the same order as userChoices.
                int levelAmount = icons[i];

                if(levelAmount > 0)
                {
                    totalWin += levelAmount;
                }

                // AddRange enumerates the iterator at once, so values[0] is read for this pick's
                // animal before the removal below.
                RestoreMessages.AddRange(GetCustomRoundMessage(totalWin, levelAmount, userChoice, values));

                if (levelAmount < 0)
                {
                    // Each animal pick uses the front of values, so dropping it makes the next
                    // negative pick use the next animal index.
                    values.RemoveAt(0);
                }
            }

            return new NextRoundMessage(state,
                                        initMessage)
            {
                PlayStartAnimation = startAnimate
            };
        }

        /// <summary>
        /// responseConverter
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            int totalWin = (int)response.amount;
            int temWin = (int)response.levelAmount;

            var roundMessages = GetCustomRoundMessage(totalWin, temWin, response.userSelection, response.values);
            foreach (var roundMessage in roundMessages)
            {
                yield return roundMessage;
            }

            if (BonusGameState == BonusState.Closed)
            {
                // With four animals, isWinAll needs four GetAnimalState calls by this point; the
                // animal reveal in GetLastRoundMessage runs only after this check.
                bool isWinAll = _animalsCount == _animals.Count;

                var lastRoundMessage = GetLastRoundMessage(totalWin, response.icons, response.values, isWinAll);

                yield return lastRoundMessage;

                if (isWinAll)
                {
                    IRoundMessage winAllMessage = new RoundMessage(MessageResult.WinAll);
                    yield return winAllMessage;
                }

                var finishMessage = GetFinishMessage(response);
                finishMessage.SetValue("WinType", isWinAll ? "win" : "lose");
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
            }
        }

        /// <summary>
        /// Get Last Round Message
        /// </summary>
        private IMessageCore GetLastRoundMessage(int totalWin, List<int> values, List<int> animals, bool isWinAll)
        {
            // values receives the response icons and animals the response animal indexes; a full
            // win ends with Next, otherwise with LastRoundWithoutUser.
            var lastRoundMessage = new RoundMessage(isWinAll ? MessageResult.Next : MessageResult.LastRoundWithoutUser)
            {
                AllValues = values.Cast<object>(),
                TotalWin = totalWin
            };

            var states = new List<string>();
            var winButtons = new List<int>();

            for (int i = 0; i < values.Count; i++)
            {
                // A negative icon marks an animal cell: icons {5,-1,8} with button 1 already in
                // _animalsBtn give States {dim_text, dim_animals, dim_text} and an empty
                // WinButtons.
                if (values[i] < 0)
                {
                    if (!_animalsBtn.Contains(i))
                    {
                        winButtons.Add(i);
                    }

                    states.Add("dim_animals");
                }
                else
                {
                    states.Add("dim_text");
                }
            }

            // The Select overload taking a two-argument method passes each entry's list position
            // as the selection, so each call here also bumps _animalsCount and appends to
            // _animalsBtn; ToList forces those effects.
            var animalStates = animals.Select(GetAnimalState).ToList();

            lastRoundMessage.SetValue("States", states);
            lastRoundMessage.SetValue("WinButtons", winButtons);
            lastRoundMessage.SetValue("AnimalStates", animalStates);

            return lastRoundMessage;
        }

        private IEnumerable<IRoundMessage> GetCustomRoundMessage(int totalWin, int selectedValue, int selectionIndex, IList<int> animalIndexes)
        {
            // The first message shows the pick being used up, e.g. _picks 3 becomes 2.
            yield return new RoundMessage
            {
                Picks = --_picks,
                SelectionArgs = GetSelectionArgs(selectionIndex)
            };

            var result = MessageResult.Open;
            string currentAnimal = null;
            if (selectedValue < 0)
            {
                // Subtracting the negative amount adds picks: with _picks 1 and amount -2, _picks
                // becomes 3.
                _picks -= selectedValue;
                result = MessageResult.Win;
                // The animal always comes from the first entry of animalIndexes; the restore loop
                // removes that entry after each animal pick.
                currentAnimal = GetAnimalState(animalIndexes[0], selectionIndex);
            }

            var message = GetRoundMessage(totalWin, _picks, selectedValue, selectionIndex);
            message.Result = result;
            message.SetValue("CurrentAnimal", currentAnimal);

            yield return message;

            if (result == MessageResult.Win)
            {
                // For an animal pick while the bonus is still open, a copy of the win message with
                // Result Lose follows it.
                if (BonusGameState != BonusState.Closed)
                {
                    yield return new RoundMessage((RoundMessage)message)
                    {
                        Result = MessageResult.Lose
                    };
                }
            }
        }

        private string GetAnimalState(int index, int selection)
        {
            // index must lie within 0 to 3 or the list lookup throws.
            var value = _animals[index];
            _animalsCount++;
            _animalsBtn.Add(selection);

            return value;
        }
    }
}
