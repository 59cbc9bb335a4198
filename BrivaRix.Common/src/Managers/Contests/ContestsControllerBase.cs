/*
 * Turns the contests manager's ContestFinished notification into a modal popup and, depending on
 * the player's choice, raises events asking to share a win or to start a new contest. The
 * constructor subscribes to that notification, and each one is queued on the shared blocking
 * action queue at low priority instead of being shown at once. A winning history item selects the
 * win popup, which is followed by a user info refresh through the lobby service; otherwise the
 * plain finished popup is shown. Dispose cancels the shared token, which abandons pending popup
 * loads and modals, and then unsubscribes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Managers.Plugins;
using BrivaRix.Common.Screens;
using BrivaRix.Common.Screens.Popups.Contests;
using BrivaRix.Common.Stages.Lobby;
using Evtero;
using Slots.Common;
using Slots.Common.Authentication.SocialNetwork;
using Slots.Common.Helpers;
using Slots.Common.Lobby;
using Slots.Common.Lobby.Model.Contests.Response;
using Slots.Common.Lobby.Model.UserInfo;
using Slots.Common.Network;

namespace BrivaRix.Common.Managers.Contests {
  public abstract class ContestsControllerBase : IContestsController {
    public event Action PlayNewContest;
    public event Action<int> ShareWin;

    protected readonly IContestsManager _contestsManager;
    protected readonly IGameSession _gameSession;
    protected readonly IScreenFactory _screenFactory;
    private readonly PluginsManager _pluginsManager;
    private readonly CancellationTokenSource _cancellationTokenSource;
    private readonly ILobbyService _lobbyService;
    private readonly ISocialService _socialService;
    private readonly RequestFacade _requestFacade;

    protected bool ContestsEnabled {
      // Read from the manager on every access, so a change in the manager is seen at once.
      get { return _contestsManager.IsEnabled; ;}
    }
    protected CancellationToken CancellationToken {
      get { return _cancellationTokenSource.Token; }
    }

    /// <summary>
    /// Subclasses supply the view context on which both contest popups are shown as modals.
    /// </summary>
    protected abstract IViewContext ViewContext { get; }

    protected ContestsControllerBase(IContestsManager contestsManager, IGameSession gameSession, IScreenFactory screenFactory, PluginsManager pluginsManager, RequestFacade requestFacade, ILobbyService lobbyService, ISocialService socialService) {
      // One token source per controller, cancelled only in Dispose, so every token handed out by
      // CancellationToken is cancelled together.
      _cancellationTokenSource = new CancellationTokenSource();
      _contestsManager = contestsManager;
      _gameSession = gameSession;
      _screenFactory = screenFactory;
      _pluginsManager = pluginsManager;
      _lobbyService = lobbyService;
      _socialService = socialService;
      _requestFacade = requestFacade;
      // Undone in Dispose; until then the manager holds a reference to this controller.
      _contestsManager.ContestFinished += OnContestFinished;
    }

    protected PluginsManager PluginsManager {
      get { return _pluginsManager; }
    }

    public virtual void Dispose() {
      // Dropping all subscribers means no share or new contest request reaches them after
      // disposal.
      PlayNewContest = null;
      ShareWin = null;
      _cancellationTokenSource.Cancel();
      _contestsManager.ContestFinished -= OnContestFinished;
    }

    protected void FirePlayNewContest() {
      PlayNewContest.SafeInvoke();
    }

    protected void FireShareWin(int gameSubTypeId) {
      ShareWin.SafeInvoke(gameSubTypeId);
    }

    private async Task OnContestFinishedBaseWrapper(int contestId, ContestInfoResponseDto contestInfoResponseDto, WinningHistoryItemDto winningHistoryItemDto) {
      try {
        // Checked again here because the queued action can run well after the notification, by
        // which time contests may have been disabled.
        if (!_contestsManager.IsEnabled) return;
        if (winningHistoryItemDto != null) {
          // WithCancellation lets disposal stop the wait for popup creation with an
          // OperationCanceledException, which the outer catch absorbs.
          var popup = await _screenFactory.ContestFinishedWinPopup().WithCancellation(CancellationToken);
          popup.SetData(contestInfoResponseDto.clientContestInfoDto.name, winningHistoryItemDto.rank, winningHistoryItemDto.amount, _socialService.IsSharingActive);
          ContestFinishedWinPopupResult result = await ViewContext.ShowModal(popup, CancellationToken, 0.85f);
          try {
            // User info is refreshed after the popup closes, and any failure is ignored so the
            // player's choice below is still acted on.
            await _requestFacade.SafeCall(async () => {
              return await _lobbyService.GetUserInfoAsync();
            });
          }
          catch (Exception) {
            //ignore
          }
          // Sharing is considered only when a new contest was also chosen, and the share event
          // fires before the new contest event.
          if (result.PlayNewContest) {
            if (result.Share) {
              // Picks the first game sub type id the plugins manager reports as supported; if none
              // is supported, First throws.
              int gameSubTypeId = winningHistoryItemDto.gameSubType.First(id => PluginsManager.IsGameSupported(id));
              FireShareWin(gameSubTypeId);
            }
            FirePlayNewContest();
          }
        }
        else {
          var popup = await _screenFactory.ContestFinishedPopup().WithCancellation(CancellationToken);
          // The plain popup is disposed once its modal has closed and its result has been read.
          using (popup) {
            // Passes the stored rank plus one, so a stored rank of 0 is passed as 1.
            popup.SetData(contestInfoResponseDto.clientContestInfoDto.name, contestInfoResponseDto.userInfoDto.rank + 1);
            ContestFinishedPopupResult result = await ViewContext.ShowModal(popup, CancellationToken, 0.85f);
            if (result == ContestFinishedPopupResult.PlayNewContest) {
              FirePlayNewContest();
            }
          }
        }
      }
      catch (OperationCanceledException) {
        // it is ok, continue;
      }
    }

    protected virtual void OnContestFinished(int contestId, ContestInfoResponseDto contestInfoResponseDto, WinningHistoryItemDto winningHistoryItemDto) {
      // The popup flow runs later as a low priority blocking action rather than inside the
      // manager's event callback.
      BlockingActionQueue.Instance.AddAction(new BlockingActionCommand(async () => {
        await OnContestFinishedBaseWrapper(contestId, contestInfoResponseDto, winningHistoryItemDto);
      }, BlockingActionCommandType.ContestsControllerBase_OnContestFinished, null, BlockingActionPriorityType.Low, true));
    }

    public virtual void Update(GameTime time) {
      // While contests are disabled the manager receives no time updates.
      if (!_contestsManager.IsEnabled) return;

      _contestsManager.Update(time);
    }
  }
}
