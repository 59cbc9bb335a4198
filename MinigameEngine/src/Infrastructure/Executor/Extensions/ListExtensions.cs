using System.Collections.Generic;

namespace MinigameEngine.Infrastructure.Executor.Extensions
{
	public static class ListExtensions
	{
		/// <summary>
		/// The value at the index. A single value stands for every index; a longer list that
		/// runs short gives the default value.
		/// </summary>
		public static T GetValueByIndex<T>(this List<T> list, int index)
		{
			if (list.Count == 1)
			{
				return list[0];
			}
			return index >= 0 && index < list.Count ? list[index] : default(T);
		}
	}
}
