/*
 * Converts a scatter mini-game message into the standard ScatterResponse. The choice, the possible
 * wins and the progressive prize pool are copied across as they are. Each feature entry becomes
 * one ScatterInfo carrying its multipliers, bonus and free-spin values.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.ReelNetAPI
{
    /// <summary>
    /// Реализация провайдера ответа на колесо.
    /// </summary>
    public class ScatterGameResponseProvider : IScatterGameProvider<ScatterMiniGameMessage>
    {
        /// <summary>
        /// Конвертует игровой респонс скаттера в стандартный сетевой ответ универсального провайдера.
        /// </summary>
        /// <param name="result">Игровой ответ.</param>
        /// <returns>Ответ по стандартному протоколу.</returns>
        public ScatterResponse ConvertObject(ScatterMiniGameMessage result)
        {
            // A new response is built on every call, and the incoming message is only read.
            var scatterResponse = new ScatterResponse();
            scatterResponse.Choose = result.choose;
            scatterResponse.PossibleWins = result.possibleWins;
            // When fatures is null, ScatterInfos is not assigned at all rather than set to an
            // empty list, so callers must check it for null. An empty fatures list yields an empty
            // ScatterInfos.
            if (result.fatures != null)
            {
                scatterResponse.ScatterInfos = new List<ScatterInfo>();
                foreach (var feature in result.fatures)
                {
                    // The feature field freeSpins is written to FreeSpinCount, so the two names
                    // differ between the models.
                    var scatterInfo = new ScatterInfo
                                      {
                                          Id = feature.id,
                                          BetMultiplier = feature.betMultiplier,
                                          ProgressiveMultiplier = feature.progressiveMultiplier,
                                          Bonus = feature.bonus,
                                          FreeSpinCount = feature.freeSpins,
                                          FreeSpinsMultiplier = feature.freeSpinsMultiplier
                                      };
                    scatterResponse.ScatterInfos.Add(scatterInfo);
                }
            }

            scatterResponse.ProgressivePrize = result.progressivePrizePool;
            return scatterResponse;
        }
    }
}
