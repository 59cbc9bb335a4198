/*
 * Runs the progress bonus as a popup minigame: it announces an opened popup, builds the books
 * minigame from the spin result, shows it centered and waits until its completion source finishes.
 * Wins inside the minigame open a second centered popup through the CreateWinPopup callback, whose
 * task completes when that popup does. The result carries the minigame's progressive prize.
 */
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Plugin.Common.Slot.Components.PopupsComponents;
using Plugin.Common.Slot.Components.ProgressPanel;
using static Plugin.Common.Slot.Events.SlotEvents;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenProgressBonus : SlotBonus
    {
        public HalloweenProgressBonus(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        protected ScatterMinigamePopup CreateScatterPopup(SpinResult spinResult)
        {
            var popupBuilder = new HalloweenBooksMinigamePopup(ContentManager, SceneBuilder, MinigameRequestor)
                .WithWinPopup(CreateWinPopup);
            popupBuilder.ConfigurePopupComponents(spinResult);
            return popupBuilder;
        }

        private Task CreateWinPopup(double multiplier, double progressivePrize, double winAmount)
        {
            var creator = new ProgressBonusWinPopup(ContentManager, SceneBuilder)
                .WithParams(multiplier, progressivePrize, winAmount);

            creator.RootSceneObject.CenterSceneFullPosition();

            // The show message is sent without being awaited; callers wait on the returned
            // completion task instead.
            _eventAggregator
                .SendMessageAsync(new ShowNormalEvent(creator.RootSceneObject, creator.TaskCompletionSource, 0.35f, true));

            return creator.TaskCompletionSource.Task;
        }

        public override async Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            _eventAggregator.SendMessageAsync<PopupIsOpened>();
            var scatterPopup = CreateScatterPopup(spinResult);

            scatterPopup.RootSceneObject.CenterSceneFullPosition();

            _eventAggregator
                .SendMessageAsync(new ShowNormalEvent(scatterPopup.RootSceneObject, scatterPopup.TaskCompletionSource, 0.75f, true));

            // The popup is disposed only after its completion source has finished.
            await scatterPopup.TaskCompletionSource.Task;
            scatterPopup.Dispose();

            // With no minigame result, the prize is 0.
            return new SlotBonusResult { ProgressivePrize = scatterPopup.MiniGameResult != null ? scatterPopup.MiniGameResult.ProgressivePrize : 0 };
        }
    }
}
