namespace Plugin.VideoSlot
{
	/// <summary>
	/// Handed to StartScatterAnimation, and Finish must be called when the animation ends.
	/// </summary>
	public partial interface IScattterAction
	{
		/// <summary>
		/// Метод должен вызываться тогда, когда анимация выигрышной скаттер комбинации завершит свою работу. 
		/// </summary>
		void Finish();

		/// <summary>
		/// Выигрышную линию, находящуюся в данный момент в анимации.
		/// </summary>
		WinLine Line { get; }

		/// <summary>
		/// Возвращает иконку, соответсвующую переданным координатам текущей выигрышной линии.
		/// </summary>
		AnimatedIcon Icon { get; }

		/// <summary>
		/// Shows or hides the icon in cell x, y.
		/// </summary>
		void SetIconVisible(int x, int y, bool visible);

		void SetIconsVisible(bool visible);
	}
}
