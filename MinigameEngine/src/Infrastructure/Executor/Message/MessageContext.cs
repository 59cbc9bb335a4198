using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Executor.Message
{
	/// <summary>
	/// Evaluates the attribute expressions of a script step against a round message. "{key}" is
	/// the message value of that name; text around keys is kept ("{currentSelectedId}.valuetext").
	/// A key holding a list gives one result per item; literal text gives one result per
	/// comma-separated part.
	/// </summary>
	public class MessageContext
	{
		public MessageContext(IRoundMessage message)
		{
			Message = message;
		}

		public IRoundMessage Message { get; private set; }

		/// <summary>
		/// The value itself for a lone key (a number stays a number), otherwise the text.
		/// </summary>
		public object Eval(string expression)
		{
			if (string.IsNullOrEmpty(expression))
			{
				return null;
			}

			string key;
			if (IsSingleKey(expression, out key))
			{
				return GetValue(key);
			}
			return EvalAsString(expression);
		}

		public string EvalAsString(string expression)
		{
			return EvalAsEnumerable<string>(expression).FirstOrDefault();
		}

		public IEnumerable<T> EvalAsEnumerable<T>(string expression, Func<object, string> formatter = null)
		{
			if (string.IsNullOrEmpty(expression))
			{
				return Enumerable.Empty<T>();
			}

			return EvalItems(expression, formatter).Select(ConvertTo<T>).ToList();
		}

		private IEnumerable<object> EvalItems(string expression, Func<object, string> formatter)
		{
			var parts = Split(expression);
			if (parts.All(x => !x.IsKey))
			{
				return expression.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).Select(x => formatter != null ? formatter(x) : (object)x);
			}

			var values = parts.Select(x => x.IsKey ? Expand(GetValue(x.Text)) : new List<object> { x.Text }).ToList();
			// A key without a value gives nothing to work on.
			if (values.Any(x => x.Count == 0))
			{
				return Enumerable.Empty<object>();
			}

			int count = values.Max(x => x.Count);
			var result = new List<object>();
			for (int i = 0; i < count; i++)
			{
				if (parts.Count == 1)
				{
					object item = values[0].Count == 1 ? values[0][0] : values[0].ElementAtOrDefault(i);
					result.Add(formatter != null ? formatter(item) : item);
					continue;
				}

				var text = new StringBuilder();
				for (int p = 0; p < parts.Count; p++)
				{
					object item = values[p].Count == 1 ? values[p][0] : values[p].ElementAtOrDefault(i);
					text.Append(parts[p].IsKey && formatter != null ? formatter(item) : Convert.ToString(item, CultureInfo.InvariantCulture));
				}
				result.Add(text.ToString());
			}
			return result;
		}

		/// <summary>
		/// A message value by name: the values set on it first, then its own properties.
		/// </summary>
		private object GetValue(string key)
		{
			var value = Message.GetPropertyValue(key);
			if (value != null)
			{
				return value;
			}

			var property = Message.GetType().GetRuntimeProperty(key);
			return property != null && property.GetIndexParameters().Length == 0 ? property.GetValue(Message) : null;
		}

		private static List<object> Expand(object value)
		{
			if (value == null)
			{
				return new List<object>();
			}
			if (value is string || !(value is IEnumerable))
			{
				return new List<object> { value };
			}
			return ((IEnumerable)value).Cast<object>().ToList();
		}

		private static T ConvertTo<T>(object value)
		{
			if (value == null)
			{
				return default(T);
			}
			if (value is T)
			{
				return (T)value;
			}
			if (typeof(T) == typeof(string))
			{
				return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		private static bool IsSingleKey(string expression, out string key)
		{
			var parts = Split(expression);
			key = parts.Count == 1 && parts[0].IsKey ? parts[0].Text : null;
			return key != null;
		}

		private static List<Part> Split(string expression)
		{
			var parts = new List<Part>();
			int position = 0;
			while (position < expression.Length)
			{
				int open = expression.IndexOf('{', position);
				int close = open >= 0 ? expression.IndexOf('}', open) : -1;
				if (open < 0 || close < 0)
				{
					parts.Add(new Part(expression.Substring(position), false));
					break;
				}
				if (open > position)
				{
					parts.Add(new Part(expression.Substring(position, open - position), false));
				}
				parts.Add(new Part(expression.Substring(open + 1, close - open - 1), true));
				position = close + 1;
			}
			return parts;
		}

		private struct Part
		{
			public Part(string text, bool isKey)
			{
				Text = text;
				IsKey = isKey;
			}

			public readonly string Text;
			public readonly bool IsKey;
		}
	}
}
