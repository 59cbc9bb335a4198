/*
 * A pick popup for the progress multiplier. ConfigurePopupComponents must run before any click: it
 * stores the starting total, writes it to the text fields and caches the star, disk and new-total
 * objects. On a click, it records the result DTO, labels every button with its multiplier and
 * plays the win on the pressed button. It then dims the others, shows the new total and plays the
 * star and disk animations, with timed waits between steps. ProcessFinishSequence completes at
 * once, so this click sequence is the whole ending.
 */
using System;
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Content;
using Evtero.Scene.Widgets;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Widgets;
using Plugin.Common.Slot.Components.PopupsComponents;
using Slots.Common.Utils;

namespace Plugin.Common.Slot.Slot.Slot110.ProgressPanel
{
    internal class ProgressMultiplierPopup : ScatterMinigamePopup
    {
        private double _startTotalWin;
        private Evtero.Scene.TextSceneObject _newWinTxt;
		private const string SCENE_PATH = "slot/popups/progressbar/multiplayer/scene.object";
        public ProgreessWinDto ProgreessWinDto { get; private set;}
		private const string WIN_PATTERN = "win";
        private Evtero.Scene.SceneObject _stars;
        private Evtero.Scene.SceneObject _disk;
        private const string DIM_PATTERN = "dimmed";

        public ProgressMultiplierPopup(IContentManager contentManager, SceneBuilder builder, IScatterGameRequestor scatterGameRequest) : base(contentManager, builder, SCENE_PATH, scatterGameRequest)
        {
        }

        protected override async Task ProcessButtonClick(ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse result)
        {
            // The pressed button's position in Buttons selects the matching ScatterInfos entry.
            // This relies on buttons and infos sharing the same order.
            var selectedIndex = Buttons.IndexOf(PressedButton);
            // Example: multiplier 3, ProgressivePrize 1234.2 and a starting pool of 500.5 give
            // Multiplier 3, TotalWin 1235 and Win 501. The starting pool is rounded up in
            // ConfigurePopupComponents.
            ProgreessWinDto = new ProgreessWinDto(result.ScatterInfos[selectedIndex].ProgressiveMultiplier, Math.Ceiling(result.ProgressivePrize), _startTotalWin);
            for (var i = 0; i < Buttons.Count; i++)
            {
                // Every button shows its multiplier, not just the pressed one. For example, a
                // multiplier of 3 becomes "X3".
                Buttons[i].BFSearch<Evtero.Scene.TextSceneObject>("win_text").Text = "X" + result.ScatterInfos[i].ProgressiveMultiplier;
            }
            PressedButton.PostStateMachineEvent(WIN_PATTERN);
            // Waits for the full length of the pressed button's win state, cast to int, before the
            // other buttons are dimmed.
            await GameTimer.Wait((int) PressedButton.FindStateDuration(WIN_PATTERN));
            foreach (var unselectedButton in UnselectedButtons)
            {
                unselectedButton.PostStateMachineEvent(DIM_PATTERN);
            }
            _newWinTxt.Text = ProgreessWinDto.TotalWin.ToCommaSeparatedString();
			// For example, index 2 posts "way_2", so the star object needs one such state for each
			// button index.
			await _stars.PostStateMachineEventAsync("way_" + selectedIndex);
            await _disk.PostStateMachineEventAsync(WIN_PATTERN);
            // The last wait is the dimmed state's length plus 2000, read from the pressed button.
            await GameTimer.Wait((int) PressedButton.FindStateDuration(DIM_PATTERN) + 2000);
        }

		protected override Task ProcessFinishSequence(ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse clickResult, int selectedIndex)
		{
			return TaskUtils.CompletedTask;
		}

        public override void ConfigurePopupComponents(Slots.Common.Plugin.Model.SpinResult response)
        {
            // The pool size is rounded up, so 500.5 becomes 501. The same value is shown in every
            // totalwin_text and later stored as the DTO's Win.
            _startTotalWin = Math.Ceiling(response.minigamePoolSize);
			foreach (var textSceneObject in RootSceneObject.FindAllById<Evtero.Scene.TextSceneObject>("totalwin_text"))
			{
				textSceneObject.Text = _startTotalWin.ToCommaSeparatedString();
			}
            _stars = RootSceneObject.BFSearch<Evtero.Scene.SceneObject>("star");
            _disk = RootSceneObject.BFSearch<Evtero.Scene.SceneObject>("disk");
            _newWinTxt = RootSceneObject.BFSearch<Evtero.Scene.TextSceneObject>("totalwin_text_2");
        }
    }
}
