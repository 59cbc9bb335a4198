using System.Collections.Generic;
using Evtero;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Sets one property on every listed component; it takes no time, so it is done at once and a
	/// step may always wait for it.
	/// </summary>
	public class PropertyChangeOnceExecute : BaseOnceExecute
	{
		private readonly List<ReflectComponent> _targets;
		private readonly object _value;
		private readonly string _propertyName;

		public PropertyChangeOnceExecute(List<ReflectComponent> targets, object value, string propertyName)
			: base(true)
		{
			_targets = targets;
			_value = value;
			_propertyName = propertyName;
		}

		public override void Start()
		{
			foreach (var target in _targets)
			{
				target.PropertyMap.GetPropertyHolder(_propertyName).SetObject(target, _value);
			}
			RaiseDoneEvent();
		}

		public override void Dispose()
		{
		}
	}
}
