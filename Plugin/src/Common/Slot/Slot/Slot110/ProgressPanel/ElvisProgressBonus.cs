/*
 * Runs the progress bonus in sequence and awaits each step. It announces that a popup opened,
 * shows the intro popup, then builds the multiplier popup from the spin result and shows it. If
 * that popup produced a win DTO, it publishes the end event and waits for it. It returns the
 * progressive prize from the popup's minigame result, or 0 when that result is null. Both popups
 * are shown through ShowNormalEvent with the same arguments, 0.85f and true.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using Plugin.Common.Slot.Components.PopupsComponents;
using Plugin.Common.Slot.Components.ProgressPanel;
using Plugin.Common.Slot.Events;
using Plugin.VideoSlot;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot110.ProgressPanel
{
    internal class ElvisProgressBonus : SlotBonus
    {
        public ElvisProgressBonus(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        public override async Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            _eventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
            ElvisIntroMultiplierPopup introPopup = new ElvisIntroMultiplierPopup(ContentManager, SceneBuilder);
            await ShowCommonPopup(introPopup);
            var multiplierPopup = CreateMultiplierPopup(spinResult);
			// winDto stays null when the popup's button-click step never ran. In that case no end
			// event is sent.
			var winDto = await ShowMultiplerPopup(multiplierPopup);
			if (winDto != null)
			{
				await ShowEndProgressPopup(winDto);
			}
            return new SlotBonusResult { ProgressivePrize = multiplierPopup.MiniGameResult == null ? 0 : multiplierPopup.MiniGameResult.ProgressivePrize};
        }

        /// <summary>
        /// Publishes the end-of-bonus event with an awaiter and completes when that awaiter
        /// completes. Multiplier is cast to int, which truncates 2.7 to 2, and Win is cast to long.
        /// </summary>
        private async Task ShowEndProgressPopup(ProgreessWinDto winDto)
        {
            var endProgreesTimeAwaiter = new ReelsEngine.Awaiter();
            try
            {
                endProgreesTimeAwaiter.AddRef();
                _eventAggregator.SendMessageAsync(new SlotEvents.EndProgreesBonus(endProgreesTimeAwaiter, (int)winDto.Multiplier, winDto.TotalWin, (long)winDto.Win));
            }
            finally
            {
                // The reference taken before sending is released in finally, even if sending
                // throws. Only then is the awaiter awaited.
                endProgreesTimeAwaiter.Release();
            }
            await endProgreesTimeAwaiter;
        }

        /// <summary>
        /// Reads the DTO before disposing the popup. After Dispose, only the returned DTO carries
        /// the result.
        /// </summary>
        private async Task<ProgreessWinDto> ShowMultiplerPopup(ProgressMultiplierPopup popup)
        {
            Utils.CenterSceneFullPosition(popup.RootSceneObject);
            _eventAggregator.SendMessageAsync(new SlotEvents.ShowNormalEvent(popup.RootSceneObject, popup.TaskCompletionSource, 0.85f, true));
            await popup.TaskCompletionSource.Task;
            var progreessWinDto = popup.ProgreessWinDto;
            popup.Dispose();
            return progreessWinDto;
        }

        /// <summary>
        /// Returns the popup's task without awaiting it, so the caller's await decides when the
        /// bonus moves on.
        /// </summary>
        private Task ShowCommonPopup(BaseSlotPopup winPopup)
        {
            Utils.CenterSceneFullPosition(winPopup.RootSceneObject);
            _eventAggregator.SendMessageAsync(new SlotEvents.ShowNormalEvent(winPopup.RootSceneObject, winPopup.TaskCompletionSource, 0.85f, true));
            return winPopup.TaskCompletionSource.Task;
        }

        private ProgressMultiplierPopup CreateMultiplierPopup(SpinResult spinResult)
        {
            var progressMultiplierPopup = new ProgressMultiplierPopup(ContentManager, SceneBuilder, MinigameRequestor);
            progressMultiplierPopup.ConfigurePopupComponents(spinResult);
            return progressMultiplierPopup;
        }
    }
}
