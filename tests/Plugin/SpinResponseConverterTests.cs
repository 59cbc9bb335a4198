/*
 * Checks that a spin reply written as JSON comes out of the response converter in the shape the
 * reels engine reads: rows regrouped into reels, win lines, bet, wilds, super stacks, free spin
 * state and top-level fields. Each test builds the JSON, deserializes it into a SpinGameResponse
 * with DtoFormatter, then converts it. One test swaps in machine 52's provider factory, and
 * another depends on the order of conversions on one converter.
 */
using System.Linq;
using Plugin.Common.Slot.Factory.Components;
using Plugin.Common.Slot.ReelNetAPI;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Network;
using Slots.Common.Plugin.Model;
using Xunit;

namespace PluginTests
{
    /// <summary>
    /// A spin reply, as the server writes it, converted for the reels engine by the converter the
    /// slot games use.
    /// </summary>
    [Collection("Spin conversions")]
    public class SpinResponseConverterTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so this converter, and anything it
        /// remembers between Convert calls, is shared only by the calls inside one test.
        /// </summary>
        private readonly ResponseConverter _converter = new ResponseConverter(new NetAPIProviderFactory());

        private SpinResponse Convert(string spinResult, string outer = "")
        {
            // The outer text goes straight before the spinResult key, so a non-empty value must
            // end with a comma; the default empty string leaves spinResult as the only top-level
            // field.
            var reply = (SpinGameResponse)new DtoFormatter().Deserialize(typeof(SpinGameResponse), "{" + outer + " \"spinResult\": {" + spinResult + "} }");
            return _converter.Convert<SpinGameResponse, SpinResponse>(reply);
        }

        [Fact]
        public void RowsTurnIntoReelsAndTheWinComesAlong()
        {
            var response = Convert(
                "\"viewReels\": [[1,2,3,4,5],[6,7,8,9,10],[11,12,13,14,15]]," +
                "\"winLines\": [{ \"lineId\": 4, \"icons\": [5,6,7,8,9], \"winAmount\": 500, \"stackedMultiplier\": 3 }]," +
                "\"winAmount\": 500, \"linesCount\": 20, \"bet\": { \"id\": 2, \"value\": 20 }," +
                "\"scatter\": true, \"scatterType\": \"FREE_SPINS\", \"freeSpins\": 10, \"totalFreeSpins\": 10," +
                "\"wildIconInfo\": { \"wildIds\": [3, 9] }," +
                "\"superStacks\": [{ \"positions\": [0,5], \"leadIconId\": 7, \"multiplier\": 0 }, { \"positions\": [2], \"leadIconId\": 8, \"multiplier\": 2 }]",
                "\"winType\": \"BIG\", \"experienceMultiplier\": 2,");

            // Three rows of five become five reels of three: reel 0 takes the first value of each
            // row, 1, 6 and 11.
            Assert.Equal(new[] { 1, 6, 11 }, response.ViewReels[0]);
            Assert.Equal(new[] { 5, 10, 15 }, response.ViewReels[4]);
            var line = Assert.Single(response.WinLines);
            Assert.Equal(4, line.LineIndex);
            Assert.Equal(500, line.WinAmount);
            Assert.True(response.FiveInRow);
            Assert.Equal(500, response.WinAmount);
            Assert.Equal(20, response.LinesCount);
            Assert.Equal(2, response.Bet.Id);
            Assert.Equal(20, response.Bet.Value);
            Assert.Equal(new[] { 3, 9 }, response.WildPositions);
            // A stack without its own multiplier takes the first win line's.
            Assert.Equal(new[] { 3, 2 }, response.SuperStacks.Select(s => s.Multiplier));
            Assert.True(response.FreeSpins.IsBegin);
            Assert.False(response.FreeSpins.IsGift);
            Assert.Equal(10, response.FreeSpins.Count);
            // WinType and ExperienceMultiplier come from the top level of the reply, outside
            // spinResult.
            Assert.Equal("BIG", response.WinType);
            Assert.Equal(2, response.ExperienceMultiplier);
        }

        [Fact]
        public void GiftFreeSpinsBeginWhenTheSpinsBeforeWereNotAllGifts()
        {
            const string Reels = "\"viewReels\": [[1],[2],[3]], \"bet\": { \"id\": 1, \"value\": 10 },";

            // This result is discarded; it only gives the converter a previous spin whose free
            // spins were not gifts, so the 5/5 spin after it counts as a beginning and the 4/4
            // spin after that does not.
            Convert(Reels + "\"freeSpins\": 3, \"giftFreeSpins\": 0");
            var first = Convert(Reels + "\"freeSpins\": 5, \"giftFreeSpins\": 5");
            var next = Convert(Reels + "\"freeSpins\": 4, \"giftFreeSpins\": 4");

            Assert.True(first.FreeSpins.IsGift);
            Assert.True(first.FreeSpins.IsBegin);
            Assert.True(next.FreeSpins.IsGift);
            Assert.False(next.FreeSpins.IsBegin);
        }

        [Fact]
        public void AStackWithoutAMultiplierKeepsZeroWhenNoLineWins()
        {
            var response = Convert(
                "\"viewReels\": [[1,2,3],[4,5,6],[7,8,9]], \"winLines\": [], \"bet\": { \"id\": 1, \"value\": 10 }," +
                "\"superStacks\": [{ \"positions\": [0,3], \"leadIconId\": 7, \"multiplier\": 0 }]");

            // With no win lines there is no multiplier to borrow, so the zero stays.
            Assert.Equal(0, Assert.Single(response.SuperStacks).Multiplier);
        }

        [Fact]
        public void OnMachine52A15AboveALongIconOnTheBottomRowTakesItsId()
        {
            var converter = new ResponseConverter(new Slot52Builder.Slot52ResponseProviderFactory());
            var reply = (SpinGameResponse)new DtoFormatter().Deserialize(typeof(SpinGameResponse),
                "{ \"spinResult\": { \"viewReels\": [[9,9,9,9,9],[8,8,8,8,8],[15,1,1,1,1],[4,2,2,2,2]], \"bet\": { \"id\": 1, \"value\": 10 } } }");

            var response = converter.Convert<SpinGameResponse, SpinResponse>(reply);

            // Reel 0 reads the first column, 9, 8, 15, 4; the 15 sits right above the bottom row's
            // 4, so it becomes 4.
            Assert.Equal(new[] { 9, 8, 4, 4 }, response.ViewReels[0]);
        }
    }
}
