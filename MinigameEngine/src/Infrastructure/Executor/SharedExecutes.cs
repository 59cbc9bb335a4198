using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Infrastructure.Executor.OnceExecute;

namespace MinigameEngine.Infrastructure.Executor
{
	/// <summary>
	/// Sound executors kept across rounds, by shared area and sound name, so a sound stream is
	/// opened once and reused.
	/// </summary>
	public class SharedExecutes : IDisposable
	{
		private static readonly SharedExecutes SharedInstance = new SharedExecutes();

		private readonly Dictionary<Tuple<string, string>, StreamSoundExecute> _executes = new Dictionary<Tuple<string, string>, StreamSoundExecute>();

		public static SharedExecutes Instance
		{
			get { return SharedInstance; }
		}

		/// <summary>
		/// The executor kept for the area and sound; null when there is none.
		/// </summary>
		public IOnceExecute Pop(string sharedArea, string soundName)
		{
			StreamSoundExecute execute;
			return _executes.TryGetValue(Tuple.Create(sharedArea, soundName), out execute) ? execute : null;
		}

		public void Push(string sharedArea, string soundName, StreamSoundExecute execute)
		{
			var key = Tuple.Create(sharedArea, soundName);
			StreamSoundExecute old;
			if (_executes.TryGetValue(key, out old) && old != execute)
			{
				old.Release();
			}
			_executes[key] = execute;
		}

		/// <summary>
		/// Releases the executors of every area but the given one.
		/// </summary>
		public void ClearUnused(string sharedArea)
		{
			foreach (var key in _executes.Keys.Where(x => x.Item1 != sharedArea).ToList())
			{
				_executes[key].Release();
				_executes.Remove(key);
			}
		}

		public void Dispose()
		{
			foreach (var execute in _executes.Values)
			{
				execute.Release();
			}
			_executes.Clear();
		}
	}
}
