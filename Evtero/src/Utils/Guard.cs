/*
 * Classifies the calling thread by comparing its managed thread ID with those of the main and game
 * thread environments stored by Initialize, and routes thread and condition checks, each with a
 * message, through the private Assert. Initialize must run before GetThreadType or EnsureThread,
 * because both read ManagedThreadID from the stored environments.
 */
using System;

namespace Evtero.Src.Utils
{
	public class Guard
	{
		public enum ThreadType
		{
			Main,
			Game,
			Background
		}

		private static IThreadEnvironment _mainThreadEnv;

		private static IThreadEnvironment _gameThreadEnv;

		public static ThreadType GetThreadType()
		{
			int currentManagedThreadId = Environment.CurrentManagedThreadId;
			// Game is tested first, so after the single-argument Initialize, where both fields
			// hold the same environment, that thread reports Game, never Main.
			if (currentManagedThreadId == _gameThreadEnv.ManagedThreadID)
			{
				return ThreadType.Game;
			}
			if (currentManagedThreadId == _mainThreadEnv.ManagedThreadID)
			{
				return ThreadType.Main;
			}
			return ThreadType.Background;
		}

		public static void EnsureThread(ThreadType threadType, string additionalMessage = "")
		{
			int currentManagedThreadId = Environment.CurrentManagedThreadId;
			switch (threadType)
			{
			case ThreadType.Game:
				Assert(_gameThreadEnv.ManagedThreadID == currentManagedThreadId, "Method should be called on Game thread: " + additionalMessage);
				break;
			case ThreadType.Main:
				Assert(_mainThreadEnv.ManagedThreadID == currentManagedThreadId, "Method should be called on Main thread: " + additionalMessage);
				break;
			case ThreadType.Background:
				// Background means any thread matching neither stored ID, so thread-pool and
				// worker threads all qualify.
				Assert(currentManagedThreadId != _mainThreadEnv.ManagedThreadID && currentManagedThreadId != _gameThreadEnv.ManagedThreadID, "Method should be called on Background thread: " + additionalMessage);
				break;
			}
		}

		public static void Initialize(IThreadEnvironment mainThreadEnv, IThreadEnvironment gameThreadEnv)
		{
			_mainThreadEnv = mainThreadEnv;
			_gameThreadEnv = gameThreadEnv;
		}

		public static void Initialize(IThreadEnvironment gameThreadEnv)
		{
			_mainThreadEnv = (_gameThreadEnv = gameThreadEnv);
		}

		public static void IsFalse(bool flag, string message = null)
		{
			Assert(!flag, message);
		}

		public static void IsTrue(bool flag, string message = null)
		{
			Assert(flag, message);
		}

		public static void Fail(string msg)
		{
			Assert(false, msg);
		}

		private static void Assert(bool flag, string msg = null)
		{
		}
	}
}
