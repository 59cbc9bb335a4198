using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.ReelNetAPI
{
    /// <summary>
    /// Реализация провайдера ответов на запрос старта игры.
    /// </summary>
    public class StartGameResponseProvider : IStartGameProvider<Slots.Common.Plugin.Model.StartGameResponse>
    {
        /// <summary>
        /// Конвертует игровой респонс старта игры в стандартный сетевой ответ универсального провайдера.
        /// </summary>
        /// <param name="gameResponse">Игровой ответ.</param>
        /// <returns>Ответ по стандартному протоколу.</returns>
        public virtual ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(Slots.Common.Plugin.Model.StartGameResponse gameResponse)
        {
            var response = new ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse
			{
                InitialReels = gameResponse.lastSpinResult.viewReels.Select(p => p).Reverse().ToList(),
                SpinedReels = gameResponse.reelsToSpin,
			    HasBonus = !gameResponse.bonusGameCompleted,
                BonusNumber = gameResponse.bonusLevel,
				CurrentFreeSpins = gameResponse.lastSpinResult.freeSpins,
                Collapsing = gameResponse.lastSpinResult.collapsing,
				SpinResponse = SpinResponseProvider.ToInternalSpinRespone(gameResponse.lastSpinResult)
			};
            // These override the converted spin values. Free spins count as beginning when any
            // remain and gift spins are above zero.
            response.SpinResponse.IsBonus = response.HasBonus;
            response.SpinResponse.FreeSpins.IsBegin = response.SpinResponse.FreeSpins.Count > 0 && response.SpinResponse.giftFreeSpins > 0;
		    return response;
        }
    }
}
