using System;
using System.Collections.Generic;
using System.Globalization;
using Evtero.Actions;
using Evtero.Scene;

namespace MinigameEngine.Infrastructure.Executor.CustomAction
{
	/// <summary>
	/// Counts a whole number up (or down) on text labels over the duration. Without a start value
	/// the count starts from the number the first label shows when the action begins.
	/// </summary>
	public class CounterDigitAction : InterpolateAction<long>
	{
		private readonly List<BaseTextLabel> _labels;
		private readonly bool _hasStartValue;

		public CounterDigitAction(List<BaseTextLabel> labels, long endValue, float duration)
		{
			_labels = labels;
			EndValue = endValue;
			Duration = duration;
			InterpolateFunction = (a, b, t) => a + (long)Math.Round((b - a) * (double)t);
		}

		public CounterDigitAction(List<BaseTextLabel> labels, long strartValue, long endValue, float duration)
			: this(labels, endValue, duration)
		{
			StartValue = strartValue;
			_hasStartValue = true;
		}

		public override void Begin()
		{
			if (!_hasStartValue)
			{
				long shown;
				StartValue = _labels.Count > 0 && long.TryParse(_labels[0].Text, NumberStyles.Number, CultureInfo.InvariantCulture, out shown) ? shown : 0;
			}
			base.Begin();
		}

		protected override void OnValueChange(long value)
		{
			string text = value.ToString(CultureInfo.InvariantCulture);
			foreach (var label in _labels)
			{
				label.Text = text;
			}
			base.OnValueChange(value);
		}
	}
}
