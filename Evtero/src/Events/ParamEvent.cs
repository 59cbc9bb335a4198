/*
 * Event carrying one typed value; an Int32 value 5 prints as ParamEvent<Int32>(5).
 */
namespace Evtero.Events
{
	public class ParamEvent<T> : Event
	{
		public ParamEvent(T param)
		{
			Param = param;
		}

		public T Param { get; private set; }

		public override string ToString()
		{
			return string.Format("ParamEvent<{0}>({1})", typeof(T).Name, Param);
		}
	}
}
