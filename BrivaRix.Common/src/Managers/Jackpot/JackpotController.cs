/*
 * Keeps jackpot data current and decides whether the jackpot eligibility screen can be shown for a
 * machine. A cycled GameTimer calls UpdateJackpots at each interval, and Initialize and Resume
 * call it at once. Each refresh fetches jackpots only while the Jackpot feature is on. It loads
 * the result into the shared JackpotDataProvider, which the ticker controller also reads, and then
 * raises JackpotUpdated; the result is null when the feature is off or the request fails.
 * TryToShowEligibility combines that data with plugin and feature checks to pick the eligibility
 * sub-stage, an assets-downloading popup or a zero-bet result.
 */
using System;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Screens.Popups;
using BrivaRix.Common.Stages;
using BrivaRix.Common.Stages.Jackpot;
using Evtero;
using Slots.Common;
using Slots.Common.API;
using Slots.Common.API.Model.Jackpot;

namespace BrivaRix.Common.Managers.Jackpot
{
	public class JackpotController : IDisposable
	{
		/// <summary>
		/// Interval for the cycled GameTimer, so refreshes repeat until Dispose detaches the
		/// handler.
		/// </summary>
		private const float JACKPOT_UPDATE_INTERVAL = 30000f;

		/// <summary>
		/// Server error codes; each Is...Error method below only tests equality with one of them.
		/// </summary>
		private const long JACKPOT_TURNED_OFF_ERROR = 36003;
		private const long MINI_GAME_NOT_FOUND_ERROR = 36004;
		private const long MINI_GAME_VERSION_CONFLICT_ERROR = 36006;

		/// <summary>
		/// Created at field initialisation, before the constructor body runs, so the ticker
		/// controller built there receives this same instance.
		/// </summary>
		private JackpotDataProvider _jackpotDataProvider = new JackpotDataProvider();
		private readonly IFeaturesChecker _featureChecker;
		private readonly IStageManager _stageManager;
		private readonly JackpotApi _jackpotApi;
		private readonly GameTimer _updateJackpotTimer;
		private readonly IPluginsManager _pluginsManager;
		private readonly IStageFactory _stageFactory;
		private readonly RequestFacade _requestFacade;
		private readonly DownloadAssetsController _downloadAssetsController;

		/// <summary>
		/// Name of the downloaded asset archive whose local validity decides IsAssetsReady.
		/// </summary>
		public readonly string FEATURE_FILE_NAME = "jackpot.zip";

		public event Action JackpotUpdated;

		public JackpotDataProvider JackpotDataProvider
		{
			get { return _jackpotDataProvider; }
		}

		private readonly IScreenFactory _screenFactory;
		private JackpotTickerController _jackpotTickerController;

		public JackpotTickerController JackpotTickerController
		{
			get { return _jackpotTickerController; }
		}

		public JackpotController(JackpotApi jackpotApi,
			IStageFactory stageFactory,
			IStageManager stageManager,
			IPluginsManager pluginsManager,
			IFramePulse framePulse,
			IFeaturesChecker featureChecker,
			RequestFacade requestFacade,
			DownloadAssetsController downloadAssetsController,
			IScreenFactory screenFactory)
		{
			_featureChecker = featureChecker;
			_stageManager = stageManager;
			_jackpotApi = jackpotApi;

			_updateJackpotTimer = new GameTimer(JACKPOT_UPDATE_INTERVAL, framePulse, GameTimer.TimerMode.Cycled);
			_updateJackpotTimer.Elapsed += UpdateJackpots;

			_pluginsManager = pluginsManager;
			_stageFactory = stageFactory;
			_requestFacade = requestFacade;
			_screenFactory = screenFactory;

			_downloadAssetsController = downloadAssetsController;
			_jackpotTickerController = new JackpotTickerController(JackpotDataProvider, framePulse);
		}

		public void Initialize()
		{
			UpdateJackpots();
		}

