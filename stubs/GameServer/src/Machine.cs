// Game server stand-in (see Server): one slot machine's reels, spins and pays.
using System;
using System.Collections.Generic;
using System.Linq;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Plugin.Model;

namespace GameServer
{
    /// <summary>
    /// One slot machine: its icons (0..IconCount-1, the last three the wild, the scatter and the
    /// bonus icon), a reel strip per reel drawn from them but the scatter (which the spins deal), the
    /// reels and rows of its reel config as the app ships it (ReelConfigs) and 20 paylines (on the
    /// first three rows of the first five reels).
    /// </summary>
    public class Machine
    {
        public const int IconCount = 10;
        private const int StripLength = 32;
        private const int BonusIcon = IconCount - 1;
        private const int ScatterIcon = IconCount - 2;
        private const int WildIcon = IconCount - 3;
        private const int BonusReelsForBonus = 3;
        private const int ScattersForFreeSpins = 3;
        private const int FreeSpinsPerScatter = 10;
        private const int ReSpinsPerTwoScatters = 3;
        // The scatters a spin deals on average, on a view of any shape: few enough that a round of
        // free spins adds fewer spins by its own scatters than it plays, and so ends.
        private const double ScattersPerView = 0.6;
        private const string FreeSpinsScatter = "FREE_SPINS";
        private const string PickScatterType = "MINI_GAME";
        private static readonly int[] PickFreeSpins = { 5, 10, 15 };
        // The app's cheat names (ApiRequest.Cheat) for the outcomes the stand-in deals.
        private const string BonusCheat = "BonusGame";
        private const string FreeSpinsCheat = "FreeSpins";
        private const string PickCheat = "Feature";
        private const string GiftCheat = "GiftBonusGame";
        private const string AllWildsCheat = "JacksonAllWildCards";
        private const string NoWildsCheat = "JacksonWildNowhereToBeFound";

        /// <summary>
        /// Each payline as the row it crosses on each reel; line ids are 1-based.
        /// </summary>
        private static readonly int[][] Paylines =
        {
            new[] { 1, 1, 1, 1, 1 }, new[] { 0, 0, 0, 0, 0 }, new[] { 2, 2, 2, 2, 2 }, new[] { 0, 1, 2, 1, 0 },
            new[] { 2, 1, 0, 1, 2 }, new[] { 0, 0, 1, 2, 2 }, new[] { 2, 2, 1, 0, 0 }, new[] { 1, 0, 0, 0, 1 },
            new[] { 1, 2, 2, 2, 1 }, new[] { 1, 0, 1, 2, 1 }, new[] { 1, 2, 1, 0, 1 }, new[] { 0, 1, 1, 1, 0 },
            new[] { 2, 1, 1, 1, 2 }, new[] { 0, 1, 0, 1, 0 }, new[] { 2, 1, 2, 1, 2 }, new[] { 1, 1, 0, 1, 1 },
            new[] { 1, 1, 2, 1, 1 }, new[] { 0, 0, 2, 0, 0 }, new[] { 2, 2, 0, 2, 2 }, new[] { 0, 2, 0, 2, 0 }
        };

        /// <summary>
        /// What 3, 4 and 5 equal icons pay, times the icon's rank (icon id + 1) and the line bet.
        /// </summary>
        private static readonly long[] PayByCount = { 10, 40, 200 };

        public readonly int Id;
        public readonly int Reels;
        public readonly int Rows;
        public readonly bool HasBonusGame;
        public readonly List<List<int>> Strips = new List<List<int>>();

        public Machine(int id, bool hasBonusGame)
        {
            Id = id;
            HasBonusGame = hasBonusGame;
            // A reel shorter than the others is dealt as many rows; the app shows its own.
            var heights = ReelConfigs.Heights(id);
            Reels = heights.Length;
            Rows = heights.Max();
            // Each machine's strips are its own but the same on every run.
            var random = new Random(id);
            for (var reel = 0; reel < Reels; reel++)
            {
                var strip = new List<int>();
                for (var i = 0; i < StripLength; i++)
                {
                    var icon = random.Next(IconCount - 1);
                    strip.Add(icon < ScatterIcon ? icon : icon + 1);
                }
                Strips.Add(strip);
            }
        }

