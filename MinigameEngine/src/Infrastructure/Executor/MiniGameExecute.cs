using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evtero;
using Evtero.Scene;
using MinigameEngine.Infrastructure.Executor.Container;
using MinigameEngine.Infrastructure.Executor.OnceExecute;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Executor
{
	/// <summary>
	/// Runs the named step lists of an execute section (stateMachineExecutor.xml, or a round's
	/// section of config.xml):
	/// &lt;linkedState Name="Win"&gt;&lt;paralleldata&gt;&lt;data type="ComponentAction" .../&gt;...
	/// Each paralleldata is one step; its entries start together and the next step begins when
	/// the step's initial executors are done. The first entry of a step is the initial one.
	/// </summary>
	public class MiniGameExecute : IDisposable
	{
		private const string LinkedStateElement = "linkedState";
		private const string NameAttribute = "Name";
		private const string DataElement = "data";
		private const string TypeAttribute = "type";

		private readonly Dictionary<string, List<List<IExecuteContainer>>> _data = new Dictionary<string, List<List<IExecuteContainer>>>();

		private readonly List<IOnceExecute> _current = new List<IOnceExecute>();
		private readonly HashSet<IOnceExecute> _pending = new HashSet<IOnceExecute>();
		private SceneObject _scene;
		private IRoundMessage _message;
		private string _method;
		private int _stepIndex;
		private bool _starting;
		private int _run;

		static MiniGameExecute()
		{
			IsSoundEnabled = true;
		}

		public MiniGameExecute(Stream stream)
		{
			using (var xml = Xml.Load(stream))
			{
				Load(xml.Root);
			}
		}

		public MiniGameExecute(XmlNode executeSection)
		{
			Load(executeSection);
		}

		public static bool IsSoundEnabled { get; set; }

		public event EventHandler<ExecuteArgs> OnExecuteEnded;

		/// <summary>
		/// Starts the step list of that name; a run still going is dropped first. False when there
		/// is no such list or no scene.
		/// </summary>
		public bool Execute(SceneObject scene, string method, IRoundMessage message)
		{
			CleanUp(false);
			if (scene == null || method == null || !_data.ContainsKey(method))
			{
				return false;
			}

			_scene = scene;
			_message = message;
			_method = method;
			_stepIndex = 0;
			RunStep(++_run);
			return true;
		}

		/// <summary>
		/// Disposes the executors of the last run; with raiseEnded a run still going reports its end.
		/// </summary>
		public void CleanUp(bool raiseEnded)
		{
			bool running = _method != null;
			foreach (var executor in _current)
			{
				executor.Done -= OnExecutorDone;
				executor.Dispose();
			}
			_current.Clear();
			_pending.Clear();
			_run++;

			string method = _method;
			_method = null;
			_scene = null;
			_message = null;
			if (raiseEnded && running)
			{
				RaiseEnded(method);
			}
		}

		public void Dispose()
		{
			CleanUp(false);
			_data.Clear();
		}

		private void Load(XmlNode root)
		{
			foreach (XmlNode linkedState in root.Elements(LinkedStateElement))
			{
				var steps = new List<List<IExecuteContainer>>();
				foreach (XmlNode parallel in linkedState.Elements())
				{
					var step = new List<IExecuteContainer>();
					foreach (XmlNode data in parallel.Elements(DataElement))
					{
						string type = data.Attribute(TypeAttribute);
						var container = ExecuteFactory.CreateContainer(string.IsNullOrEmpty(type) ? ExecuteType.ComponentAction : (ExecuteType)Enum.Parse(typeof(ExecuteType), type));
						container.Load(data);
						step.Add(container);
					}
					if (step.Any())
					{
						step[0].IsInitial = true;
						steps.Add(step);
					}
				}
				_data[linkedState.Attribute(NameAttribute)] = steps;
			}
		}

		private void RunStep(int run)
		{
			if (run != _run)
			{
				return;
			}

			var steps = _data[_method];
			if (_stepIndex >= steps.Count)
			{
				string method = _method;
				_method = null;
				RaiseEnded(method);
				return;
			}

			// Executors are built when their step begins, so they see what earlier steps set.
			var executors = steps[_stepIndex].SelectMany(x => x.GetExecutor(_scene, _message, null)).ToList();
			_current.AddRange(executors);
			foreach (var executor in executors.Where(x => x.IsInitial))
			{
				_pending.Add(executor);
				executor.Done += OnExecutorDone;
			}

			_starting = true;
			foreach (var executor in executors)
			{
				executor.Start();
				if (run != _run)
				{
					_starting = false;
					return;
				}
			}
			_starting = false;
			NextStepIfDone(run);
		}

		private void OnExecutorDone(object sender, EventArgs e)
		{
			var executor = (IOnceExecute)sender;
			executor.Done -= OnExecutorDone;
			_pending.Remove(executor);
			if (!_starting)
			{
				NextStepIfDone(_run);
			}
		}

		private void NextStepIfDone(int run)
		{
			if (_pending.Count > 0 || run != _run)
			{
				return;
			}
			_stepIndex++;
			RunStep(run);
		}

		private void RaiseEnded(string method)
		{
			var handler = OnExecuteEnded;
			if (handler != null)
			{
				handler(this, new ExecuteArgs(method));
			}
		}
	}
}
