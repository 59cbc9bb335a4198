using System;
using MinigameEngine.Infrastructure.Messaging;

namespace MinigameEngine.Infrastructure.Interface
{
	/// <summary>
	/// A part of a round built from its configuration (its buttons): it sees every message before
	/// the round's script runs and takes input only while enabled.
	/// </summary>
	public interface IRoundComponent : IDisposable
	{
		bool Enable { get; set; }

		void ProceedMessage(IRoundMessage message);
	}
}
