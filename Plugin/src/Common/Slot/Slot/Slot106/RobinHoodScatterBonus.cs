/*
 * Runs the scatter wheel bonus. It builds the popup away from the calling thread, centers it and
 * announces that it is open. It then waits for the player's spin press and sends that press as a
 * scatter request. It continues only when both the result animation and the popup's completion
 * task have ended, then announces the close and returns the chosen scatter info.
 */
using System.Threading.Tasks;
using BrivaRix.Common.Utils;
using Plugin.Common.Slot.Components.ProgressPanel;
using Plugin.Common.Slot.Events;
using Slots.Common;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Slot.Slot106
{
	internal class RobinHoodScatterBonus : SlotBonus
	{
		public RobinHoodScatterBonus(IEventAggregator eventAggregator)
			: base(eventAggregator)
		{
		}

		private Task<RobinHoodScatterPopup> CreateScatterPopupAsync()
		{
			// Task.Run loads and initializes the popup on a thread-pool thread; Load has to come
			// before Init because Init reads the scene that Load builds.
			return Task.Run(delegate
			{
				RobinHoodScatterPopup robinHoodScatterPopup = new RobinHoodScatterPopup(ContentManager, SceneBuilder, "slot/popups/scatter/scene.object");
				robinHoodScatterPopup.Load();
				robinHoodScatterPopup.Init();
				return robinHoodScatterPopup;
			});
		}

		public override async Task<SlotBonusResult> Run(SpinResult spinResult)
		{
			RobinHoodScatterPopup popup = await CreateScatterPopupAsync();
			Utils.CenterSceneFullPosition(popup.SceneObject);
			_eventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
			_eventAggregator.SendMessageAsync(new SlotEvents.ShowNormalEvent(popup.SceneObject, popup.PopupCompletionSource));
			ReelsEngine.BaseGame.ReelNetAPI.ScatterResponse result = await MinigameRequestor.SendScatterRequestAsync(await popup.WaitForResult());
			// The same Choose index is passed to ShowResult, so it decides both the returned info
			// and where the wheel stops.
			ReelsEngine.BaseGame.ReelNetAPI.ScatterInfo info = result.ScatterInfos[result.Choose];
			await Task.WhenAll(popup.ShowResult(result.Choose, info.Bonus), popup.PopupCompletionSource.Task);
			_eventAggregator.SendMessageAsync<SlotEvents.PopupIsClosed>();
			return new SlotBonusResult
			{
				ScatterInfo = info
			};
		}
	}
}
