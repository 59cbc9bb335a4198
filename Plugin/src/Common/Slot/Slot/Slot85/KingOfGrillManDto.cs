/*
 * Extracts the grill-master feature from a spin response. Read returns null unless
 * KingOfGrillUtils finds the grill-master win line. Otherwise it takes that line's win and scans
 * every visible cell, sorting icon ids into the grill position (21), bottom positions (11–18), x2
 * positions (19) and x3 positions (20). ReadinValues then fills Values from the win and from which
 * of these kinds were found.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot85
{
    internal class KingOfGrillManDto
    {
        /// <summary>
        /// Icon ids as they appear in ViewReels; the grill id 21 is compared as a literal in Read.
        /// </summary>
        private const int X3_POSITION = 20;
        private const int X2_POSITION = 19;
        private const int MIN_BOTTOM_POSITION = 11;
        private const int MAX_BOTTOM_POSITION = 18;
        
        public Position GrillPosition { get; private set; }

        public int WinAmount { get; private set; }
        public List<int> Values { get; private set; }
        public List<Position> BoomPositions { get; private set; }
        public List<Position> X2Positions { get; private set; }
        public List<Position> X3Positions { get; private set; }

        /// <summary>
        /// Lists start empty, so kinds that are not found give zero counts rather than nulls.
        /// </summary>
        private KingOfGrillManDto()
        {
            Values = new List<int>();
            BoomPositions = new List<Position>();
            X2Positions = new List<Position>();
            X3Positions = new List<Position>();
        }

        public static KingOfGrillManDto Read(SpinResponse response, SlotStateListener stateListener)
        {
            if (!KingOfGrillUtils.IsGrillMasterRun(response))
            {
                return null;
            }

            var winLine = KingOfGrillUtils.GetWinLineGrillMaster(response);
            var dto = new KingOfGrillManDto
            {
                WinAmount = (int) winLine.WinAmount
            };

            for (int reel = 0; reel < response.ViewReels.Count; reel++)
            {
                for (int line = 0; line < response.ViewReels[reel].Count; line++)
                {
                    var icon = response.ViewReels[reel][line];

                    // If several grill icons appear, only the last one scanned is kept;
                    // GrillPosition stays null if none appears.
                    if (icon == 21)
                    {
                        dto.GrillPosition = new Position
                        {
                            Reel = reel,
                            Line = line,
                            Id = icon
                        };
                    }
                    else if (icon >= MIN_BOTTOM_POSITION && icon <= MAX_BOTTOM_POSITION)
                    {
                        dto.BoomPositions.Add(new Position
                        {
                            Reel = reel,
                            Line = line,
                            Id = icon
                        });
                    }
                    else if (icon == X2_POSITION)
                    {
                        dto.X2Positions.Add(new Position
                        {
                            Reel = reel,
                            Line = line,
                            Id = icon
                        });
                    }
                    else if (icon == X3_POSITION)
                    {
                        dto.X3Positions.Add(new Position
                        {
                            Reel = reel,
                            Line = line,
                            Id = icon
                        });
                    }
                }
            }

            return ReadinValues(response, dto, stateListener);
        }

        private static KingOfGrillManDto ReadinValues(SpinResponse response, KingOfGrillManDto dto, SlotStateListener stateListener)
        {
            // In non-gift free spins, Values holds only the win.
            if (stateListener.IsFreeSpins && !response.FreeSpins.IsGift)
            {
                dto.Values.Add(dto.WinAmount);
            }
            else
            {
                var winAmount = dto.WinAmount;
                // Three halving steps at most, one fewer when any bottom icon was found and one
                // fewer when any x2 or x3 icon was found.
                var itemsCount = 3;
                if (dto.BoomPositions.Count > 0)
                {
                    itemsCount--;
                }

                if (dto.X2Positions.Count > 0 || dto.X3Positions.Count > 0)
                {
                    itemsCount--;
                }

                // Halving stops as soon as the current amount is odd. A win of 75 never halves, so
                // Values is just [75]. With both a bottom and a multiplier icon present, no steps
                // run either.
                for (int i = 0; i < itemsCount && winAmount % 2 <= 0; i++)
                {
                    dto.Values.Add(winAmount = winAmount / 2);
                }

                dto.Values.Add(winAmount);
                // The reverse makes the list run from the last halved value back toward the win.
                dto.Values.Reverse();
            }

            return dto;
        }

        /// <summary>
        /// One visible cell: reel and row indexes into ViewReels, plus the icon id found there.
        /// </summary>
        public class Position
        {
            public int Id;
            public int Reel;
            public int Line;
        }
    }
}
