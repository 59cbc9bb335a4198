using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Scene;
using ReelsEngine.BaseGame;
using Slots.Common.Plugin.Model;

namespace Plugin.Common.Slot.Components.ProgressPanel
{
	/// <summary>
	/// Shows one progressive state of the slot on its view: the step reached, the steps to the
	/// prize and the coins of the prize pool. The progress icons of a spin fly to the panel.
	/// </summary>
	internal class ProgressPanel
	{
		private readonly IProgressPanelView _view;
		private readonly List<int> _progressIcons;

		public ProgressPanel(IProgressPanelView view, List<int> progressIcons)
		{
			_view = view;
			_progressIcons = progressIcons;
		}

		/// <summary>
		/// The step the panel shows.
		/// </summary>
		public int Curent { get; set; }

		public void Initialize(SceneObject scene, GameEnvironment gameEnvironment)
		{
			_view.Initialize(scene, gameEnvironment);
		}

		public void InitProgress(ProgressiveState state)
		{
			Curent = state.currentProgress;
			_view.InitProgress(state.currentProgress, state.progressiveSize, state.coinsPrizePool);
		}

		/// <summary>
		/// Moves the panel to the state's step; a spin that leaves the step as it was changes
		/// nothing.
		/// </summary>
		public Task UpdateProgress(ProgressiveState state, SpinResult spinResult)
		{
			if (state.currentProgress == Curent)
				return Task.FromResult(0);

			Curent = state.currentProgress;
			var icons = ProgressPanelHelper.FindIcons(spinResult, _progressIcons);
			return _view.IncrementProgress(state.currentProgress, state.progressiveSize, state.coinsPrizePool, icons);
		}

		public void Lock()
		{
			_view.SetActive(false);
		}

		public void Unlock()
		{
			_view.SetActive(true);
		}

		public void SkipAnimation()
		{
			_view.Skip();
		}
	}
}
