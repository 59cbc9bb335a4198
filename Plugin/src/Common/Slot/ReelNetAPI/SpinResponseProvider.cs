/*
 * Turns a game spin result into the standard SpinResponse. It transposes the reels, copies the win
 * lines, wilds and super stacks, and then decides whether free spins are starting or are a gift.
 * That decision compares the current result with the one converted before it, which is kept in a
 * static field. Every call, from any instance or from StartGameResponseProvider, changes the
 * outcome of the next call. The SpinGameResponse overload wraps the SpinResult conversion and adds
 * experience and reward data.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.ReelNetAPI
{
    /// <summary>
    /// Реализация провайдера ответа на Spin.
    /// </summary>
    public class SpinResponseProvider : ISpinProvider<SpinGameResponse>
    {
        /// <summary>
        /// The last SpinResult converted, shared by all callers. It is null until the first
        /// conversion and is overwritten at the end of each one.
        /// </summary>
        private static SpinResult _previousResponse = null;

        /// <summary>
        /// Конвертирует игровой ответ в стандартный сетевой ответ.
        /// </summary>
        /// <param name="obj">Игровой ответ.</param>
        /// <returns>Обьект сетевого ответа.</returns>
        public virtual SpinResponse ConvertObject(SpinGameResponse obj)
        {
            return ToInternalSpinRespone(obj);
        }

        /// <summary>
        /// Transposes reels into rows by taking the row count from the first reel. A grid of 5
        /// reels with 3 icons each becomes 3 rows of 5.
        /// </summary>
        private static List<List<int>> FlipReels(List<List<int>> reels)
        {
            var flippedReels = new List<List<int>>();
            for (var icon = 0; icon < reels[0].Count; icon++)
            {
                flippedReels.Add(new List<int>());
                for (var reel = 0; reel < reels.Count; reel++)
                {
                    flippedReels[icon].Add(reels[reel][icon]);
                }
            }
            return flippedReels;
        }

        #region Api

        /// <summary>
        /// Builds the response field by field from the result. The free-spin state at the end
        /// depends on _previousResponse, so the order in which results are converted matters.
        /// </summary>
        public static SpinResponse ToInternalSpinRespone(SpinResult result)
        {
            var response = new SpinResponse();
            response.ViewReels = FlipReels(result.viewReels);
            // WinLines is always non-null, even when the result has no win lines.
            response.WinLines = new List<Line>();
            if (result.winLines != null)
            {
                foreach (var winLine in result.winLines)
                {
                    var line = new Line
                               {
                                   LineIndex = winLine.lineId,
                                   IconsIndexes = winLine.icons,
                                   WinAmount = winLine.winAmount
                               };
                    response.WinLines.Add(line);
                }
                // The flag is true when any win line covers exactly 5 icons. When winLines is
                // null, FiveInRow is never assigned and keeps its default.
                response.FiveInRow = result.winLines.Any(line => line.icons.Count == 5);
            }
            response.IsBonus = result.bonus;
            // This conversion never reports a bonus number other than 0.
            response.BonusNumber = 0;
            response.IsScatter = result.scatter;
            response.ScatterType = result.scatterType;
            response.CurrentFreeSpins = result.freeSpins;
            response.TotalFreeSpins = result.totalFreeSpins;
            response.Bet.Id = result.bet.id;
            // The bet value is narrowed to int by an explicit cast.
            response.Bet.Value = (int)result.bet.value;
            response.LinesCount = result.linesCount;
            response.WinAmount = result.winAmount;
            response.CollapsingWinAmount = result.collapsingWinAmount;
            response.IsNextSpinWillBeGift = result.nextSpinWillBeGift;
            response.FreeSpinsAmount = result.freeSpinsAmount;

			response.giftFreeSpins = result.giftFreeSpins;
            response.freeSpinModeId = result.freeSpinModeId;
            response.miniGameId = result.minigameId;
            response.regularSpinsMultiplier = result.regularSpinsMultiplier;
            response.ProgressiveStates = result.progressiveStates;
            response.PreviousCollapsedIcons = result.previousCollapsedIcons;
            response.IsCollapsing = result.collapsing;
            response.ReSpinCount = result.reSpinCount;
            response.FreeSpinsMultiplier = result.freeSpinsMultiplier;
            response.RandomEventMultiplier = result.randomEventMultiplier;
            response.IncreasingFreeSpinMultiplier = result.increasingFreeSpinMultiplier;

            if (result.wildIconInfo != null)
            {
                response.WildPositions = new List<int>();
                // OfType<int> keeps only the elements that are ints and silently drops any others.
                response.WildPositions.AddRange(result.wildIconInfo.wildIds.OfType<int>());
            }

            if (result.superStacks != null)
            {
                response.SuperStacks = new List<SuperStack>();
                foreach (var superStack in result.superStacks)
                {
                    var internalStack =
                        new SuperStack
                        {
                            IconPositions = superStack.positions,
                            WinIcon = superStack.leadIconId
                        };

                    var stackWithMultiplier = superStack;
                    if (stackWithMultiplier != null)
                    {
                        // A zero multiplier takes the stackedMultiplier of the first win line. The
                        // value is written back into the source object. With no win line it stays
                        // zero.
                        if (stackWithMultiplier.multiplier == 0 && result.winLines != null && result.winLines.Count > 0)
                        {
                            stackWithMultiplier.multiplier = result.winLines.FirstOrDefault().stackedMultiplier;
                        }

                        internalStack.Multiplier = stackWithMultiplier.multiplier;
                    }
                    else
                    {
                        internalStack.Multiplier = 1;
                    }
                    response.SuperStacks.Add(internalStack);
                }
            }

            // The spin counts as a gift when the remaining free spins equal the gifted ones and
            // are positive. For example, freeSpins 3 with giftFreeSpins 3 is a gift, while 0 with
            // 0 is not.
            var freeSpinsGift = result.freeSpins == result.giftFreeSpins && result.giftFreeSpins > 0;
            // Without a previous result, free spins start only on a scatter whose type is exactly
            // "FREE_SPINS".
            var freeSpinsStart = (result.scatter && result.scatterType == "FREE_SPINS");
            // For a gift spin that follows another result, the start flag comes from the previous
            // result instead. For example, if the previous result had 5 free spins and 3 gifted, 3
            // < 5 gives IsBegin true.
            if (_previousResponse != null && freeSpinsGift)
            {
                freeSpinsStart = (_previousResponse.giftFreeSpins < _previousResponse.freeSpins);
            }
            response.FreeSpins = new FreeSpin { Count = result.freeSpins, IsBegin = freeSpinsStart, IsGift = freeSpinsGift };
            // The result is stored for the next call, which reads it when that call is a gift
            // spin.
            _previousResponse = result;
            return response;
        }

        /// <summary>
        /// Converts the inner spinResult first, which also updates the shared previous result, and
        /// then adds the win type, rate status, level rewards and experience multiplier.
        /// </summary>
        public static SpinResponse ToInternalSpinRespone(SpinGameResponse spinGameResponse)
        {
            var response = ToInternalSpinRespone(spinGameResponse.spinResult);
            response.WinType = spinGameResponse.winType;
            response.RateStatusEnum = spinGameResponse.RateStatusEnum;
            response.LevelRewards = spinGameResponse.rewards;
            response.ExperienceMultiplier = spinGameResponse.experienceMultiplier;
            return response;
        }
        #endregion
    }
}
