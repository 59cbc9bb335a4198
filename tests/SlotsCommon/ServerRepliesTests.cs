/*
 * Deserializes sample JSON replies into the spin, bonus level and lobby games models with
 * JsonConvert, then checks field by field what comes out. Each test holds one JSON literal and one
 * DeserializeObject call. The assertions therefore pin the property names, numeric types and enum
 * mappings the models must keep for these replies to read. Fields held untyped are checked through
 * the casts their callers use.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Plugin.Model;
using Xunit;

namespace SlotsCommonTests
{
    /// <summary>
    /// The game server's replies, as JSON, read into the Slots.Common models with Newtonsoft's
    /// default binding.
    /// </summary>
    public class ServerRepliesTests
    {
        [Fact]
        public void SpinReplyIsReadIntoTheModel()
        {
            // Newtonsoft's default binding matches property names without regard to case; bet,
            // rewards, superStacks, wildIconInfo and progressiveStates bind as nested objects.
            const string json = @"{
                ""spinResult"": {
                    ""viewReels"": [[1, 2, 3], [4, 5, 6], [7, 8, 9]],
                    ""winLines"": [{ ""lineId"": 2, ""icons"": [0, 4, 8], ""winAmount"": 150.0, ""scatter"": false, ""stackedMultiplier"": 2 }],
                    ""freeSpins"": 3, ""totalFreeSpins"": 10, ""giftFreeSpins"": 0,
                    ""winAmount"": 150, ""scatter"": true, ""scatterType"": ""FREE_SPINS"", ""bonus"": false,
                    ""bet"": { ""id"": 4, ""value"": 25 }, ""linesCount"": 20,
                    ""superStacks"": [{ ""positions"": [1, 2], ""leadIconId"": 9 }],
                    ""wildIconInfo"": { ""wildIds"": [2, 7] },
                    ""progressiveStates"": [{ ""currentProgress"": 3, ""progressiveSize"": 10, ""coinsPrizePool"": 5000.5, ""isActive"": true }]
                },
                ""winType"": ""BIGWIN"", ""bonusLevel"": 1, ""RateStatusEnum"": ""Potential"", ""experienceMultiplier"": 2,
                ""rewards"": { ""rewardCointAmount"": 700 }
            }";

            var reply = JsonConvert.DeserializeObject<SpinGameResponse>(json);

            var spin = reply.spinResult;
            // viewReels keeps its nested array shape, so index 1 is the second inner list.
            Assert.Equal(new List<int> { 4, 5, 6 }, spin.viewReels[1]);
            Assert.Equal(2, spin.winLines[0].lineId);
            Assert.Equal(new List<int> { 0, 4, 8 }, spin.winLines[0].icons);
            Assert.Equal(150.0, spin.winLines[0].winAmount);
            Assert.Equal(2, spin.winLines[0].stackedMultiplier);
            Assert.Equal(3, spin.freeSpins);
            Assert.Equal(10, spin.totalFreeSpins);
            Assert.True(spin.scatter);
            Assert.Equal("FREE_SPINS", spin.scatterType);
            Assert.Equal(4, spin.bet.id);
            Assert.Equal(25, spin.bet.value);
            Assert.Equal(20, spin.linesCount);
            Assert.Equal(9, spin.superStacks[0].leadIconId);
            // The superStacks entry has no multiplier key, so it keeps its default of 0.
            Assert.Equal(0, spin.superStacks[0].multiplier);
            // The slots unbox wild ids with (int).
            Assert.Equal(new[] { 2, 7 }, spin.wildIconInfo.wildIds.Select(id => (int)id));
            // The fraction in 5000.5 survives, so coinsPrizePool cannot be an integer type.
            Assert.Equal(5000.5, spin.progressiveStates[0].coinsPrizePool);
            Assert.True(spin.progressiveStates[0].isActive);
            Assert.Equal("BIGWIN", reply.winType);
            Assert.Equal(1, reply.bonusLevel);
            // The string "Potential" is mapped onto RateStatus.Potential by its name.
            Assert.Equal(RateStatus.Potential, reply.RateStatusEnum);
            Assert.Equal(700, reply.rewards.rewardCointAmount);
        }

        [Fact]
        public void BonusLevelReplyIsReadIntoTheModel()
        {
            const string json = @"{
                ""icons"": [3, 0, 7], ""values"": [10, 20], ""userSelection"": 2,
                ""amount"": 400.0, ""levelAmount"": 120.0, ""totalWin"": 900.0, ""totalbet"": 50.0,
                ""multiplayer"": 3, ""bonusLevel"": 2, ""bonusMaxLevel"": 5, ""bonusState"": ""CLOSED"",
                ""zIcons"": [{ ""position"": 4, ""value"": 75.0, ""type"": 1 }],
                ""userChoices"": [1, 0], ""additionalIcons"": [12],
                ""additionalValues"": { ""KEYPOSITION"": 6, ""RESTORE_ICONS"": [1, 5, 9] }
            }";

            var reply = JsonConvert.DeserializeObject<BonusLevelResponse>(json);

            Assert.Equal(new List<int> { 3, 0, 7 }, reply.icons);
            Assert.Equal(new List<int> { 10, 20 }, reply.values);
            Assert.Equal(2, reply.userSelection);
            Assert.Equal(400.0, reply.amount);
            Assert.Equal(120.0, reply.levelAmount);
            Assert.Equal(900, reply.totalWin);
            Assert.Equal(50.0, reply.totalbet);
            Assert.Equal(3, reply.multiplayer);
            Assert.Equal(2, reply.bonusLevel);
            Assert.Equal(5, reply.bonusMaxLevel);
            Assert.Equal("CLOSED", reply.bonusState);
            // The mini-games read zIcons both through dynamic access and as Icon.
            Assert.Equal(4, (int)reply.zIcons[0].position);
            Assert.Equal(75, ((Icon)reply.zIcons[0]).value);
            // The mini-games unbox the untyped values with (int).
            Assert.Equal(1, (int)reply.userChoices[0]);
            Assert.Equal(12, (int)reply.additionalIcons[0]);
            // additionalValues is read by key as a dictionary, and its KEYPOSITION entry unboxes
            // to 6.
            Assert.Equal(6, (int)reply.additionalValues["KEYPOSITION"]);
            // The values read by key come back in the type asked for.
            Assert.Equal(6, reply.GetAdditionalValue<int>("KEYPOSITION"));
            Assert.Equal(new List<int> { 1, 5, 9 }, reply.GetAdditionalValueList<int>("RESTORE_ICONS"));
            // A key missing from additionalValues returns the default passed in, -1 here.
            Assert.Equal(-1, reply.GetAdditionalValue("RESTORE_KEYPOSITION", -1));
            // A missing key asked for as a list gives null, not an empty list.
            Assert.Null(reply.GetAdditionalValueList<int>("KEYS"));
        }

        [Fact]
        public void LobbyGamesInfoReplyIsReadIntoTheModel()
        {
            // roomType is a name in the first sub-game and a number in the second, and both must
            // map onto RoomType.
            const string json = @"{
                ""games"": [{
                    ""id"": 1, ""name"": ""slots"",
                    ""subGames"": [
                        { ""gameSubTypeId"": 57, ""gameTypeId"": 1, ""levelTypeId"": 4, ""roomType"": ""Golden"", ""featureGame"": true,
                          ""minAppVersion"": ""1.2.0"", ""maxAppVersion"": ""9.0.0"", ""upcomming"": false, ""maintenanceMode"": false, ""roomId"": 2 },
                        { ""gameSubTypeId"": 88, ""gameTypeId"": 1, ""levelTypeId"": 12, ""roomType"": 0, ""upcomming"": true, ""newGame"": true }
                    ]
                }]
            }";

            var reply = JsonConvert.DeserializeObject<GetGamesInfoResponse>(json);

            var game = reply.games[0];
            Assert.Equal(1, game.id);
            Assert.Equal("slots", game.name);
            Assert.Equal(2, game.subGames.Count);
            var first = game.subGames[0];
            Assert.Equal(57, first.gameSubTypeId);
            Assert.Equal(4, first.levelTypeId);
            Assert.Equal(RoomType.Golden, first.roomType);
            Assert.True(first.featureGame);
            Assert.Equal("1.2.0", first.minAppVersion);
            Assert.Equal(2, first.roomId);
            var second = game.subGames[1];
            // roomType 0 reads as RoomType.Free, so the test requires Free to be the enum's zero
            // value.
            Assert.Equal(RoomType.Free, second.roomType);
            Assert.True(second.upcomming);
            Assert.True(second.newGame);
        }
    }
}
