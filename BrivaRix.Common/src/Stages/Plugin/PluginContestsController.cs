/*
 * Drives the contest panel shown inside a game plugin. On Run it asks the contests manager for a
 * running contest for the attached game, then either tracks that contest or shows a waiting state.
 * While a contest runs, a timer requests contest info, which corrects the local countdown,
 * refreshes the panel's rank, top-player, other-contest and win-history sections, and may queue a
 * one-time welcome popup. When the countdown reaches zero the controller moves to the Ended or
 * Finished state; Finished starts a slower contest-list refresh until OnContestsUpdated finds a
 * new contest. AttachView must run before Run, because Run and the popups read the game and view
 * context it stores.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Managers.Contests;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Contests;
using BrivaRix.Common.Screens.Contests.Data;
using BrivaRix.Common.Screens.Popups.Contests;
using BrivaRix.Common.Stages.Lobby;
using Evtero;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;
using Newtonsoft.Json;
using Slots.Common;
using Slots.Common.Authentication.Flow;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.DeviceInfo;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Contests.Response;
using Slots.Common.Lobby.Model.Games;

namespace BrivaRix.Common.Stages.Plugin
{
	public class PluginContestsController : ContestsControllerBase, IContestPanelEventHandler
	{
		#region constants

		/// <summary>
		/// Passed to the list-refresh timer as its first delay and then its repeat interval.
		/// </summary>
		private const float ContestsUpdateIntervalFirst = 20000;
		private const float ContestsUpdateInterval = 60000;

		private const float RunningContestUpdateInterval = 15000;
		private const float RunningContestUpdateDelay = 1000;
		/// <summary>
		/// Compared with _ttf, so it is in milliseconds: in the last minute of a contest any forced
		/// update is honoured even without a points change.
		/// </summary>
		private const float RunningContestRedundantUpdateThreshold = 60000;

		/// <summary>
		/// Storage key for the persisted map of contest instance ids whose win has already been
		/// shared.
		/// </summary>
		private const string ContestSharedMapKey = "contest_shared";
		/// <summary>
		/// Storage key for a semicolon-separated list of welcome-popup keys already shown to users
		/// who are not registered.
		/// </summary>
		private const string WelcomePopupIsShownForSaUsersListKey = "WelcomePopupIsShownForSaUsersList";

		/// <summary>
		/// The welcome popup is only considered below this level for Registered users; other users
		/// use the lower limit below.
		/// </summary>
		private const int WelcomePopupMaxLevel = 10;
		private const int WelcomePopupForSaMaxLevel = 7;

		#endregion

		#region fields

		private static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(typeof(PluginContestsController).Name, null);

		private ContestPanel _contestPanel;
		private GameSubType _gameInfo;

		private readonly FeaturesChecker.FeaturesChecker _featuresChecker;
		private readonly ISocialService _socialService;
		private readonly IGameIconFactory _gameIconFactory;
		private readonly IKeyValueStorage _keyValueStorage;
		private readonly IDeviceInfo _deviceInfo;
		private UserAvatarLoader _userAvatarLoader;

		/// <summary>
		/// At most one of these two is set: StartContest clears the ended one, ContestEnded moves
		/// running to ended, and ContestFinished clears both.
		/// </summary>
		private ContestUserListDto _runningContest;
		private ContestUserListDto _endedContest;

		/// <summary>
		/// Non-null while an info request is in flight, so overlapping timer ticks are skipped.
		/// </summary>
		private Task<ContestInfoResponseDto> _getContestInfoTask;

		/// <summary>
		/// Remaining contest time in milliseconds; reduced by each frame's elapsed time and never
		/// raised by server data.
		/// </summary>
		private double _ttf;

		private CancellationTokenSource _welcomePopupCancellationTokenSource;

		/// <summary>
		/// Set by Run; until then per-frame updates and contest-list notifications are ignored.
		/// </summary>
		private bool _running;
		/// <summary>
		/// Icons handed to the panel; destroyed at each GetInfo rebuild and on Dispose.
		/// </summary>
		private readonly List<Button> _gameIcons;

		private GameTimer _currentContestUpdateTimer;
		private GameTimer _contestsUpdateTimer;

		private Dictionary<long, bool> _contestSharedMap;

		private IViewContext _viewContext;

		private ContestEnterPopup _welcomePopup;
		/// <summary>
		/// True once the welcome popup has been handled for the current contest; StartContest
		/// resets it.
		/// </summary>
		private bool _welcomeContestPopupInited;

		/// <summary>
		/// Android large devices show four rank rows instead of three.
		/// </summary>
		private readonly bool _longRankList;

		#endregion

		#region properties

		public event Action Login;
		public event Action<int> PlayGame;
		public ContestPanel ContestPanel{get { return _contestPanel; }}
		public SceneObject ContestPanelSceneObject { get { return _contestPanel.SceneObject; } }
		#endregion

		#region constructor

		public PluginContestsController(
			FeaturesChecker.FeaturesChecker featuresChecker,
			ContestsManager contestsManager,
			ScreenFactory screenFactory,
			GameSession gameSession,
			ISocialService socialService,
			IGameIconFactory gameIconFactory,
			PluginsManager pluginsManager,
			IKeyValueStorage keyValueStorage,
			IDeviceInfo deviceInfo,
			UserAvatarLoader userAvatarLoader,
			RequestFacade requestFacade,
			ILobbyService lobbyService)
			: base(contestsManager, gameSession, screenFactory, pluginsManager, requestFacade, lobbyService,
				socialService)
		{
			_contestPanel = screenFactory.ContestPanel(this);
			_contestPanel.SetContestSettings(_contestsManager.ContestsSettings);
			// With SaContests enabled and an Undefined authentication state, the panel starts in
			// NoRunning before Run picks the real state.
			if (_gameSession.AuthenticationState == AuthenticationState.Undefined && featuresChecker.IsEnabled(FeatureType.SaContests))
			{
				_contestPanel.SwitchToState(ContestPanel.State.NoRunning);
			}
			_featuresChecker = featuresChecker;
			_socialService = socialService;
			_gameIconFactory = gameIconFactory;
			_keyValueStorage = keyValueStorage;
			_deviceInfo = deviceInfo;
			_userAvatarLoader = userAvatarLoader;
			_gameIcons = new List<Button>();
			// Both subscriptions are removed in Dispose.
			_gameSession.LevelChanged += GameSession_OnLevelChanged;
			_contestsManager.ContestsUpdated += OnContestsUpdated;
			_longRankList = deviceInfo.PlatformType == PlatformType.Android &&
				deviceInfo.ResourcesDeviceType == DeviceType.Large;
		}

		public void AttachView(GameSubType gameInfo, IViewContext viewContext)
		{
			_gameInfo = gameInfo;
			_viewContext = viewContext;
		}

		protected override IViewContext ViewContext { get { return _viewContext; } }

		#endregion

		#region public

		/// <summary>
		/// Cancels any welcome popup and detaches timer handlers, so later ticks do not reach a
		/// disposed controller. It also destroys every created icon.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			ClosePopups();

			if (_contestsUpdateTimer != null)
				_contestsUpdateTimer.Elapsed -= UpdateContests;
			if (_currentContestUpdateTimer != null)
				_currentContestUpdateTimer.Elapsed -= UpdateRunningContest;

			if (_welcomePopup != null)
				_welcomePopup.Dispose();

			_contestsManager.ContestsUpdated -= OnContestsUpdated;
			_gameSession.LevelChanged -= GameSession_OnLevelChanged;

			Login = null;
			PlayGame = null;

			foreach (Button b in _gameIcons)
			{
				_gameIconFactory.DestroyIcon(b);
				b.Dispose();
			}
			_gameIcons.Clear();
			_contestPanel.DisposeIfNotNull();
		}

		/// <summary>
		/// Timer handler for the Finished state; the manager raises ContestsUpdated, which
		/// OnContestsUpdated uses to detect a new contest.
		/// </summary>
		private async void UpdateContests()
		{
			await _contestsManager.UpdateAsync();
		}

		private void ClosePopups()
		{
			if (_welcomePopupCancellationTokenSource != null)
				_welcomePopupCancellationTokenSource.Cancel();
		}

		/// <summary>
		/// Acts only after Run and while no contest is tracked, so a contest appearing during the
		/// Finished state is picked up here.
		/// </summary>
		private void OnContestsUpdated()
		{
			if (!_running || _runningContest != null) return;

			ContestUserListDto contest = _contestsManager.GetRunningContest(_gameInfo);
			if (contest != null)
				StartContest(contest);
		}

		public void Run()
		{
			ContestUserListDto contest = _contestsManager.GetRunningContest(_gameInfo);
			if (contest != null)
				StartContest(contest);
			else
				ContestFinished();
			// Set only after the initial state is chosen, so OnContestsUpdated cannot start a
			// contest while Run is still choosing one.
			_running = true;
		}

		public override void Update(GameTime time)
		{
			if (_running)
				UpdateInternal(time);

			base.Update(time);
		}

		/// <summary>
		/// Leaves the LevelLimitation state once the manager no longer limits by level, for example
		/// after a level-up.
		/// </summary>
		private void GameSession_OnLevelChanged(int level)
		{
			if (!_contestsManager.IsLimitedByLevel &&
				_contestPanel.CurrentState == ContestPanel.State.LevelLimitation)
			{
				_contestPanel.SwitchToState(ContestPanel.State.Running);
			}
		}

		/// <summary>
		/// Counts the contest down. For example, with _ttf at 1500 and a 16 ms frame, _ttf becomes
		/// 1484. At zero or below, a contest the player took part in goes to Ended to await
		/// results; otherwise it goes straight to Finished.
		/// </summary>
		private void UpdateInternal(GameTime time)
		{
			_ttf -= time.ElapsedTime.TotalMilliseconds;
			if (_welcomePopup != null)
			{
				// Keeps the open welcome popup's countdown in step with the local timer every
				// frame.
				_welcomePopup.SetTimeToFinish(_ttf);
			}
			if (_runningContest != null && _ttf <= 0)
			{
				if (_contestsManager.IsEnvolved(_runningContest.contestListEntity.subContestId))
				{
					ContestEnded();
				}
				else
				{
					ContestFinished();
				}
			}

			_contestPanel.Update(time);
		}

		/// <summary>
		/// Resets per-contest state and chooses the panel state: LevelLimitation or Login when
		/// contests are disabled for an unauthenticated user with SaContests enabled, otherwise
		/// Running.
		/// </summary>
		private void StartContest(ContestUserListDto contest)
		{
			_runningContest = contest;
			_endedContest = null;
			_welcomeContestPopupInited = false;
			_ttf = contest.contestListEntity.ttf;

			if (!ContestsEnabled && _featuresChecker.IsEnabled(FeatureType.SaContests) &&
				_gameSession.AuthenticationState == AuthenticationState.Undefined)
			{
				_contestPanel.SwitchToState(_contestsManager.IsLimitedByLevel
					? ContestPanel.State.LevelLimitation
					: ContestPanel.State.Login);
			}
			else
			{
				_contestPanel.SwitchToState(ContestPanel.State.Running);
			}
			_contestPanel.Init(_runningContest);

			// Swaps polling: the contest-list timer is dropped. The info timer gets a zero first
			// delay, unlike the 20 s first delay in ContestFinished, so the first info request
			// does not wait a full interval.
			if (_contestsUpdateTimer != null)
				_contestsUpdateTimer.Elapsed -= UpdateContests;
			_contestsUpdateTimer = null;
			_currentContestUpdateTimer = new GameTimer(0f,
				RunningContestUpdateInterval, Static.Game);
			_currentContestUpdateTimer.Elapsed += UpdateRunningContest;
		}

		/// <summary>
		/// Keeps the contest as _endedContest so OnContestFinished can match its subContestId, and
		/// stops info polling.
		/// </summary>
		private void ContestEnded()
		{
			_endedContest = _runningContest;
			_runningContest = null;
			if (_currentContestUpdateTimer != null)
				_currentContestUpdateTimer.Elapsed -= UpdateRunningContest;
			_currentContestUpdateTimer = null;
			_contestPanel.SwitchToState(ContestPanel.State.Ended);
			ClosePopups();
		}

		/// <summary>
		/// Clears both contests and picks the waiting state. The SA case gives LevelLimitation or
		/// None, Registered users get Coming, SaContests alone gives NoRunning, and anyone else
		/// gets the login state with its coin reward.
		/// </summary>
		private void ContestFinished()
		{
			_runningContest = null;
			_endedContest = null;
			if (_currentContestUpdateTimer != null)
				_currentContestUpdateTimer.Elapsed -= UpdateRunningContest;
			_currentContestUpdateTimer = null;
			ClosePopups();

			if (!ContestsEnabled && _featuresChecker.IsEnabled(FeatureType.SaContests) &&
				_gameSession.AuthenticationState == AuthenticationState.Undefined)
			{
				_contestPanel.SwitchToState(_contestsManager.IsLimitedByLevel
					? ContestPanel.State.LevelLimitation
					: ContestPanel.State.None);
			}
			else if (_gameSession.AuthenticationState == AuthenticationState.Registered)
			{
				_contestPanel.SwitchToState(ContestPanel.State.Coming);
			}
			else if (_featuresChecker.IsEnabled(FeatureType.SaContests))
			{
				_contestPanel.SwitchToState(ContestPanel.State.NoRunning);
			}
			else
			{
				_contestPanel.SwitchToLoginState(_gameSession.FacebookRewardCoins);
			}

			// Checks for the next contest 20 s after finishing, then every 60 s.
			_contestsUpdateTimer = new GameTimer(ContestsUpdateIntervalFirst,
				ContestsUpdateInterval, Static.Game);
			_contestsUpdateTimer.Elapsed += UpdateContests;
		}

		/// <summary>
		/// Fires the info timer at once, if a contest is running, and also refreshes the contest
		/// list.
		/// </summary>
		public async void ForceUpdate()
		{
			if (_currentContestUpdateTimer != null)
				_currentContestUpdateTimer.Fire();

			await _contestsManager.UpdateAsync();
		}

		/// <summary>
		/// Brings the next info request forward. For example, with _ttf at 30000 (under 60000) and
		/// 12000 left on the timer, the timer is reset to 1000. With no points change and _ttf at
		/// 120000, nothing happens.
		/// </summary>
		public void ForceUpdateContest(bool pointsChanged)
		{
			if (pointsChanged ||
				_ttf < RunningContestRedundantUpdateThreshold)
			{
				if (_currentContestUpdateTimer != null &&
					(_currentContestUpdateTimer.Left > RunningContestUpdateDelay))
				{
					_currentContestUpdateTimer.ResetTo(RunningContestUpdateDelay);
				}
			}
		}

		private void Update(ContestInfoResponseDto dto)
		{
			// Takes the smaller value so server data can only shorten the local countdown: local
			// 5000 with server 7000 stays 5000.
			_ttf = Math.Min(_ttf, dto.clientContestInfoDto.ttf);

			// The panel sections are only rebuilt while the server still reports time left.
			if (dto.clientContestInfoDto.ttf > 0)
			{
				ContestInfo info = GetInfo(dto);
				_contestPanel.Update(info);
			}
			if (!_welcomeContestPopupInited)
			{
				// Registered users see the popup below level 10, other users below level 7.
				int maxLevel = _gameSession.AuthenticationState == AuthenticationState.Registered
					? WelcomePopupMaxLevel
					: WelcomePopupForSaMaxLevel;

				if (ContestsEnabled && _gameSession.CurrentLevel < maxLevel)
				{
					ShowWelcomePopup(dto);
					_contestPanel.SceneObject.Update(GameTime.Zero);
				}
			}

			if (_welcomePopup != null)
			{
				UpdateWelcomePopup(dto);
			}
		}

		/// <summary>
		/// Destroys the previous icons, then builds each panel section lazily, so work and icon
		/// creation happen only when the panel reads that section.
		/// </summary>
		private ContestInfo GetInfo(ContestInfoResponseDto dto)
		{
			foreach (Button b in _gameIcons)
			{
				_gameIconFactory.DestroyIcon(b);
			}
			_gameIcons.Clear();

			// Collects up to two users ranked above, the user, and up to two ranked below. With
			// all five on a short list the window starts at 1 and ends at 4, showing one above,
			// the user and one below; a long list starts at 0 and shows four. Rank is shown as
			// rank + 1.
			Lazy<List<ContestRankItemData>> currentContestRank = new Lazy<List<ContestRankItemData>>(() =>
			{
				List<UserInfoDto> users = new List<UserInfoDto>(5);
				int count = Math.Min(dto.nextUsers.Count, 2);
				for (int i = 0; i < count; i++)
				{
					users.Add(dto.nextUsers[i]);
				}
				if (dto.userInfoDto != null)
				{
					users.Add(dto.userInfoDto);
				}
				count = Math.Min(dto.prevUsers.Count, 2);
				for (int i = 0; i < count; i++)
				{
					users.Add(dto.prevUsers[i]);
				}

				int currentIdx = users.Count == 5 && !_longRankList ? 1 : 0;
				int last = currentIdx + 3 + (_longRankList ? 1 : 0);

				if (last > users.Count)
				{
					last = users.Count;
				}
				List<ContestRankItemData> res = new List<ContestRankItemData>(last - currentIdx);
				for (int i = currentIdx; i < last; i++)
				{
					UserInfoDto ui = users[i];
					double prize = dto.GetPrize(ui.rank);
					res.Add(new ContestRankItemData(ui.firstName, (long) ui.NormalizedValue, (long) prize, ui.rank + 1,
						size => !String.IsNullOrWhiteSpace(ui.userSnId)
							? _socialService.GetUserAvatarUri(ui.userSnId, size.Width, size.Height)
							: null, ui == dto.userInfoDto, String.IsNullOrWhiteSpace(ui.userSnId), ui.saImageIndex));
				}
				return res;
			});

			// Up to three top players; a null highScores list yields an empty section.
			Lazy<List<ContestTop3ItemData>> topContestPlayers = new Lazy<List<ContestTop3ItemData>>(() =>
			{
				List<ContestTop3ItemData> res = new List<ContestTop3ItemData>(3);
				if (dto.highScores != null)
				{
					int count = Math.Min(dto.highScores.Count, 3);
					for (int i = 0; i < count; i++)
					{
						UserInfoDto info = dto.highScores[i];
						double prize = dto.GetPrize(info.rank);
						res.Add(new ContestTop3ItemData(i + 1, info.firstName, info.NormalizedValue, prize,
							size => _socialService.GetUserAvatarUri(info.userSnId, size.Width, size.Height),
							String.IsNullOrWhiteSpace(info.userSnId), info.saImageIndex));
					}
				}
				return res;
			});

			// One entry per contest the player is involved in. Its icon is created on first use,
			// raises PlayGame with its sub type when clicked, and is tracked in _gameIcons for
			// later destruction.
			Lazy<List<ContestRunningItemData>> runningContests = new Lazy<List<ContestRunningItemData>>(() =>
			{
				List<EnvolvedContest> envolvedContest = _contestsManager.EnvolvedContests;
				List<ContestRunningItemData> res = new List<ContestRunningItemData>(envolvedContest.Count);
				for (int i = 0; i < envolvedContest.Count; i++)
				{
					EnvolvedContest contest = envolvedContest[i];
					int gameSubTypeId = contest.GameSubTypeId;
					Lazy<Button> icon = new Lazy<Button>(() =>
					{
						Button btn = _gameIconFactory.CreateIcon(gameSubTypeId,
							GameIconLocation.Contest,
							!ContestsEnabled, true);
						if (btn != null)
						{
							btn.Clicked += () => PlayGame.SafeInvoke(gameSubTypeId);
							_gameIcons.Add(btn);
						}
						return btn;
					});
					res.Add(new ContestRunningItemData(contest, icon));
				}
				return res;
			});

			// Loads win history under the controller's cancellation token and orders it newest
			// first by contest end time.
			Lazy<Task<List<ContestWinningHistoryItemData>>> winningHistory = new Lazy<Task<List<ContestWinningHistoryItemData>>>(async () =>
			{
				List<WinningHistoryItemDto> items = await _contestsManager.GetWinHistoryAsync()
					.WithCancellation(CancellationToken);

				List<WinningHistoryItemDto> data = items
					.OrderByDescending(t => t.contestEndTs)
					.ToList();

				List<ContestWinningHistoryItemData> res = new List<ContestWinningHistoryItemData>(data.Count);
				for (int i = 0; i < data.Count; i++)
				{
					WinningHistoryItemDto item = data[i];
					// FirstOrDefault gives 0 when no listed game is supported, and such items are
					// skipped.
					int gameSubTypeId = item.gameSubType.FirstOrDefault(id => PluginsManager.IsGameSupported(id));
					if (gameSubTypeId == 0)
						continue;

					Lazy<Button> icon = new Lazy<Button>(() =>
					{
						Button btn = _gameIconFactory.CreateIcon(gameSubTypeId,
							GameIconLocation.Contest,
							!ContestsEnabled);
						if (btn != null)
						{
							btn.IsTouchable = false;
						}
						return btn;
					});

					// A share action is offered only for wins not yet recorded as shared.
					Action shareAction = null;
					if (!IsContestShared(item.contestInstanceId))
					{
						shareAction = () => OnShareWinHistory(gameSubTypeId, item.contestInstanceId);
					}

					res.Add(new ContestWinningHistoryItemData(item, icon, shareAction));
				}
				return res;
			});
			
			return new ContestInfo(
				dto,
				_gameSession.AuthenticationState == AuthenticationState.Undefined,
				_gameSession.FacebookRewardCoins,
				currentContestRank,
				topContestPlayers,
				runningContests,
				winningHistory,
				LoadAvatarAsync);
		}

		/// <summary>
		/// Loads the shared map from storage on first use and caches it; later changes go through
		/// OnShareWinHistory.
		/// </summary>
		private Dictionary<long, bool> GetContestSharedMap()
		{
			if (_contestSharedMap == null)
			{
				_contestSharedMap = _keyValueStorage.Get<Dictionary<long, bool>>(
					ContestSharedMapKey,
					new Dictionary<long, bool>());
			}
			return _contestSharedMap;
		}

		private bool IsContestShared(long contestInstanceId)
		{
			Dictionary<long, bool> map = GetContestSharedMap();
			return map.ContainsKey(contestInstanceId);
		}

		/// <summary>
		/// Records and persists the share before raising it. Entries built earlier keep their share
		/// action until the next GetInfo rebuild.
		/// </summary>
		private void OnShareWinHistory(int gameSubTypeId, long contestInstanceId)
		{
			Dictionary<long, bool> map = GetContestSharedMap();
			map[contestInstanceId] = true;

			_keyValueStorage.Put(ContestSharedMapKey, map);
			FireShareWin(gameSubTypeId);
		}

		/// <summary>
		/// Skips the tick while a request is in flight or when the manager is disabled.
		/// </summary>
		private async void UpdateRunningContest()
		{
			if (_getContestInfoTask != null || !_contestsManager.IsEnabled) return;

			try
			{
				_getContestInfoTask = _contestsManager.GetContestsInfoAsync(_gameInfo.gameSubTypeId,
					_runningContest.contestListEntity.subContestId, CancellationToken);

				ContestInfoResponseDto info = await _getContestInfoTask;
				// Stops a response that arrives after cancellation from touching the panel.
				CancellationToken.ThrowIfCancellationRequested();
				Update(info);
			}
			catch (OperationCanceledException)
			{
				// do nothing
			}
			catch (Exception e)
			{
				Log.Fatal("Error during updating running contests list", e);
				if (Debugger.IsAttached)
					Debugger.Break();
			}
			finally
			{
				// Cleared in every outcome so the next tick can send a request.
				_getContestInfoTask = null;
			}
		}

		/// <summary>
		/// Moves to Finished only when the reported contest is the one this controller is showing
		/// as ended.
		/// </summary>
		protected override void OnContestFinished(int contestId, ContestInfoResponseDto contestInfoResponseDto, WinningHistoryItemDto winningHistoryItemDto)
		{
			base.OnContestFinished(contestId, contestInfoResponseDto, winningHistoryItemDto);

			if (_endedContest != null && _endedContest.contestListEntity.subContestId == contestId)
			{
				ContestFinished();
			}
		}

		/// <summary>
		/// Yields no avatar for users who are not registered.
		/// </summary>
		private async Task<SpriteSceneObject> LoadAvatarAsync(Size size)
		{
			if (_gameSession.AuthenticationState != AuthenticationState.Registered)
				return null;

			SpriteSceneObject res = await _userAvatarLoader.LoadAsync(size);
			CancellationToken.ThrowIfCancellationRequested();
			return res;
		}

		public void OnSpin()
		{
			_contestPanel.Close();
		}

		public void OnPlayNewContest()
		{
			FirePlayNewContest();
		}

		public void OnLogin()
		{
			Login.SafeInvoke();
		}

		/// <summary>
		/// For Registered users, returns early without setting the handled flag if the user already
		/// has a non-zero score, so the check repeats on the next update. Otherwise it creates,
		/// fills and shows the popup; the finally block disposes it after the modal closes or is
		/// cancelled.
		/// </summary>
		private async Task ShowWelcomePopupWrapper(ContestInfoResponseDto dto)
		{
			try
			{
				_welcomePopupCancellationTokenSource = new CancellationTokenSource();

				if (_gameSession.AuthenticationState == AuthenticationState.Registered)
				{
					if (dto.userInfoDto != null && Math.Abs(dto.userInfoDto.value) > 0.00001)
						return;

					_welcomePopup = await _screenFactory.ContestEnterPopup(
							_deviceInfo.PlatformType != PlatformType.Android)
						.WithCancellation(_welcomePopupCancellationTokenSource.Token);
					UpdateWelcomePopup(dto);
					_welcomeContestPopupInited = true;
					await _viewContext.ShowModal(_welcomePopup, _welcomePopupCancellationTokenSource.Token);
				}
				else
				{
					// With no userInfoDto the handled flag stays false, so the popup is
					// reconsidered on the next info update.
					if (dto.userInfoDto != null)
					{
						// Identifies the user and sub-contest, for example image 3, name Kim and
						// sub-contest 42 give "3Kim42". It is stored before showing, so the popup
						// appears once per key even if cancelled.
						string saWelcomePopupKey = "" + dto.userInfoDto.saImageIndex + dto.userInfoDto.firstName +
						                           dto.clientContestInfoDto.subContestId;
						string mapStr = _keyValueStorage.Get(WelcomePopupIsShownForSaUsersListKey, "") ?? "";
						var map = mapStr.Split(new []{ ";" }, StringSplitOptions.RemoveEmptyEntries);
						if (map.Contains(saWelcomePopupKey))
						{
							_welcomeContestPopupInited = true;
							return;
						}
						_keyValueStorage.Put(WelcomePopupIsShownForSaUsersListKey, mapStr + saWelcomePopupKey + ";");

						using (ContestEnterForSaUserPopup saWelcomePopup = await _screenFactory.ContestEnterForSaUserPopup())
						{
							saWelcomePopup.SetAvatar(dto.userInfoDto.saImageIndex)
								.SetName(dto.userInfoDto.firstName);
							_welcomeContestPopupInited = true;
							await _viewContext.ShowModal(saWelcomePopup, _welcomePopupCancellationTokenSource.Token);
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				// do nothing
			}
			finally
			{
				if (_welcomePopup != null)
				{
					_welcomePopup.Dispose();
					_welcomePopup = null;
				}
			}
		}

		private void ShowWelcomePopup(ContestInfoResponseDto dto)
		{
			// Queued on the blocking action queue so the popup runs in turn with other blocking
			// actions instead of at once.
			BlockingActionQueue.Instance.AddAction(
				new BlockingActionCommand(async () =>
				{
					await ShowWelcomePopupWrapper(dto);
				}, commandType: BlockingActionCommandType.PluginContestsController_ShowWelcomePopup));
		}

		/// <summary>
		/// Callers check that _welcomePopup is set before calling this.
		/// </summary>
		private void UpdateWelcomePopup(ContestInfoResponseDto dto)
		{
			_welcomePopup.SetData(dto.clientContestInfoDto.name, dto.clientContestInfoDto.jackpot,
				dto.clientContestInfoDto.passedEligibilityThreshold);
		}
		#endregion
	}
}