		public bool JackpotIsTurnedOffError(long errorCode)
		{
			return errorCode == JACKPOT_TURNED_OFF_ERROR;
		}

		public bool IsMiniGameNotFoundError(long errorCode)
		{
			return errorCode == MINI_GAME_NOT_FOUND_ERROR;
		}

		public bool IsMiniGameVersionConflictError(long errorCode)
		{
			return errorCode == MINI_GAME_VERSION_CONFLICT_ERROR;
		}

		private async void UpdateJackpots()
		{
			// Data is loaded before the event fires so subscribers read the new values; a null
			// from a disabled feature or a failed request is passed on as is.
			JackpotDataProvider.Initialize(await GetJackpotsData());
			JackpotUpdated.SafeInvoke();
		}

		private async System.Threading.Tasks.Task<JackpotsDto> GetJackpotsData()
		{
			try
			{
				if (IsFeatureEnabled())
				{
					return await _jackpotApi.GetJackpots();
				}

				return null;
			}
			catch
			{
				return null;
			}
		}

		public bool FeatureEnabledAndReady()
		{
			return IsFeatureEnabled() && IsAssetsReady();
		}

		public bool IsAssetsReady()
		{
			return _downloadAssetsController.IsLocalFileValid(FEATURE_FILE_NAME);
		}

		public bool IsFeatureEnabled()
		{
			return _featureChecker.IsEnabled(FeatureType.Jackpot);
		}

		public bool IsEligibilityEnabled()
		{
			return _featureChecker.IsEnabled(FeatureType.JackpotEligibility);
		}

		public void Resume()
		{
			UpdateJackpots();
		}

		/// <summary>
		/// Re-raises JackpotUpdated with the current data, without fetching.
		/// </summary>
		public void UpdateJackpotStickers()
		{
			if (JackpotUpdated != null)
			{
				JackpotUpdated();
			}
		}

		public async System.Threading.Tasks.Task<EligibilityStageResult> TryToShowEligibility(int machineId, int level)
		{
			var machineInfo = _pluginsManager.GetGameInfo(machineId);

			// Conditions short-circuit in order; if any fails, no screen is shown and a zero-bet
			// result is returned.
			if (IsFeatureEnabled() //J20-3638
				&& JackpotDataProvider.IsMachineWithJackpot(machineId)
				&& !_pluginsManager.IsLocked(machineInfo)
				&& !machineInfo.upcomming
				&& IsEligibilityEnabled())
			{
				//J20-3636 - it should be shown regardless version of the game
				
				if (IsAssetsReady())
				{
					return await ShowEligibilityPopup(machineId, level);
				}

				// Callers get null from this path, which differs from the zero-bet result given
				// when eligibility does not apply.
				return await ShowAssetsNotReadyPopup();
			}

			return new EligibilityStageResult(bet: 0);
		}

		private async System.Threading.Tasks.Task<EligibilityStageResult> ShowEligibilityPopup(int machineId, int level)
		{
			var eligibilityScreen = _stageFactory.EligibilitySubStage();
			return await _stageManager.CurrentStage.ShowSubStage<EligibilityStageParams, EligibilityStageResult>(
				eligibilityScreen, new EligibilityStageParams(machineId, level));
		}

		private async System.Threading.Tasks.Task<EligibilityStageResult> ShowAssetsNotReadyPopup()
		{
			var popup = await _screenFactory.GetGenericPopup();
			popup.WithButtons("Ok");
			popup.WithTitle("IT'S ON THE WAY!");
			popup.WithText("Your game is downloading additional assets.", "Meanwhile, have fun playing other available games.");

			await _stageManager.CurrentStage.Screen.ShowNormal(popup);
			return null;
		}

		public void Dispose()
		{
			// Detaching the handler stops timer ticks from triggering refreshes.
			_updateJackpotTimer.Elapsed -= UpdateJackpots;
		}
	}
}
