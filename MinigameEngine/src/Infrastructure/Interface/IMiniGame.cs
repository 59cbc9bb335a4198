using System;
using System.Collections.Generic;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Interface
{
	/// <summary>
	/// A bonus game made of rounds: it loads rounds, passes messages to the current one and
	/// reports the user's picks and the game's end.
	/// </summary>
	public interface IMiniGame : IDisposable
	{
		event EventHandler<SelectionEventArgs> OnUserSelection;
		event EventHandler<IGameMessage> OnGameEnded;
		event EventHandler<RoundReadyEventArgs> OnRoundReady;
		event EventHandler OnRoundLoaded;

		IRound CurrentRound { get; }
		int CurrentRoundIndex { get; }
		int LastRoundIndex { get; }
		bool IsBusy { get; }

		void Start(INextRoundMessage initMessage, IEnumerable<IMessageCore> messages = null);
		void LoadRound(INextRoundMessage initMessage);
		void ProceedMessage(IMessageCore message, bool forse = false);
		SelectionInfo GetSelectionInfo(int i);
		void Pause(bool pause);
		void Stop();
	}
}
