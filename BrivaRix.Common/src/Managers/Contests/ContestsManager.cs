/*
 * Tracks the contests the player can see and the ones the player has joined, and counts down their
 * remaining time each frame. When a joined contest expires, it asks the server for the final
 * standing, then either reports the result or polls the winning history until the prize appears.
 * UpdateAsync fetches the settings and the contest list, filters them by level and plugin support,
 * and creates or refreshes joined entries on the game thread. Update runs the countdown and hands
 * expired entries to ProccessFinishedContests, and a repeating timer drives CheckPrizes. An
 * authentication change cancels pending requests through a fresh token source and clears every
 * cache.
 */
namespace BrivaRix.Common.Managers.Contests
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using BrivaRix.Common.FeaturesChecker;
	using BrivaRix.Common.Managers.Plugins;
	using Core;
	using Evtero;
	using Slots.Common;
	using Slots.Common.Authentication.Flow;
	using Slots.Common.DeviceInfo;
	using Slots.Common.Events;
	using Slots.Common.Exceptions;
	using ApiCommunication.Exceptions;
	using Slots.Common.Helpers;
	using Slots.Common.Lobby;
	using Slots.Common.Lobby.Model.Contests.Response;
	using XLog;

	public class ContestsManager : IListener<AuthenticationStateChangedEvent>, IContestsManager
	{
		private static Logger Log = LogManager.Default.GetLogger(nameof(ContestsManager));

		/// <summary>
		/// 60 * 1000 gives 60000, which is passed as the GameTimer interval for the repeating prize
		/// checks.
		/// </summary>
		private const float CheckPrizesInterval = 60 * 1000;
		private readonly ContestService _contestService;
		private readonly PluginsManager _pluginsManager;

		private readonly GameSession _gameSession;
		private readonly IDeviceInfo _deviceInfo;
		private readonly FeaturesChecker _featuresChecker;
		private readonly Dispatch _dispatch;

		private List<WinningHistoryItemDto> _winningHistory;
		/// <summary>
		/// Non-null while a list request is in flight, so overlapping UpdateAsync calls return
		/// early instead of fetching twice.
		/// </summary>
		private Task<List<ContestUserListDto>> _contestListTask;

		private List<ContestUserListDto> _contests;
		/// <summary>
		/// Joined contests keyed by sub-contest id; entries are removed by Update once their
		/// TimeToFinish reaches zero.
		/// </summary>
		private readonly Dictionary<int, EnvolvedContest> _envolved;
		private readonly List<AwaitingPrizeContest> _awaitingPrizesContests;

		/// <summary>
		/// Non-null while a history request started by CheckPrizes is pending, so a timer tick
		/// during that wait does nothing.
		/// </summary>
		private Task<List<WinningHistoryItemDto>> _checkPrizesTask;
		private GameTimer _checkPrizesTimer;
		/// <summary>
		/// Replaced by Reset after cancelling; the CancellationToken property reads the current
		/// source each time, so requests started after a reset are not affected by the old
		/// cancellation.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;

		public ContestsManager(ContestService contestService, PluginsManager pluginsManager, GameSession gameSession, IDeviceInfo deviceInfo, FeaturesChecker featuresChecker, Dispatch dispatch)
		{
			_contestService = contestService;
			_pluginsManager = pluginsManager;
			_gameSession = gameSession;
			_deviceInfo = deviceInfo;
			_featuresChecker = featuresChecker;
			_dispatch = dispatch;

			_contests = new List<ContestUserListDto>();
			_envolved = new Dictionary<int, EnvolvedContest>();
			_awaitingPrizesContests = new List<AwaitingPrizeContest>();

			_cancellationTokenSource = new CancellationTokenSource();
		}

		public List<ContestUserListDto> Contests
		{
			get
			{
				return _contests;
			}
		}

		public List<EnvolvedContest> EnvolvedContests
		{
			get
			{
				return _envolved.Values.ToList();
			}
		}

		public ContestsSettingsResponse ContestsSettings
		{
			get; private set;
		}

		/// <summary>
		/// The empty default handlers let these events be raised without a null check even when
		/// nobody has subscribed.
		/// </summary>
		public event Action<int> CalculatingContestResults = a => {};
		public event Action<int, ContestInfoResponseDto, WinningHistoryItemDto> ContestFinished = (a, b, c) => {};
		public event Action ContestsUpdated = () => {};

		private CancellationToken CancellationToken
		{
			get
			{
				return _cancellationTokenSource.Token;
			}
		}

		/// <summary>
		/// Subtracts the frame's elapsed milliseconds from every listed contest's ttf and every
		/// joined contest's TimeToFinish; for example, 500 minus 16.7 leaves 483.3, and a value at
		/// or below 0 marks the contest finished.
		/// </summary>
		public void Update(GameTime time)
		{
			var elapsedMilliseconds = time.ElapsedTime.TotalMilliseconds;

			var contests = _contests;
			var count = contests.Count;

			for (var i = 0; i < count; i++)
			{
				var contest = contests[i];
				contest.contestListEntity.ttf -= elapsedMilliseconds;
			}

			if (_envolved.Count > 0)
			{
				// Expired entries are collected first and removed afterwards, because removing
				// from the dictionary while enumerating Values would throw
				// InvalidOperationException.
				var finished = new List<EnvolvedContest>();

				foreach (var contest in _envolved.Values)
				{
					contest.TimeToFinish -= elapsedMilliseconds;
					if (contest.TimeToFinish <= 0)
					{
						finished.Add(contest);
					}
				}

				if (finished.Count > 0)
				{
					for (var i = 0; i < finished.Count; i++)
					{
						var contest = finished[i];
						_envolved.Remove(contest.ContestId);
					}

					ProccessFinishedContests(finished);
				}
			}
		}

		async private Task<List<WinningHistoryItemDto>> GetWinHistoryAsyncInternal()
		{
			var history = await _contestService.GetWiningsAsync();

			// Keeps a history item if at least one of its sub types is supported by a plugin and
			// is not marked upcomming.
			return history.Where(h => h.gameSubType.Any(id => _pluginsManager.IsGameSupported(id) && !_pluginsManager.GetGameInfo(id).upcomming)).ToList();
		}

		/// <summary>
		/// Returns the cached history after the first success; an AppException yields an empty list
		/// without caching it, so the next call retries.
		/// </summary>
		async public Task<List<WinningHistoryItemDto>> GetWinHistoryAsync()
		{
			if (_winningHistory != null)
			{
				return _winningHistory;
			}

			try
			{
				var history = await GetWinHistoryAsyncInternal();
				_winningHistory = history;
				return history;
			}
			catch (AppException)
			{
				return new List<WinningHistoryItemDto>();
			}
		}

		private bool HasPrize(EnvolvedContest contest)
		{
			var info = contest.Info;
			// Rank is zero-based. With 10 prize entries, rank 9 wins and rank 10 does not, and
			// rank -1 means no placing.
			var prizesCount = (info.prizesDistribution != null ? info.prizesDistribution.Count : contest.PrizesCount);
			return info.userInfoDto.rank >= 0 && info.userInfoDto.rank < prizesCount;
		}

		/// <summary>
		/// Starts every info request before awaiting any of them, so they run together; the results
		/// are then awaited in list order.
		/// </summary>
		async private void ProccessFinishedContests(List<EnvolvedContest> finished)
		{
			if (IsDisabledWLC)
			{
				return;
			}

			var tasks = new Task<ContestInfoResponseDto>[finished.Count];

			try
			{
				for (var i = 0; i < finished.Count; i++)
				{
					var contest = finished[i];
					tasks[i] = _contestService.GetContestsInfoAsync(1, contest.ContestId, _gameSession.CurrentLevel).WithCancellation(CancellationToken);
				}

				for (var i = 0; i < finished.Count; i++)
				{
					var contest = finished[i];

					try
					{
						contest.Info = await tasks[i];
					}
					catch (ApiRequestException exception)
					{
						/// Use api error codes here, 10003 -- user removed from contest
						/// this may happens in case when contest removed from the list (because required event removed)
						/// when user was envolved in contest
						/// for this case info request will return ApiRequestException code: 10003 client - sub contest not exist
						if (exception.ErrorCode != 10003)
						{
							Log.Error("Finished contests processing FAIL", exception);
						}
					}
					catch (AppException exception)
					{
						Log.Error("Finished contests processing FAIL", exception);
					}

					// When the request failed, Info stays unset and this contest raises no event
					// at all.
					if (contest.Info != null)
					{
						if (HasPrize(contest))
						{
							_awaitingPrizesContests.Add(new AwaitingPrizeContest(contest));
							CalculatingContestResults(contest.ContestId);
						}
						else
						{
							ContestFinished(contest.ContestId, contest.Info, null);
						}
					}
				}

				// Only one timer is created; CheckPrizes drops it again once nothing is left
				// awaiting a prize.
				if (_awaitingPrizesContests.Count > 0 && _checkPrizesTimer == null)
				{
					_checkPrizesTimer = new GameTimer(CheckPrizesInterval, Static.Game, GameTimer.TimerMode.Repeat);
					_checkPrizesTimer.Elapsed += CheckPrizes;
				}
			}
			catch(OperationCanceledException)
			{
				return;
			}
		}

		private bool IsDisabledWLC
		{
			get
			{
				return _wlcClientTypes.Contains((int)_deviceInfo.SocialNetworkClientType) || _wlcClientTypes.Contains((int)_deviceInfo.StandaloneClientType);
			}
		}

		/// <summary>
		/// Each successful history fetch decrements every awaiting contest's RetryingCount.
		/// Starting at 3, it goes 3→2→1→0→-1, so the contest is released with a null prize on the
		/// fourth check without a match. A failed fetch leaves history null and consumes no retry.
		/// </summary>
		async private void CheckPrizes()
		{
			if (_checkPrizesTask != null || IsDisabledWLC)
			{
				return;
			}

			List<WinningHistoryItemDto> history = null;

			try
			{
				_checkPrizesTask = GetWinHistoryAsyncInternal().WithCancellation(CancellationToken);

				history = await _checkPrizesTask;

				_winningHistory = history;
			}
			catch (AppException)
			{
			}
			catch (OperationCanceledException)
			{
			}
			finally
			{
				_checkPrizesTask = null;
			}

			if (history != null)
			{
				for (var i = 0; i < _awaitingPrizesContests.Count; )
				{
					var item = _awaitingPrizesContests[i];
					var contest = item.Contest;
					WinningHistoryItemDto prize = null;

					for (var j = 0; j < history.Count; j++)
					{
						var prizeItem = history[j];
						if (contest.ContestId == prizeItem.contestInstanceId)
						{
							prize = prizeItem;
							break;
						}
					}

					item.RetryingCount--;

					if (prize != null || item.RetryingCount < 0)
					{
						// Swap-with-last removal avoids shifting the list but does not keep its
						// order; i is not advanced, so the item moved into slot i is checked next.
						_awaitingPrizesContests[i] = _awaitingPrizesContests[_awaitingPrizesContests.Count - 1];
						_awaitingPrizesContests.RemoveAt(_awaitingPrizesContests.Count - 1);

						ContestFinished(contest.ContestId, contest.Info, prize);
					}
					else
					{
						i++;
					}
				}

				// Unsubscribing stops further checks; a later finished contest with a prize
				// creates a new timer.
				if (_awaitingPrizesContests.Count == 0)
				{
					if (_checkPrizesTimer != null)
					{
						_checkPrizesTimer.Elapsed -= CheckPrizes;
					}
					_checkPrizesTimer = null;
				}
			}
		}

		public bool HasAnyContest()
		{
			return _contests.Count > 0;
		}

		public bool IsEnvolved(int contestId)
		{
			return _envolved.ContainsKey(contestId);
		}

		async public Task UpdateAsync()
		{
			if (IsDisabledWLC)
			{
				return;
			}

			if (_contestListTask != null)
			{
				return;
			}

			Log.Info("UpdateAsync() start...");

			try
			{
				// Settings are requested only until one succeeds; a BadResponseException leaves
				// them null, so the next update tries again.
				if (ContestsSettings == null)
				{
					try
					{
						ContestsSettings = await _contestService.GetContestSettings().WithCancellation(CancellationToken);
					}
					catch (BadResponseException)
					{
					}
				}

				_contestListTask = _contestService.GetContestsAsync(_gameSession.CurrentLevel, 1).WithCancellation(CancellationToken);
				var all = await _contestListTask;
				var allCount = all.Count;
				var filtered = new List<ContestUserListDto>(allCount);

				for (var i = 0; i < allCount; i++)
				{
					var dto = all[i];
					// IsContestSupported also narrows the dto's gameSubtypeId list as a side
					// effect, so it must run before the list is published.
					if (dto.contestListEntity.ttf > 0 && IsContestSupported(dto))
					{
						filtered.Add(dto);
					}
				}

				var filteredCount = filtered.Count;
				// Joined entries are changed only on the game thread, where Update also reads and
				// removes them.
				_dispatch.ToGameThread(() => {
				for (var i = 0; i < filteredCount; i++)
				{
					var dto = filtered[i];
					// A rank of -1 means the player is not in this contest. Stored ranks are
					// one-based, so a dto rank of 0 becomes Rank 1.
					if (dto.rank != -1)
					{
						var contest = GetEnvolvedContest(dto.contestListEntity.subContestId, dto.contestListEntity.duration);
						contest.ListInfo = dto;
						// A new entry starts at double.MaxValue, so the first Min adopts the
						// server ttf; later calls keep whichever of the local countdown and the
						// server value is smaller.
						contest.TimeToFinish = Math.Min(contest.TimeToFinish, dto.contestListEntity.ttf);
						contest.Rank = dto.rank + 1;
						contest.Prize = dto.prize;
					}
				}
				});

				// The list is replaced rather than changed in place, so Update and
				// GetRunningContest, which copy the reference first, finish iterating the old list
				// safely.
				_contests = filtered;

				_dispatch.ToGameThread(ContestsUpdated);
				Log.Info("UpdateAsync() finish...");
			}
			catch (AppException exception)
			{
				Log.Warn("UpdateAsync() fail...", exception);
			}
			catch (OperationCanceledException)
			{
				return;
			}
			catch (Exception exception)
			{
				Log.Fatal("UpdateAsync fatal exception", exception);

				if (Debugger.IsAttached)
				{
					Debugger.Break();
				}

				// Any other exception is logged as fatal and rethrown to the caller.
				throw;
			}
			finally
			{
				// Cleared in finally, so a failed or cancelled request does not block later
				// updates.
				_contestListTask = null;
			}
		}

		private EnvolvedContest FindEnvolveContest(int contestId)
		{
			EnvolvedContest contest;
			_envolved.TryGetValue(contestId, out contest);
			return contest;
		}

		/// <summary>
		/// Returns the existing entry or adds one whose TimeToFinish is double.MaxValue, so the
		/// caller's Math.Min takes the server value.
		/// </summary>
		private EnvolvedContest GetEnvolvedContest(int contestId, long duration)
		{
			EnvolvedContest contest;
			if (!_envolved.TryGetValue(contestId, out contest))
			{
				contest = new EnvolvedContest(duration)
				{
					ContestId = contestId,
					TimeToFinish = double.MaxValue
				};

				_envolved.Add(contestId, contest);
			}

			return contest;
		}

		/// <summary>
		/// Returns the first contest with time left whose sub type list contains the game's id, or
		/// null if there is none.
		/// </summary>
		public ContestUserListDto GetRunningContest(Slots.Common.Lobby.Model.Games.GameSubType gameInfo)
		{
			var contests = _contests;
			var count = contests.Count;
			for (var i = 0; i < count; i++)
			{
				var contest = contests[i];
				if (contest.contestListEntity.ttf > 0 && contest.contestListEntity.gameSubtypeId.Contains(gameInfo.gameSubTypeId))
				{
					return contest;
				}
			}

			return null;
		}

		/// <summary>
		/// Uses the caller's token, not the manager's. A positive ttf creates the joined entry if
		/// it is missing; otherwise only an existing entry is updated. The prize comes from
		/// GetPrize at the zero-based rank.
		/// </summary>
		async public Task<ContestInfoResponseDto> GetContestsInfoAsync(long gameSubTypeId, int contestInstanceId, CancellationToken cancellationToken)
		{
			var response = await _contestService.GetContestsInfoAsync(gameSubTypeId, contestInstanceId, _gameSession.CurrentLevel).WithCancellation(cancellationToken);

			_dispatch.ToGameThread(() => {
			if (response.userInfoDto != null && response.userInfoDto.rank != -1)
			{
				var contest = response.clientContestInfoDto.ttf > 0 ? GetEnvolvedContest(contestInstanceId, response.clientContestInfoDto.duration) : FindEnvolveContest(contestInstanceId);
				if (contest != null)
				{
					if (contest.ListInfo == null)
					{
						contest.ListInfo = _contests.FirstOrDefault(dto => dto.contestListEntity.subContestId == contestInstanceId);
					}

					contest.TimeToFinish = Math.Min(contest.TimeToFinish, response.clientContestInfoDto.ttf);
					contest.Rank = response.userInfoDto.rank + 1;
					contest.Prize = response.GetPrize(response.userInfoDto.rank);

					if (response.prizesDistribution != null)
					{
						contest.PrizesCount = response.prizesDistribution.Count;
					}
				}
			}
			});

			if (response.clientContestInfoDto != null)
			{
				/// server not sent this field
				response.clientContestInfoDto.subContestId = contestInstanceId;
			}

			return response;
		}

		private bool IsContestSupported(ContestUserListDto dto)
		{
			// Both level bounds are inclusive: with fromLevel 10 and toLevel 20, level 20 passes
			// and level 21 fails.
			if (dto.contestListEntity.fromLevel > _gameSession.CurrentLevel || dto.contestListEntity.toLevel < _gameSession.CurrentLevel)
			{
				return false;
			}

			var substypeIdList = new List<int>(dto.contestListEntity.gameSubtypeId.Count);

			for (var j = 0; j < dto.contestListEntity.gameSubtypeId.Count; j++)
			{
				var id = dto.contestListEntity.gameSubtypeId[j];
				if (_pluginsManager.ShowInContests(id))
				{
					substypeIdList.Add(id);
				}
			}

			if (substypeIdList.Count > 0)
			{
				// Rewrites the dto's sub type list to only the ids plugins show in contests.
				dto.contestListEntity.gameSubtypeId = new List<int>(substypeIdList);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Guests are enabled before any settings are checked. Other users need loaded settings,
		/// the SaContests feature, their standalone client type in the allowed list, and a level
		/// that is not limited.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				if (IsDisabledWLC)
				{
					return false;
				}

				if (_gameSession.AuthenticationState == AuthenticationState.Guest)
				{
					return true;
				}

				if (IsLimitedByLevel)
				{
					return false;
				}

				var settings = ContestsSettings;

				if (settings == null || settings.availableClientTypes == null || !settings.availableInSa || !_featuresChecker.IsEnabled(FeatureType.SaContests))
				{
					return false;
				}

				if (!settings.availableClientTypes.Contains((int)_deviceInfo.StandaloneClientType))
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// True only when settings would otherwise allow contests but the current level is below
		/// contestsAvailableFromLevel; guests are never limited.
		/// </summary>
		public bool IsLimitedByLevel
		{
			get
			{
				if (_gameSession.AuthenticationState == AuthenticationState.Guest)
				{
					return false;
				}

				var settings = ContestsSettings;

				if (settings == null || settings.availableClientTypes == null || !settings.availableInSa || !_featuresChecker.IsEnabled(FeatureType.SaContests))
				{
					return false;
				}

				if (!settings.availableClientTypes.Contains((int)_deviceInfo.StandaloneClientType))
				{
					return false;
				}

				if (ContestsSettings != null && _gameSession.CurrentLevel < ContestsSettings.contestsAvailableFromLevel)
				{
					return true;
				}

				return false;
			}
		}

		private void Reset()
		{
			// Cancelling first makes pending awaits throw OperationCanceledException, so their
			// results never land in the cleared state.
			_cancellationTokenSource.Cancel();
			_cancellationTokenSource = new CancellationTokenSource();

			_winningHistory = null;

			_contests.Clear();
			_envolved.Clear();
			_awaitingPrizesContests.Clear();
			if (_checkPrizesTimer != null)
			{
				_checkPrizesTimer.Elapsed -= CheckPrizes;
			}
			_checkPrizesTimer = null;
		}

		void IListener<AuthenticationStateChangedEvent>.Handle(AuthenticationStateChangedEvent message)
		{
			Reset();
		}

		/// <summary>
		/// Client type ids that turn off IsDisabledWLC-guarded fetching and IsEnabled; both the
		/// social network and standalone client types are checked against them.
		/// </summary>
		private readonly int[] _wlcClientTypes = new int[]{ 105, 106, 107, 108, 109, 110, 111, 112, 113, 114, 115, 116, 117, 118 };

		private class AwaitingPrizeContest
		{
			public EnvolvedContest Contest
			{
				get; private set;
			}

			public int RetryingCount
			{
				get; set;
			}

			public AwaitingPrizeContest(EnvolvedContest contest)
			{
				Contest = contest;
				// Three retries give four prize checks before the contest is reported without a
				// prize.
				RetryingCount = 3;
			}
		}
	}

	/// <summary>
	/// Holds the mutable state of one joined contest: countdown, one-based rank, prize, and the
	/// list and info responses last received.
	/// </summary>
	public class EnvolvedContest
	{
		public double TimeToFinish
		{
			get; set;
		}

		public long Duration
		{
			get; private set;
		}

		public int GameSubTypeId
		{
			// Reads the first sub type id from ListInfo, so ListInfo must be set and its list must
			// not be empty.
			get { return ListInfo.contestListEntity.gameSubtypeId[0]; }
		}

		public int Rank
		{
			get; set;
		}

		public double Prize
		{
			get; set;
		}

		public int ContestId
		{
			get; set;
		}

		public int PrizesCount
		{
			get; set;
		}

		public ContestUserListDto ListInfo
		{
			get; set;
		}

		public ContestInfoResponseDto Info
		{
			get; set;
		}

		public EnvolvedContest(long duration)
		{
			Duration = duration;
		}
	}
}
