/*
 * Ties app lifecycle events to game services. The constructor stores its dependencies and
 * immediately applies the configured reload-after-pause time; Update runs the stage manager and
 * debug display each frame and then pushes queued requests, while GamePaused and GameResumed log
 * the change, forward it to PauseResumeController and broadcast the matching event.
 */
using System;
using BrivaRix.Common.Managers;
using BrivaRix.Common.Stages;
using Core;
using ApiCommunication.Network;
using Evtero;
using Slots.Common;
using Slots.Common.Config;
using Slots.Common.Events;
using Slots.Common.Network;
using Slots.Common.Utils;
using XLog;

namespace BrivaRix.Common
{
	internal class LifecycleManager
	{
		private static readonly Logger Log = LogManager.Default.GetLogger(typeof(LifecycleManager).Name);

		private readonly DeviceSpaceController _deviceSpaceController;
		private readonly INetworkConnectionManager _connMgr;
		private readonly IDebugDisplay _debugDisplay;
		private readonly IStageManager _stageManager;
		private readonly RequestManager _requestMgr;
		private readonly IEventAggregator _eventAggregator;
		private readonly PauseResumeController _pauseResumeController;
		private readonly DynamicConfig _dynamicConfig;

		public LifecycleManager(
			DeviceSpaceController deviceSpaceController,
			INetworkConnectionManager connMgr,
			IDebugDisplay debugDisplay,
			IStageManager stageManager,
			RequestManager requestMgr,
			IEventAggregator eventAggregator,
			PauseResumeController pauseResumeController,
			DynamicConfig dynamicConfig
			)
		{
			_deviceSpaceController = deviceSpaceController;
			_connMgr = connMgr;
			_debugDisplay = debugDisplay;
			_stageManager = stageManager;
			_requestMgr = requestMgr;
			_eventAggregator = eventAggregator;
			_pauseResumeController = pauseResumeController;
			_dynamicConfig = dynamicConfig;

			Initialize();
		}

		/// <summary>
		/// If the config value is missing or not an integer, the controller's 15-minute default
		/// is kept.
		/// </summary>
		private void Initialize()
		{
			int seconds;
			// The value is read as seconds, so "600" sets a reload after 10 minutes of pause.
			if (int.TryParse(_dynamicConfig.GetValueAsString("other:ReloadAfterPauseTime"), out seconds))
				_pauseResumeController.Initialize(TimeSpan.FromSeconds(seconds));
		}

		internal void Update(GameTime time)
		{
			_stageManager.Update(time);
			_debugDisplay.Update(time);
			// Requests are flushed every frame, after the stages and debug display update.
			_requestMgr.ForceMakeRequests();
		}

		public void GamePaused()
		{
			Log.Info("App paused");

			// The pause time is recorded before the event goes out.
			_pauseResumeController.GamePaused();
			_eventAggregator.SendMessageAsync<GamePausedEvent>();
		}

		public void GameResumed()
		{
			Log.Info("App resumed");

			// Free space and connectivity are checked before PauseResumeController decides on a
			// reload and before GameResumedEvent is sent.
			_deviceSpaceController.EnsureDeviceHasEnoughFreeSpace();
			_connMgr.CheckConnection();
			_pauseResumeController.GameResumed();
			_eventAggregator.SendMessageAsync<GameResumedEvent>();
		}
	}
}
