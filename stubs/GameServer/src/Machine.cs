using System;
using System.Collections.Generic;
using Slots.Common.Lobby.Model.Games;
using Slots.Common.Plugin.Model;

namespace GameServer
{
    /// <summary>
    /// One slot machine: its icons (0..IconCount-1, the last one the bonus icon), a reel strip per
    /// reel drawn from them, 5 reels of 3 rows and 20 paylines.
    /// </summary>
    public class Machine
    {
        public const int Reels = 5;
        public const int Rows = 3;
        public const int IconCount = 10;
        private const int StripLength = 32;
        private const int BonusIcon = IconCount - 1;
        private const int BonusReelsForBonus = 3;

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
        public readonly List<List<int>> Strips = new List<List<int>>();

        public Machine(int id)
        {
            Id = id;
            // Each machine's strips are its own but the same on every run.
            var random = new Random(id);
            for (var reel = 0; reel < Reels; reel++)
            {
                var strip = new List<int>();
                for (var i = 0; i < StripLength; i++)
                {
                    strip.Add(random.Next(IconCount));
                }
                Strips.Add(strip);
            }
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
                items.Add(new PayTableItem { id = icon, name = icon == BonusIcon ? "bonus" : "icon" + icon });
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
            return new SpinResult { viewReels = view, winLines = new List<WinLineResult>(), bet = bet, linesCount = lines };
        }

        /// <summary>
        /// Stops each reel at random and pays every played line whose first three or more icons
        /// from the left are equal; a bonus icon on each of the first three reels opens the bonus game.
        /// </summary>
        public SpinResult Spin(Random random, int lines, Bet bet)
        {
            var view = new List<List<int>>();
            var bonusReels = 0;
            foreach (var strip in Strips)
            {
                var stop = random.Next(strip.Count);
                var reel = new List<int>();
                for (var row = 0; row < Rows; row++)
                {
                    reel.Add(strip[(stop + row) % strip.Count]);
                }
                // Counts the reels from the left that each show a bonus icon.
                if (bonusReels == view.Count && reel.Contains(BonusIcon))
                {
                    bonusReels++;
                }
                view.Add(reel);
            }

            var winLines = new List<WinLineResult>();
            long winAmount = 0;
            for (var line = 0; line < Math.Min(lines, Paylines.Length); line++)
            {
                var rows = Paylines[line];
                var first = view[0][rows[0]];
                var count = 1;
                while (count < Reels && view[count][rows[count]] == first)
                {
                    count++;
                }
                if (count < 3 || first == BonusIcon)
                {
                    continue;
                }
                var win = (first + 1) * PayByCount[count - 3] * bet.value;
                var positions = new List<int>();
                for (var reel = 0; reel < count; reel++)
                {
                    positions.Add(rows[reel] * Reels + reel);
                }
                winLines.Add(new WinLineResult { lineId = line + 1, icons = positions, winAmount = win });
                winAmount += win;
            }

            var bonus = bonusReels >= BonusReelsForBonus;
            return new SpinResult
            {
                viewReels = view,
                winLines = winLines,
                winAmount = winAmount,
                bonus = bonus,
                minigameId = bonus ? Id : 0,
                bet = bet,
                linesCount = lines
            };
        }
    }
}
