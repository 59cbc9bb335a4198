using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Scene;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Executor;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Core
{
	/// <summary>
	/// Runs a mini-game's configured rounds. Messages are handled one at a time: a round message
	/// runs its step in the current round and the next message waits until that step is done; a
	/// next-round message moves to another round. A pick in a Background round is reported as a
	/// user selection; a touch that finishes the last round ends the game.
	/// </summary>
	public class MiniGameEngine : EventBaseEntity, IMiniGame
	{
		/// <summary>
		/// Popups draw at this order, the dim layer one below, over every background round.
		/// </summary>
		private const int PopupDrawOrder = 9999;

		private readonly SceneObject _rootScene;
		private readonly IResourceManager _resourceManager;
		private readonly List<Round> _rounds = new List<Round>();
		private readonly Queue<IMessageCore> _messages = new Queue<IMessageCore>();
		private IFadeElement _fadeElement;
		private IRoundMessage _lastMessage;
		private bool _isBusy;
		private bool _isStopped;
		private bool _wasStarted;

		public MiniGameEngine(SceneObject rootScene,
			MiniGameConfiguration configuration,
			IFadeElement fadeElement,
			ICommonService service,
			IResourceManager resourceManager)
		{
			_rootScene = rootScene;
			_fadeElement = fadeElement;
			_resourceManager = resourceManager;
			foreach (var roundConfiguration in configuration.Rounds)
			{
				_rounds.Add(new Round(roundConfiguration, service, resourceManager));
			}
		}

		public event EventHandler<SelectionEventArgs> OnUserSelection;
		public event EventHandler<IGameMessage> OnGameEnded;
		public event EventHandler<RoundReadyEventArgs> OnRoundReady;
		public event EventHandler OnRoundLoaded;

		public IRound CurrentRound { get; private set; }

		public int CurrentRoundIndex { get; private set; }

		public int LastRoundIndex
		{
			get { return _rounds.Count - 1; }
		}

		public bool IsBusy
		{
			get { return _isBusy || _messages.Count > 0; }
		}

		/// <summary>
		/// Loads the start round (its init step runs) without starting it.
		/// </summary>
		public void LoadRound(INextRoundMessage initMessage)
		{
			SwitchRound(initMessage, false);
		}

		/// <summary>
		/// Plays the start round's start step, then replays the given messages in order. A restored
		/// game leaves the round's input off: its game starts the round once the replay is done.
		/// </summary>
		public void Start(INextRoundMessage initMessage, IEnumerable<IMessageCore> messages = null)
		{
			if (CurrentRound == null)
			{
				return;
			}

			if (initMessage.PlayStartAnimation)
			{
				CurrentRound.PlayStartAnimation(initMessage.RoundMessage);
			}
			if (!initMessage.IsRestore)
			{
				CurrentRound.Start();
			}
			if (messages != null)
			{
				foreach (var message in messages)
				{
					ProceedMessage(message);
				}
			}
		}

		/// <summary>
		/// A message that comes while another is handled waits its turn, unless forse is set.
		/// </summary>
		public void ProceedMessage(IMessageCore message, bool forse = false)
		{
			if (message == null)
			{
				return;
			}

			if (IsBusy && !forse)
			{
				_messages.Enqueue(message);
				return;
			}

			Handle(message);
		}

		public SelectionInfo GetSelectionInfo(int i)
		{
			if (i >= _rounds.Count)
			{
				throw new ArgumentException("There are not avaiable round.");
			}
			return _rounds[i].GetSelectionInfo();
		}

		public void Pause(bool pause)
		{
			var round = CurrentRound as Round;
			if (round == null)
			{
				return;
			}

			if (pause)
			{
				_wasStarted = round.IsStarted;
				round.Pause();
			}
			else if (_wasStarted && !_isStopped)
			{
				round.Start();
			}
		}

		/// <summary>
		/// No more picks: the current round's input goes off and stays off; the next round loaded
		/// takes input again.
		/// </summary>
		public void Stop()
		{
			_isStopped = true;
			var round = CurrentRound as Round;
			if (round != null)
			{
				round.Pause();
			}
		}

		public void Dispose()
		{
			_messages.Clear();
			SharedExecutes.Instance.Dispose();
			foreach (var round in _rounds)
			{
				Unsubscribe(round);
				round.OnEnded -= OnRoundEnded;
				if (round.Scene != null && _rootScene.Components.All.Contains(round.Scene))
				{
					_rootScene.RemoveChild(round.Scene, ComponentRemoveMode.Delete);
				}
				round.Dispose();
			}
			_rounds.Clear();
			CurrentRound = null;

			if (_fadeElement != null)
			{
				_fadeElement.Dispose();
				_fadeElement = null;
			}
		}

		private void Handle(IMessageCore message)
		{
			var nextRound = message as INextRoundMessage;
			if (nextRound != null)
			{
				SwitchRound(nextRound, true);
				ProceedNext();
				return;
			}

			var roundMessage = message as IRoundMessage;
			if (roundMessage != null && CurrentRound != null)
			{
				_isBusy = true;
				_lastMessage = roundMessage;
				CurrentRound.ProceedMessage(roundMessage);
			}
		}

		private void ProceedNext()
		{
			if (!_isBusy && _messages.Count > 0)
			{
				Handle(_messages.Dequeue());
			}
		}

		/// <summary>
		/// The new round's scene is added before the old round's finish step plays, so the two
		/// overlap; the old scene goes when that step ends.
		/// </summary>
		private void SwitchRound(INextRoundMessage message, bool start)
		{
			var index = message.RoundIndex;
			if (index < 0 || index >= _rounds.Count)
			{
				throw new ArgumentException("There are not avaiable round.");
			}

			var previous = CurrentRound as Round;
			var round = _rounds[index];
			if (previous != null)
			{
				Unsubscribe(previous);
			}

			if (previous != round)
			{
				LoadScene(round, index, message.RoundMessage);
			}
			CurrentRound = round;
			CurrentRoundIndex = index;
			if (previous != null && previous != round)
			{
				previous.Pause();
				if (message.PlayFinishAnimation)
				{
					previous.PlayFinishAnimation(message.RoundMessage);
				}
				else
				{
					RemoveRound(previous);
				}
			}

			// A step still running in the round left reports to nobody now.
			_isBusy = false;
			Subscribe(round);
			_isStopped = false;
			RaiseEvent(OnRoundLoaded, EventArgs.Empty);

			if (start)
			{
				if (message.PlayStartAnimation)
				{
					round.PlayStartAnimation(message.RoundMessage);
				}
				if (!message.IsRestore)
				{
					round.Start();
				}
			}
		}

		/// <summary>
		/// Rounds of one scene file share the scene object; background rounds stack with earlier
		/// rounds on top, other rounds draw over them (popups on a dim layer).
		/// </summary>
		private void LoadScene(Round round, int index, IRoundMessage message)
		{
			var previous = CurrentRound as Round;
			var scene = previous != null && previous.Scene != null
						&& string.Equals(previous.SceneFile, round.SceneFile, StringComparison.OrdinalIgnoreCase)
				? previous.Scene
				: _resourceManager.LoadScene(round.SceneFile, "root");

			scene.DrawOrder = round.Type == RoundType.Background ? _rounds.Count - index : PopupDrawOrder;
			round.Load(scene, message);
			round.OnEnded += OnRoundEnded;
			if (round.Type == RoundType.Popup && _fadeElement != null
				&& !_rootScene.Components.All.Contains(_fadeElement.SceneElement))
			{
				_fadeElement.DrawOrder = PopupDrawOrder - 1;
				_rootScene.AddChild(_fadeElement.SceneElement);
			}
			if (!_rootScene.Components.All.Contains(scene))
			{
				_rootScene.AddChild(scene);
			}
		}

		/// <summary>
		/// Takes the round's scene away unless the current round still shows it.
		/// </summary>
		private void RemoveRound(Round round)
		{
			round.OnEnded -= OnRoundEnded;
			var scene = round.Scene;
			round.Unload();
			if (round.Type == RoundType.Popup && _fadeElement != null
				&& _rootScene.Components.All.Contains(_fadeElement.SceneElement))
			{
				_rootScene.RemoveChild(_fadeElement.SceneElement, ComponentRemoveMode.Delete);
			}
			if (scene != null && (CurrentRound == null || CurrentRound.Scene != scene)
				&& _rootScene.Components.All.Contains(scene))
			{
				_rootScene.RemoveChild(scene);
				_resourceManager.Clear(scene);
			}
		}

		private void Subscribe(IRound round)
		{
			round.OnFihished += OnRoundFihished;
			round.OnSendMessage += OnRoundSendMessage;
		}

		private void Unsubscribe(IRound round)
		{
			round.OnFihished -= OnRoundFihished;
			round.OnSendMessage -= OnRoundSendMessage;
		}

		private void OnRoundSendMessage(object sender, IGameMessage e)
		{
			if (!_isStopped)
			{
				RaiseEvent(OnUserSelection, e.SelectionArgs);
			}
		}

		/// <summary>
		/// A finished step makes the round ready (and starts its input when picks remain), then
		/// the next waiting message runs. A touch that finishes a round moves to the next round,
		/// or ends the game in the last one.
		/// </summary>
		private void OnRoundFihished(object sender, IGameMessage gameMessage)
		{
			if (gameMessage.RoundMessage == null)
			{
				if (CurrentRoundIndex >= LastRoundIndex)
				{
					RaiseEvent(OnGameEnded, new GameMessage { IsShare = gameMessage.IsShare, RoundMessage = _lastMessage });
					CurrentRound.PlayFinishAnimation(_lastMessage);
				}
				else
				{
					ProceedMessage(new NextRoundMessage(CurrentRoundIndex + 1, new RoundMessage()), true);
				}
				return;
			}

			_isBusy = false;
			RaiseEvent(OnRoundReady, new RoundReadyEventArgs(CurrentRoundIndex, gameMessage.RoundMessage));
			if (!_isStopped && !CurrentRound.IsStarted && gameMessage.RoundMessage.Picks > 0
				&& !gameMessage.RoundMessage.IsRestore)
			{
				CurrentRound.Start();
			}
			ProceedNext();
		}

		private void OnRoundEnded(object sender, EventArgs e)
		{
			var round = sender as Round;
			if (round != null && round != CurrentRound)
			{
				RemoveRound(round);
			}
		}
	}
}
