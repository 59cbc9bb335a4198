/*
 * Runs a five-round pick game whose picks per round shrink from 5 to 1. The picks left are tracked
 * in _roundPicks, which GetNextRoundMessage resets and every replayed or live pick decrements.
 * When picks reach zero in rounds 1 to 4, a reveal message dims the unpicked items, and a
 * next-round message follows unless the bonus has closed. Closing emits a finish message at round
 * 6 whose FantomFinded value is win only if the closing round was 5. Restore rebuilds the same
 * sequence from stored choices, and FixConfig moves one node of the round configuration.
 */
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Plugin;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Plugin.MiniGame;
using Slots.Common.Plugin.Model;
using ValvoRix.Infrastructure;
using ValvoRix.Infrastructure.Helpers;

namespace Plugin.Common.Minigame
{
    public class MiniGame36 : MiniGamePluginV3
    {
        private const string DefaultBgSound = "default_fon";
        private const string NoFadeBgSound = "no_mute";
        private const string MuteBgSound = "mute";

        private int _roundPicks;

        public MiniGame36(GameService gameService, StartParams startParams)
            : base(1, 36, gameService, startParams) { }

        /// <summary>
        /// Moves the first data child of the seventh round's paralleldata node to the end of its
        /// children. After Remove, the element count equals the last position. Returns early only
        /// when paralleldata is missing; First() throws if there is no linkedState or data element.
        /// </summary>
        protected override void FixConfig(MiniGameConfiguration config)
        {
            XmlNode currentParralelNode = config.Rounds.ElementAt(6).ExecuteSection
                                                .Elements("linkedState")
                                                .First()
                                                .Element("paralleldata");

            if (currentParralelNode == null)
                return;

            XmlNode dataNode = currentParralelNode.Elements("data").First();
            currentParralelNode.Remove(dataNode);
            currentParralelNode.InsertChild(dataNode, (uint)currentParralelNode.Elements().Count());
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse startGameMessage)
        {
            // InitializeStartMessage does not go through GetNextRoundMessage, so the round 1 count
            // of 5 is set here by hand, matching GetPicksByRound(1).
            _roundPicks = 5;
            initMessage.Picks = 5;
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            bool isNewLevel = bonusMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false);
            int roundSelection = bonusMessage.GetAdditionalValue("KEYPOSITION", -1);
            List<int> selectedIndexes = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            List<int> selectedValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            // Equal counts mean one stored value per choice. Otherwise the values list is treated
            // as the whole board and indexed by each choice's position.
            bool isRevealedValues = selectedIndexes.Count == selectedValues.Count;

            int selectedTotalSum = BonusHelper.GetTotalWinByUserChoices(selectedIndexes, selectedValues);
            // The starting total excludes what BonusHelper computes for the restored choices, and
            // the loop below adds each replayed pick's value back onto it.
            int totalWin = (int)bonusMessage.amount - selectedTotalSum;
            int round = bonusMessage.bonusLevel;
            if (isNewLevel)
                round++;

            // Must run before the loop: it sets _roundPicks for the restored round, which the loop
            // counts down.
            INextRoundMessage firstMessage = GetNextRoundMessage(round, totalWin, true);

            for (int i = 0; i < selectedIndexes.Count; i++)
            {
                int selectedIndex = selectedIndexes[i];
                int selectedValue = isRevealedValues ? selectedValues[i] : selectedValues[selectedIndex];
                bool isWinJackPot = roundSelection == selectedIndex;
                totalWin += selectedValue;

                IRoundMessage roundMessage = GetRoundMessage(totalWin, selectedValue, --_roundPicks, selectedIndex, isWinJackPot);
                roundMessage.SetPicksManually = true;
                RestoreMessages.Add(roundMessage);

                // Picks ran out during replay. Example: round 3 starts with 4 picks, so after the
                // fourth choice a reveal is added and round 4 starts with 3 picks, reset by
                // GetNextRoundMessage.
                if (_roundPicks == 0)
                {
                    RestoreMessages.Add(GetLastRoundMessage(selectedValues, selectedIndexes, roundSelection, true, round));
                    RestoreMessages.Add(GetNextRoundMessage(++round, totalWin, false));
                }
            }

