using System;
using Slots.Common.Plugin.Model;
using Plugin.Windows.Plugins.Plugin;

namespace Plugin.VideoSlot
{
	/// <summary>
	/// A slot that supports scatter selection by touch.
	/// </summary>
	public interface ITouchableSlot
	{
		/// <summary>
		/// reelIndex is the reel on which the scatter landed.
		/// </summary>
		void OnScatterAppeared(int reelIndex);

		/// <summary>
		/// Событие обновляется в тот момент, когда пользователь или клиент выбирают скаттер заучку
		/// </summary>
		event EventHandler<SelectedScatterEventArgs> OnSelectScatterSlot;

		/// <summary>
		/// Raised when the scatter mini-game is over.
		/// </summary>
		event EventHandler<ScatterFinishedEventArgs> OnScatterFinished;

		/// <summary>
		/// Обновляется тогда, когда разыгрывается анимация выбора скаттер игры.
		/// </summary>
		event EventHandler OnChooseAnimationStarted;

		/// <summary>
		/// Метод запускает анимацию скаттер комбинации. В конце анимаций вызывается метод 
		/// </summary>
		void StartScatterAnimation(SpinResult mSpinResult, IScattterAction action);

		/// <summary>
		/// Метод показывает результат мини игры по скаттеру. Метод должен вызываться клиентом.
		/// </summary>
		void ShowScatterResult(ScatterMiniGameMessage response);

		PluginConfiguration Configuration { get; }

		/// <summary>
		/// Icon id that triggers free spins.
		/// </summary>
		int FreeSpinIconId { get; }

		/// <summary>
		/// True if this win line pays out free spins.
		/// </summary>
		bool IsFreeSpinWinLine(SpinResult spinResult, WinLineResult resultWinLine);
	}
}
