/*
 * Reloads the game on resume when the pause lasted longer than a threshold, 15 minutes unless
 * Initialize sets another.
 */
using System;
using BrivaRix.Common.Stages;

namespace BrivaRix.Common
{
	public class PauseResumeController
	{
		private readonly IStageManager _stageManager;

		private DateTime _lastTimeGamePaused;
		private TimeSpan _reloadTimeAfterPause = TimeSpan.FromMinutes(15);

		public PauseResumeController(IStageManager stageManager)
		{
			_stageManager = stageManager;
		}

		public void Initialize(TimeSpan reloadTimeAfterPause)
		{
			_reloadTimeAfterPause = reloadTimeAfterPause;
		}

		public void GamePaused()
		{
			_lastTimeGamePaused = DateTime.Now;
		}

		public void GameResumed()
		{
			//if game was paused longer than the reload time, reload the app
			if (_lastTimeGamePaused != DateTime.MinValue && DateTime.Now - _lastTimeGamePaused > _reloadTimeAfterPause)
			{
				_stageManager.ReloadGame();
			}

			// Clearing the stamp means a resume without a prior pause never reloads; e.g. paused
			// 10:00, resumed 10:20 reloads.
			_lastTimeGamePaused = DateTime.MinValue;
		}
	}
}