        /// <summary>
        /// Reels (one list per reel, top row first) as the app's spin results hold them: one list per
        /// row, top row first, listing the reels from the left.
        /// </summary>
        public static List<List<int>> ByRow(List<List<int>> reels)
        {
            return Enumerable.Range(0, reels[0].Count).Select(row => reels.Select(reel => reel[row]).ToList()).ToList();
        }

        public static int MaxLines
        {
            get { return Paylines.Length; }
        }

        public List<PayTableItem> PayTable()
        {
            var items = new List<PayTableItem>();
            for (var icon = 0; icon < IconCount; icon++)
            {
                items.Add(new PayTableItem { id = icon, name = icon == BonusIcon ? "bonus" : icon == ScatterIcon ? "scatter" : icon == WildIcon ? "wild" : "icon" + icon });
            }
            return items;
        }

        /// <summary>
        /// The reels as they stand before a machine's first spin: each strip from its top, no wins.
        /// </summary>
        public SpinResult FirstView(int lines, Bet bet)
        {
            var view = new List<List<int>>();
            foreach (var strip in Strips)
            {
                view.Add(strip.GetRange(0, Rows));
            }
            return new SpinResult { viewReels = ByRow(view), winLines = new List<WinLineResult>(), bet = bet, linesCount = lines };
        }

        /// <summary>
        /// Stops each reel at random, makes each cell a scatter at a chance of ScattersPerView in the
        /// view's cells (or sets the icons as the cheat names) and pays every played line whose first
        /// three or more icons from the left are equal, a wild standing for any icon after the first.
        /// A bonus icon on each of the first three reels opens the bonus game (where the app has
        /// one), three scatters anywhere give free spins, more open a pick of them (PickScatter), two
        /// give respins; a spin after one that left free spins or respins is itself one of them.
        /// </summary>
        public SpinResult Spin(Random random, int lines, Bet bet, long lineBet, SpinResult previous, string cheat)
        {
            var view = new List<List<int>>();
            var scatterChance = ScattersPerView / (Reels * Rows);
            foreach (var strip in Strips)
            {
                var stop = random.Next(strip.Count);
                var reel = new List<int>();
                for (var row = 0; row < Rows; row++)
                {
                    reel.Add(random.NextDouble() < scatterChance ? ScatterIcon : strip[(stop + row) % strip.Count]);
                }
                view.Add(reel);
            }
            Cheat(view, cheat);

            // Counts the reels from the left that each show a bonus icon.
            var bonusReels = 0;
            while (bonusReels < Reels && view[bonusReels].Contains(BonusIcon))
            {
                bonusReels++;
            }
            var scatters = view.Sum(reel => reel.Count(icon => icon == ScatterIcon));
            var wilds = new List<object>();
            for (var reel = 0; reel < Reels; reel++)
            {
                for (var row = 0; row < Rows; row++)
                {
                    if (view[reel][row] == WildIcon)
                    {
                        wilds.Add(row * Reels + reel);
                    }
                }
            }

            var winLines = new List<WinLineResult>();
            long winAmount = 0;
            for (var line = 0; line < Math.Min(lines, Paylines.Length); line++)
            {
                var rows = Paylines[line];
                var first = view[0][rows[0]];
                var count = 1;
                while (count < Math.Min(Reels, rows.Length) && (view[count][rows[count]] == first || view[count][rows[count]] == WildIcon))
                {
                    count++;
                }
                if (count < 3 || first == BonusIcon || first == ScatterIcon)
                {
                    continue;
                }
                var win = (first + 1) * PayByCount[count - 3] * lineBet;
                var positions = new List<int>();
                for (var reel = 0; reel < count; reel++)
                {
                    positions.Add(rows[reel] * Reels + reel);
                }
                winLines.Add(new WinLineResult { lineId = line + 1, icons = positions, winAmount = win });
                winAmount += win;
            }

            var inFreeSpins = previous != null && previous.freeSpins > 0;
            var freeSpins = inFreeSpins ? previous.freeSpins - 1 : 0;
            var totalFreeSpins = freeSpins > 0 ? previous.totalFreeSpins : 0;
            var giftFreeSpins = freeSpins > 0 ? Math.Min(previous.giftFreeSpins, freeSpins) : 0;
            var freeSpinsAmount = inFreeSpins ? previous.freeSpinsAmount + winAmount : 0;
            var scatter = scatters >= ScattersForFreeSpins;
            var pick = scatters > ScattersForFreeSpins;
            if (scatter && !pick)
            {
                freeSpins += FreeSpinsPerScatter;
                totalFreeSpins += FreeSpinsPerScatter;
            }
            if (cheat == GiftCheat)
            {
                freeSpins = totalFreeSpins = giftFreeSpins = FreeSpinsPerScatter;
            }
            var reSpins = previous != null && previous.reSpinCount > 0 ? previous.reSpinCount - 1 : scatters == ScattersForFreeSpins - 1 ? ReSpinsPerTwoScatters : 0;
            var bonus = HasBonusGame && bonusReels >= BonusReelsForBonus;
            return new SpinResult
            {
                viewReels = ByRow(view),
                winLines = winLines,
                winAmount = winAmount,
                bonus = bonus,
                minigameId = bonus ? Id : 0,
                scatter = scatter,
                scatterType = pick ? PickScatterType : scatter ? FreeSpinsScatter : null,
                freeSpins = freeSpins,
                totalFreeSpins = totalFreeSpins,
                giftFreeSpins = giftFreeSpins,
                nextSpinWillBeGift = giftFreeSpins > 0,
                freeSpinsAmount = freeSpinsAmount,
                reSpinCount = reSpins,
                wildIconInfo = new WildIconInfo { wildIds = wilds },
                bet = bet,
                linesCount = lines
            };
        }

