namespace Plugin.VideoSlot
{
	/// <summary>
	/// Lets bonus win animations report back to the code that started them.
	/// </summary>
	public partial interface IBonusAction
	{
		/// <summary>
		/// Метод должен вызываться тогда, когда анимация выигрышной бонус комбинации завершит свою работу. 
		/// </summary>
		void Finish();
	}
}
