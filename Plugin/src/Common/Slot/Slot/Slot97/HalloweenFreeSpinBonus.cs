/*
 * Runs the free-spin scatter minigame as a bonus: it builds a HalloweenPumpkinsMinigamePopup for
 * the spin result, has it shown through the event aggregator, waits on its completion source,
 * disposes it and returns the chosen scatter info.
 */
using System.Threading.Tasks;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Plugin.Common.Slot.Components.PopupsComponents;
using Plugin.Common.Slot.Components.ProgressPanel;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinBonus : SlotBonus
    {
        private const string SCENE_PATH = @"slot/popups/scatter/scene.object";
        
        public HalloweenFreeSpinBonus(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        /// <summary>
        /// The popup is configured with the spin result before it is returned, so its components
        /// are set before it is shown.
        /// </summary>
        protected ScatterMinigamePopup CreateScatterPopup(SpinResult spinResult)
        {
            var progressivePopup = new HalloweenPumpkinsMinigamePopup(ContentManager, SceneBuilder, SCENE_PATH, MinigameRequestor);
            progressivePopup.ConfigurePopupComponents(spinResult);
            return progressivePopup;
        }
        public override async Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            _eventAggregator.SendMessageAsync<Events.SlotEvents.PopupIsOpened>();

            var scatterPopup = CreateScatterPopup(spinResult);

            Utils.CenterSceneFullPosition(scatterPopup.RootSceneObject); //for slow device need center
            _eventAggregator.SendMessageAsync(new Events.SlotEvents.ShowNormalEvent(scatterPopup.RootSceneObject, scatterPopup.TaskCompletionSource, 0.75f, true));

            // Completes when the popup's TaskCompletionSource is set; the popup is disposed only
            // after that.
            await scatterPopup.TaskCompletionSource.Task;
            scatterPopup.Dispose();

            // ScatterInfo is null when the popup has no MiniGameResult; otherwise it is the entry
            // at the selected button's index.
            return new SlotBonusResult
            {
                ScatterInfo = scatterPopup.MiniGameResult?.ScatterInfos[scatterPopup.SelectedButtonIndex]
            };
        }
    }
}
