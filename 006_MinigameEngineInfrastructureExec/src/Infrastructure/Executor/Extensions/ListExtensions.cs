using System.Collections.Generic;

namespace MinigameEngine.Infrastructure.Executor.Extensions
{
	public static class ListExtensions
	{
		/// <summary>
		/// The value at the index; the default value when the list is shorter.
		/// </summary>
		public static T GetValueByIndex<T>(this List<T> list, int index)
		{
			return index >= 0 && index < list.Count ? list[index] : default(T);
		}
	}
}