            return firstMessage;
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(BonusLevelResponse response, int localSelection)
        {
            int roundIndex = MiniGameEngine.CurrentRoundIndex;

            int jackPotIndex = -1;
            // The first Icon in zIcons is taken as the jackpot position. With no icons,
            // jackPotIndex stays -1, which matches no selection.
            Icon maxIcon = response.zIcons != null ? response.zIcons.OfType<Icon>().FirstOrDefault() : null;
            if (maxIcon != null)
                jackPotIndex = maxIcon.position;

            bool winJackPot = jackPotIndex == response.userSelection;
            // Calls the five-argument overload below, whose argument order (value before picks)
            // differs from the base four-argument one.
            yield return GetRoundMessage((int)response.amount, (int)response.levelAmount, --_roundPicks, response.userSelection, winJackPot);

            // Round 5 has one pick and no reveal; only rounds 1 to 4 show the dimmed reveal and
            // may advance to the next round.
            if (_roundPicks == 0 && roundIndex < 5)
            {
                SelectionInfo info = MiniGameEngine.GetSelectionInfo(roundIndex);
                yield return GetLastRoundMessage(response.icons, info.AllSelectedIndex, jackPotIndex, true, roundIndex);

                if (BonusGameState != BonusState.Closed)
                    yield return GetNextRoundMessage(roundIndex + 1, (int)response.amount, false);
            }

            if (BonusGameState == BonusState.Closed)
            {
                // Closing in round 5 is the only case counted as found, and it also turns on the
                // finish animation.
                bool isFantomFinded = roundIndex == 5;
                var message = GetFinishMessage(response);

                SetFantomState(message, isFantomFinded);
                yield return new NextRoundMessage(6, message)
                {
                    PlayFinishAnimation = isFantomFinded
                };
            }
        }

        private INextRoundMessage GetNextRoundMessage(int nextRoundIndex, int totalWin, bool isRoundFirst)
        {
            // Resets the shared pick counter as a side effect, so every call starts a fresh
            // countdown for that round.
            _roundPicks = GetPicksByRound(nextRoundIndex);
            RoundMessage message = new RoundMessage
            {
                Picks = _roundPicks,
                TotalWin = totalWin
            };

            message.SetValue("StartMusic", GetRoundMusic(nextRoundIndex, isRoundFirst));
            return new NextRoundMessage(nextRoundIndex, message);
        }

        /// <summary>
        /// Each index from 0 to values.Count-1 that is not in selectedIcons gets a dimmed state, a
        /// mirror state and its value, in index order. Example: values [10,20,30], selectedIcons
        /// [1] and jackPotIndex 2 give AllValues [10,30] and States [dimmedLose, dimmedWin].
        /// </summary>
        private IRoundMessage GetLastRoundMessage(IReadOnlyList<int> values, IReadOnlyList<int> selectedIcons, int jackPotIndex, bool isRoundFirst, int roundIndex)
        {
            RoundMessage lastRoundMessage = new RoundMessage
            {
                Result = MessageResult.RoundWinFinish
            };

            bool isRoundFinish = BonusGameState == BonusState.Closed;
            List<string> dimStates = new List<string>();
            List<string> dimMirrorStates = new List<string>();
            List<object> dims = new List<object>();

            for (int i = 0; i < values.Count; i++)
            {
                if (!selectedIcons.Contains(i))
                {
                    dimStates.Add(i == jackPotIndex ? "dimmedWin" : "dimmedLose");
                    dimMirrorStates.Add(i == jackPotIndex ? "dimmed_win" : "dimmed_lose");
                    dims.Add(values[i]);
                }
            }

            lastRoundMessage.AllValues = dims;
            lastRoundMessage.States = dimStates;
            lastRoundMessage.SetValue("MirrorStates", dimMirrorStates);
            // Once the bonus is closed, the reveal mutes the music instead of choosing round
            // music.
            lastRoundMessage.SetValue("FinishMusic", isRoundFinish ? MuteBgSound : GetRoundMusic(roundIndex, isRoundFirst));

            return lastRoundMessage;
        }

        private void SetFantomState(IRoundMessage message, bool isFantomFinded)
        {
            string state = isFantomFinded ? "win" : "lose";
            message.SetValue("FantomFinded", state);
        }

        private IRoundMessage GetRoundMessage(int totalWin, int selectedValue, int picks, int selection, bool winJackPot)
        {
            // Reorders the arguments into the base overload's order (totalWin, picks,
            // selectedValue, selection), then sets RoundWin only for the jackpot pick.
            IRoundMessage message = GetRoundMessage(totalWin, picks, selectedValue, selection);
            message.Result = winJackPot ? MessageResult.RoundWin : MessageResult.RoundLose;

            return message;
        }

        private string GetRoundMusic(int roundIndex, bool isRoundFirst)
        {
            // Example: round 3 as a round's first message gives no_mute, while rounds 1 and 2, or
            // any non-first call, give default_fon.
            if (roundIndex <= 2 || !isRoundFirst)
                return DefaultBgSound;
            return NoFadeBgSound;
        }

        /// <summary>
        /// Rounds 1 to 4 give 5, 5, 4 and 3 picks; round 5 and any other index give 1.
        /// </summary>
        private int GetPicksByRound(int roundIndex)
        {
            switch (roundIndex)
            {
                case 1:
                case 2:
                    return 5;

                case 3:
                    return 4;

                case 4:
                    return 3;

                default:
                    return 1;
            }
        }
    }
}