        /// <summary>
        /// A spin after one that left free spins or respins costs nothing.
        /// </summary>
        public static bool IsFree(SpinResult previous)
        {
            return previous != null && (previous.freeSpins > 0 || previous.reSpinCount > 0);
        }

        /// <summary>
        /// The pick a MINI_GAME scatter opens: of the free-spin offers, in an order of its own, the
        /// player's pick is given to the last spin (so the next spins are free); a FREE_SPINS
        /// scatter's pick shows the free spins it gave; null when the last spin had no scatter.
        /// </summary>
        public static ScatterMiniGameMessage PickScatter(Random random, SpinResult last, int selection)
        {
            if (last == null || !last.scatter)
            {
                return null;
            }
            var given = last.scatterType != PickScatterType;
            var offers = given ? new List<int> { last.freeSpins } : PickFreeSpins.OrderBy(n => random.Next()).ToList();
            var choose = Math.Min(Math.Max(selection, 0), offers.Count - 1);
            if (!given)
            {
                last.scatterType = FreeSpinsScatter;
                last.freeSpins += offers[choose];
                last.totalFreeSpins += offers[choose];
            }
            return new ScatterMiniGameMessage
            {
                choose = choose,
                possibleWins = new List<long>(),
                fatures = offers.Select((n, i) => new ScatterMiniGameFeatures { id = i, freeSpins = n, betMultiplier = 1, freeSpinsMultiplier = 1 }).ToList()
            };
        }

        /// <summary>
        /// Sets the icons an outcome the app's cheats name needs: bonus icons on the first three
        /// reels, three scatters (four for the pick), wilds everywhere or nowhere.
        /// </summary>
        private void Cheat(List<List<int>> view, string cheat)
        {
            var scatters = cheat == FreeSpinsCheat ? ScattersForFreeSpins : cheat == PickCheat ? ScattersForFreeSpins + 1 : 0;
            for (var reel = 0; reel < Reels; reel++)
            {
                for (var row = 0; row < Rows; row++)
                {
                    var icon = view[reel][row];
                    if (cheat == AllWildsCheat)
                    {
                        icon = WildIcon;
                    }
                    else if (row == 1 && reel < scatters)
                    {
                        icon = ScatterIcon;
                    }
                    else if ((cheat == NoWildsCheat && icon == WildIcon) || (scatters > 0 && icon == ScatterIcon))
                    {
                        icon = (icon + 1) % WildIcon;
                    }
                    else if (cheat == BonusCheat && row == 0 && reel < BonusReelsForBonus)
                    {
                        icon = BonusIcon;
                    }
                    view[reel][row] = icon;
                }
            }
        }
    }
}
