namespace Plugin.VideoSlot
{
	/// <summary>
	/// Lets scatter win animations report back to the code that started them.
	/// </summary>
	public partial interface IBeforeLinesAnimationAction
	{
		/// <summary>
		/// Метод должен вызываться тогда, когда анимация выигрышной скаттер комбинации завершит свою работу. 
		/// </summary>
		void Finish();
	}
}
