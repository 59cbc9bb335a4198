using System;
using Evtero.Scene;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Interface
{
	/// <summary>
	/// One round of a mini-game: a scene that runs a script step for each message it gets.
	/// </summary>
	public interface IRound : IDisposable
	{
		event EventHandler OnEnded;
		event EventHandler<IGameMessage> OnFihished;
		event EventHandler<IGameMessage> OnSendMessage;

		RoundType Type { get; }
		string SceneFile { get; }
		SceneObject Scene { get; }
		bool IsStarted { get; }

		void Load(SceneObject roundScene, IRoundMessage message);
		void Unload();
		void Start();
		void Stop(bool b);
		void ProceedMessage(IRoundMessage message);
		void PlayStartAnimation(IRoundMessage message);
		void PlayFinishAnimation(IRoundMessage message);
		SelectionInfo GetSelectionInfo();
	}
}
