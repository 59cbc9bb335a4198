using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.ReelNetAPI
{
	/// <summary>
	/// Provider of ScatterResponse for a source type T, with a direct conversion method.
	/// </summary>
	public interface IScatterGameProvider<T> : IProvider<T, ScatterResponse>
	{
		ScatterResponse ConvertObject(T obj);
	}
}
