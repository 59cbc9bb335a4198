using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene;
using MinigameEngine.Core.Components;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core
{
	/// <summary>
	/// One configured round of MiniGameEngine: it binds to a scene, builds its touch components and
	/// runs the script step named by each message's result.
	/// </summary>
	public class Round : EventBaseEntity, IRound
	{
		private const string InitExecuteMethodName = "InitRound";
		private const string StartExecuteMethodName = "StartAnimation";
		private const string FinishExecuteMethodName = "FinishAnimation";

		private readonly RoundConfiguration _configuration;
		private readonly ICommonService _commonService;
		private readonly IResourceManager _resourceManager;
		private List<IRoundComponent> _components = new List<IRoundComponent>();
		private IButtonsComponent _buttonsComponent;
		private MiniGameExecute _executer;
		private IRoundMessage _roundMessage;

		public Round(RoundConfiguration configuration, ICommonService service, IResourceManager resourceManager)
		{
			_configuration = configuration;
			_commonService = service;
			_resourceManager = resourceManager;
			if (configuration.ExecuteSection != null)
			{
				_executer = new MiniGameExecute(configuration.ExecuteSection);
				_executer.OnExecuteEnded += OnExecuteEnded;
			}
		}

		public event EventHandler OnEnded;
		public event EventHandler<IGameMessage> OnFihished;
		public event EventHandler<IGameMessage> OnSendMessage;

		public RoundType Type
		{
			get { return _configuration.Type; }
		}

		public string SceneFile
		{
			get { return _configuration.Scene; }
		}

		public SceneObject Scene { get; private set; }

		public bool IsStarted { get; private set; }

		/// <summary>
		/// The init step runs before the components exist; they are built disabled.
		/// </summary>
		public void Load(SceneObject roundScene, IRoundMessage message)
		{
			Scene = roundScene;
			CenterScene(roundScene);
			Execute(InitExecuteMethodName, message);

			_components = new List<IRoundComponent>();
			foreach (var configuration in _configuration.Components)
			{
				_components.Add(new TouchableFactory(roundScene, _resourceManager).Create(configuration));
			}
			_buttonsComponent = _components.OfType<IButtonsComponent>().FirstOrDefault();
			if (_buttonsComponent != null)
			{
				_buttonsComponent.OnTouch += OnUserTouch;
			}
			EnableComponents(false);
		}

		public void Unload()
		{
			Stop(true);
			if (_buttonsComponent != null)
			{
				_buttonsComponent.OnTouch -= OnUserTouch;
				_buttonsComponent = null;
			}
			foreach (var component in _components)
			{
				component.Dispose();
			}
			_components.Clear();
			Scene = null;
		}

		public void Start()
		{
			EnableComponents(true);
			IsStarted = true;
		}

		public void Pause()
		{
			EnableComponents(false);
			IsStarted = false;
		}

		public void Stop(bool b)
		{
			Pause();
			if (_executer != null)
			{
				_executer.CleanUp(false);
			}
		}

		/// <summary>
		/// Runs the step of the message's result; a result with no step is finished at once.
		/// </summary>
		public void ProceedMessage(IRoundMessage message)
		{
			if (message == null)
			{
				return;
			}

			_roundMessage = message;
			if (!Execute(message.Result.ToString(), message))
			{
				RaiseEvent(OnFihished, new GameMessage { RoundMessage = message });
			}
		}

		public void PlayStartAnimation(IRoundMessage message)
		{
			_roundMessage = message;
			Execute(StartExecuteMethodName, message);
		}

		/// <summary>
		/// OnEnded follows the finish step, or comes at once when there is none.
		/// </summary>
		public void PlayFinishAnimation(IRoundMessage message)
		{
			if (!Execute(FinishExecuteMethodName, message ?? new RoundMessage()))
			{
				RaiseEvent(OnEnded, EventArgs.Empty);
			}
		}

		public SelectionInfo GetSelectionInfo()
		{
			return _buttonsComponent != null ? _buttonsComponent.GetSelectionInfo() : null;
		}

		public void Dispose()
		{
			Unload();
			if (_executer != null)
			{
				_executer.OnExecuteEnded -= OnExecuteEnded;
				_executer.Dispose();
				_executer = null;
			}
		}

		/// <summary>
		/// The init and start steps report nothing; the finish step ends the round; every other
		/// step reports the message it ran.
		/// </summary>
		private void OnExecuteEnded(object sender, ExecuteArgs e)
		{
			var method = (string)e.Element;
			if (method == InitExecuteMethodName || method == StartExecuteMethodName)
			{
				return;
			}

			if (method == FinishExecuteMethodName)
			{
				RaiseEvent(OnEnded, EventArgs.Empty);
				return;
			}

			RaiseEvent(OnFihished, new GameMessage { RoundMessage = _roundMessage });
		}

		/// <summary>
		/// A Background round hands picks to its game; in any other round a touch finishes it.
		/// </summary>
		private void OnUserTouch(object sender, SelectionEventArgs args)
		{
			if (Type == RoundType.Background)
			{
				RaiseEvent(OnSendMessage, new GameMessage { SelectionArgs = args });
				return;
			}

			var shareComponent = _components.OfType<IShareComponent>().SingleOrDefault();
			RaiseEvent(OnFihished, new GameMessage
			{
				IsShare = shareComponent != null ? shareComponent.IsShare : _roundMessage != null && _roundMessage.IsShare
			});
		}

		/// <summary>
		/// Every component sees the message before the step runs. False when no step runs.
		/// </summary>
		private bool Execute(string method, IRoundMessage message)
		{
			foreach (var component in _components)
			{
				component.ProceedMessage(message);
			}

			return _executer != null && _executer.Execute(Scene, method, message);
		}

		private void EnableComponents(bool enable)
		{
			foreach (var component in _components)
			{
				component.Enable = enable;
			}
		}

		private void CenterScene(SceneObject roundScene)
		{
			switch (_configuration.SceneAlign)
			{
				case SceneAlign.AfterCenterPosition:
					_commonService.CenterSceneFullPosition(roundScene, roundScene.Game);
					break;
				case SceneAlign.Center:
					_commonService.CenterScene(roundScene, roundScene.Game);
					break;
			}

			_commonService.FixSlotCoordinateSystemPosition(roundScene);
		}
	}
}
