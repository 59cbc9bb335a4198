/*
 * Runs a pick bonus over 24 sector values split into groups of every fourth index, and turns each
 * bonus response into round messages for the minigame engine. Each pick yields a Bonus message and
 * then a message named after the response's last icon: Go, WinDragon, Multiplier or Boost. A Boost
 * shows the sector values after one group was doubled. Once the bonus state is Closed, the
 * additional icons are played out as landings that add sector values to a running total and raise
 * a multiplier when a sector repeats. On restore, recorded picks are rebuilt as synthetic
 * responses from halved values, and OnRoundReady starts the round once afterwards.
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

    internal class MiniGame81 : MiniGamePluginV3
    {

        private const int ITEMS_COUNT = 12;
        /// <summary>
        /// Stride of one boost group: icon k covers indexes k - 1, k + 3, k + 7 and so on, up to
        /// the end of the values list.
        /// </summary>
        private const int SECTOR_STEP = 4;
        private const int SECTORS_COUNT = 24;

        /// <summary>
        /// Shared key: the dragon counter in WinDragon messages, and the landing number in closing
        /// messages.
        /// </summary>
        private const string DRAGON_INDEX = "DragonIndex";
        private const string MULTIPLIER_ON_SECTOR = "multiplierCount";

        /// <summary>
        /// Counts WinDragon picks; it is pre-incremented, so the first such message carries 1.
        /// </summary>
        private int _winDragonIndex;
        /// <summary>
        /// Starts at 1 and rises on Multiplier picks and on closing landings that repeat a sector;
        /// any value above 1 adds the final HighlightWinCounter message.
        /// </summary>
        private int _multiplier = 1;
        /// <summary>
        /// Running sum of landed sector values over all closing landings; this class never resets
        /// it.
        /// </summary>
        private int _totalWin;

        /// <summary>
        /// Paired sectors: landing on either one adds the values of both.
        /// </summary>
        private readonly List<int> _doubleWinSectors = new List<int> { 11, 23 };
        /// <summary>
        /// Sectors already landed on in the closing phase; a repeat landing raises the multiplier
        /// instead of being stored again.
        /// </summary>
        private readonly List<int> _selectedSectors = new List<int>();

        private bool _isRestored;
        /// <summary>
        /// Last icon of the latest response; GetCommonMessage writes it and GetSpecificMessage's
        /// switch reads it.
        /// </summary>
        private int _currentWinIndex;

        public MiniGame81(GameService gameService, MiniGame.StartParams startParams)
            : base(1, 81, gameService, startParams)
        {
        }

        protected override INextRoundMessage CreateRestoreMessages(Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage)
        {
            var initMessages = new RoundMessage(MessageResult.Restore);

            var restoredIcons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            // Indexed in step with restoredIcons, so it needs at least as many entries.
            var playerSelections = bonusMessage.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");

            if (restoredIcons.Count > 0)
            {
                _isRestored = true;
                // Halves every boosted group in place, so bonusMessage.values goes back to its
                // state before any recorded boost. Example: icon 3 halves indexes 2, 6, 10, 14, 18
                // and 22. An icon of 0 or below changes nothing.
                DecreaseValues(bonusMessage, restoredIcons);
                var restoredValues = new List<int>(bonusMessage.values);
                for (var selIndex = 0; selIndex < restoredIcons.Count; selIndex++)
                {
                    var restoredIndex = restoredIcons[selIndex];
                    if (restoredIndex > 0)
                    {
                        // Reapplies the boosts on the copy in recorded order, so each synthetic
                        // step carries the values as they stood right after that pick; doublings
                        // build up from step to step.
                        for (var index = restoredIndex - 1; index < bonusMessage.values.Count; index += SECTOR_STEP)
                        {
                            restoredValues[index] *= 2;
                        }
                    }
                    // Holds a single icon so that GetCommonMessage reads this pick's icon as the
                    // last one.
                    var restoredMessage = new Slots.Common.Plugin.Model.BonusLevelResponse
                    {
                        values = new List<int>(restoredValues),
                        icons = new List<int> { restoredIndex },
                        userSelection = playerSelections[selIndex]
                    };
                    // Replays through the live conversion, so _currentWinIndex, _winDragonIndex
                    // and _multiplier advance as they did in the original picks.
                    foreach (var msg in ConvertResponceToMessage(restoredMessage, 0))
                    {
                        RestoreMessages.Add(msg);
                    }
                }
            }

            // Runs after DecreaseValues, so the start message shows the unboosted values.
            InitializeStartMessage(initMessages, bonusMessage);

            return new NextRoundMessage(0, initMessages);
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage)
        {
            // Sets only the pick count and sector data; this override does not call the base
            // initializer.
            initMessage.Picks = ITEMS_COUNT;
            SetValuesInSectors(initMessage, bonusMessage);
        }

        private static void SetValuesInSectors(IRoundMessage initMessage, Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage)
        {
            initMessage.AllValues = bonusMessage.values.Cast<object>();
            // Index list that runs parallel to AllValues: 0 up to count - 1.
            initMessage.OtherValues = Enumerable.Range(0, bonusMessage.values.Count).Cast<object>();
        }

        protected override IEnumerable<IMessageCore> ConvertResponceToMessage(Slots.Common.Plugin.Model.BonusLevelResponse response, int localSelection)
        {
            // The iterator is lazy. GetWinMessage runs first and sets _currentWinIndex before
            // GetSpecificMessage switches on it.
            yield return GetWinMessage(response);
            yield return GetSpecificMessage(response);
            if (BonusGameState == BonusState.Closed)
            {
                yield return GetLoseMessage(response);
                yield return new RoundMessage(MessageResult.StartNextRound);
                // Each additional icon is the sector index of one landing. The
                // HighlightReelPreprocessingComplete separator goes between landings, not before
                // the first.
                for (int round = 0; round < response.additionalIcons.Count; round++)
                {
                    if (round > 0)
                    {
                        yield return new RoundMessage(MessageResult.HighlightReelPreprocessingComplete);
                    }

                    int sectorIndex = (int)response.additionalIcons[round];

                    var roundMsg = new RoundMessage { SelectedValue = sectorIndex };
                    roundMsg.SetValue(DRAGON_INDEX, round);
                    roundMsg.SetValue("SectorsCount", Enumerable.Range(0, SECTORS_COUNT));
                    // Snapshot taken before this landing is stored, so it lists only earlier
                    // sectors.
                    roundMsg.SetValue("SelectedSectors", new List<int>(_selectedSectors));

                    bool isDoubleSector = _doubleWinSectors.Contains(sectorIndex);
                    if (isDoubleSector)
                    {
                        roundMsg.Name = "DoubleWin";
                        // Example: landing on 11 sets AnotherIndex to 23 and adds values[11] +
                        // values[23]. Only 11 is then stored in _selectedSectors.
                        var anotherSectorIndex = (sectorIndex == _doubleWinSectors[0])
                            ? _doubleWinSectors[1]
                            : _doubleWinSectors[0];
                        roundMsg.SetValue("AnotherIndex", anotherSectorIndex);
                        _totalWin += response.values[sectorIndex] + response.values[anotherSectorIndex];
                    }
                    else
                    {
                        _totalWin += response.values[sectorIndex];
                        roundMsg.Name = "OrdinaryWin";
                    }
                    roundMsg.TotalWin = _totalWin;
                    yield return roundMsg;

                    // A repeat landing emits MultiplierOnSector with the raised multiplier; a
                    // first landing is only stored.
                    if (_selectedSectors.Contains(sectorIndex))
                    {
                        var multiplierMsg = new RoundMessage { SelectedValue = sectorIndex, Name = "MultiplierOnSector" };
                        multiplierMsg.SetValue(MULTIPLIER_ON_SECTOR, ++_multiplier);
                        yield return multiplierMsg;
                    }
                    else
                    {
                        _selectedSectors.Add(sectorIndex);
                        continue;
                    }
                } // for

                if (_multiplier > 1)
                {
                    var multiplierMsg = new RoundMessage(MessageResult.HighlightWinCounter)
                    {
                        SelectedValue = _multiplier,
                        TotalWin = (int)(response.totalWin / response.totalbet)
                    };
                    yield return multiplierMsg;
                }

                yield return new RoundMessage(MessageResult.Results);
                yield return new NextRoundMessage(1, GetFinishMessage(response));
            }
        }

        private IMessageCore GetWinMessage(Slots.Common.Plugin.Model.BonusLevelResponse response)
        {
            var msg = GetCommonMessage(response);
            msg.Result = MessageResult.Bonus;
            return msg;
        }

        private IMessageCore GetLoseMessage(Slots.Common.Plugin.Model.BonusLevelResponse response)
        {
            var msg = GetCommonMessage(response);
            msg.Result = MessageResult.ReButton;
            // Keeps only the zIcons entries that are Icon instances and writes their values as
            // fixed-culture strings.
            msg.States = response.zIcons.OfType<Slots.Common.Plugin.Model.Icon>().Select(x => ToStringCulture(x.value));
            return msg;
        }

        private IMessageCore GetSpecificMessage(Slots.Common.Plugin.Model.BonusLevelResponse response)
        {
            var msg = GetCommonMessage(response);
            // 0 gives Go, while -1 and -2 are special picks. Any other value is treated as a boost
            // of the group starting at value - 1.
            switch (_currentWinIndex)
            {
                case 0:
                    msg.Name = "Go";
                    break;
                case -1:
                    msg.Name = "WinDragon";
                    msg.SetValue(DRAGON_INDEX, ++_winDragonIndex);
                    break;
                case -2:
                    msg.Name = "Multiplier";
                    msg.SetValue(MULTIPLIER_ON_SECTOR, ++_multiplier);
                    break;
                default:
                    msg.Name = "Boost";
                    SetValuesInSectors(msg, response);
                    var boostTexts = new List<object>();
                    // Example: icon 2 lists indexes 1, 5, 9, 13, 17 and 21, which is the group
                    // that was doubled.
                    for (int index = _currentWinIndex - 1; index < SECTORS_COUNT; index += SECTOR_STEP)
                    {
                        boostTexts.Add(index);
                    }
                    msg.SetValue("BoostTexts", boostTexts);
                    WinMessageToString(msg, _currentWinIndex);
                    break;
            }
            return msg;
        }

        private IRoundMessage GetCommonMessage(Slots.Common.Plugin.Model.BonusLevelResponse response)
        {
            // Last() throws on an empty sequence, so every response that reaches this point needs
            // at least one icon.
            _currentWinIndex = response.icons.Last();
            var msg = GetRoundMessage(0, 0, 0, response.userSelection);
            WinMessageToString(msg, response.icons.Last());
            return msg;
        }

        private static void WinMessageToString(IRoundMessage message, int value)
        {
            message.SetValue("WinIndex", ToStringCulture(value));
        }

        private static string ToStringCulture(int value)
        {
            // "D" writes plain digits. The fixed culture keeps the minus sign of negative icons
            // the same on every machine.
            return value.ToString("D", new System.Globalization.CultureInfo("en-US"));
        }

        private static void DecreaseValues(Slots.Common.Plugin.Model.BonusLevelResponse bonusMessage, IEnumerable<int> icons)
        {
            foreach (var index in icons.Where(icon => icon > 0))
            {
                for (var i = index - 1; i < bonusMessage.values.Count; i += SECTOR_STEP)
                {
                    // Integer division, so an odd value such as 7 becomes 3.
                    bonusMessage.values[i] /= 2;
                }
            }
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            // Only the first ready round after a restore with picks starts the round; clearing the
            // flag stops later rounds from doing the same.
            if (_isRestored)
            {
                _isRestored = false;
                MiniGameEngine.CurrentRound.Start();
            }
        }
    }

}
