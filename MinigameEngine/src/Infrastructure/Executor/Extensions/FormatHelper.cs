using System;
using System.Globalization;

namespace MinigameEngine.Infrastructure.Executor.Extensions
{
	public static class FormatHelper
	{
		/// <summary>
		/// A formatter for a dataFormat attribute: a composite format ("X{0}", "{0:N0}") is applied
		/// as it is; any other text is the format of the value itself ("N0").
		/// </summary>
		public static Func<object, string> GetFormatter(string format)
		{
			if (format.Contains("{0"))
			{
				return value => string.Format(CultureInfo.InvariantCulture, format, value);
			}

			return value =>
			{
				var formattable = value as IFormattable;
				return formattable != null ? formattable.ToString(format, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
			};
		}
	}
}
