/*
 * Shows one contest screen at a time: it owns an empty root SceneObject and a single
 * ContestPanelState. SwitchToState disposes the current state, creates the one matching the
 * requested State, hands it the stored settings and makes its scene the root's only child. Update,
 * Init, Close and OnNavigateBack forward to the current state, and SwitchToLoginState passes a
 * coin amount on after switching to Login. Dispose tears down the root, the current state and the
 * content manager.
 */
using BrivaRix.Common.FeaturesChecker;
using BrivaRix.Common.Screens.Contests.Data;
using Slots.Common.DeviceInfo;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Slots.Common.Lobby.Model.Contests.Response;
using Slots.Common.Navigation;

namespace BrivaRix.Common.Screens.Contests
{
  public class ContestPanel : INavigationBackSupport, IDisplayable
  {
    public enum State
    {
      Coming,
      Running,
      Ended,
      Login,
      None,
      LevelLimitation,
      NoRunning
    }

    private IContestPanelEventHandler _eventHandler;
    private readonly FeaturesChecker.FeaturesChecker _featuresChecker;
    private readonly IDeviceInfo _deviceInfo;
    private readonly IContentManager _contentManager;
    private readonly SceneObject _sceneObject;

	  public SceneObject SceneObject
	  {
		  get { return _sceneObject; }
	  }

    private ContestPanelState _state;
    private State _currentState;
    private ContestsSettingsResponse _contestsSettings;

    public State CurrentState
    {
      get { return _currentState; }
    }

    public ContestPanel(IContentManager contentManager, IContestPanelEventHandler eventHandler, FeaturesChecker.FeaturesChecker featuresChecker, IDeviceInfo deviceInfo)
    {
      _eventHandler = eventHandler;
      _featuresChecker = featuresChecker;
      _deviceInfo = deviceInfo;
      _contentManager = contentManager;
			_sceneObject = new Evtero.Scene.SceneObject(Static.Game, _contentManager);
      // Starting from None lets the equality guard in SwitchToState pass, so the Coming panel is
      // actually built.
      _currentState = State.None;
      SwitchToState(State.Coming);
    }

    public void SetContestSettings(ContestsSettingsResponse contestsSettings)
    {
      // Only stored here; a state receives settings when SwitchToState creates it, so the screen
      // already shown keeps what it had until the next switch.
      _contestsSettings = contestsSettings;
    }

    public void Dispose()
    {
      _eventHandler = null;
      DisposeIfNotNull(_sceneObject);
      DisposeIfNotNull(_state);
      // The content manager came from the caller, yet it is disposed here along with the panel.
      DisposeIfNotNull(_contentManager);
    }

    private static void DisposeIfNotNull(System.IDisposable disposable)
    {
      disposable.DisposeIfNotNull();
    }

    public void SwitchToState(State state)
    {
      // Asking for the current state again keeps the existing panel and its scene.
      if (_currentState == state)
        return;
      DisposeIfNotNull(_state);
      switch ((state))
      {
        case State.Coming:
          _state = new ContestComingPanel(_contentManager, _eventHandler);
          break;
        case State.NoRunning:
          _state = new NoRunningContestPanel(_contentManager, _eventHandler);
          break;
        case State.LevelLimitation:
          _state = new ContestLevelLimitationPanel(_contentManager, _eventHandler);
          break;
        case State.Running:
          _state = new ContestRunningPanel(_contentManager, _eventHandler, _featuresChecker, _deviceInfo);
          break;
        case State.Ended:
          _state = new ContestEndedPanel(_contentManager, _eventHandler);
          break;
        case State.Login:
          _state = new ContestLoginPanel(_contentManager, _eventHandler);
          break;
        default:
          // Reached for None; the method then returns before touching the scene.
          _state = null;
          break;
      }
      _currentState = state;
      if (_state == null)
        return;
      _state.SetSettings(_contestsSettings);
      ContextMarshaller.Marshal(Static.Game, () =>
        {
          _sceneObject.RemoveAllChildren();
          _sceneObject.AddChild(_state.SceneObject);
          // The root takes the new child's size, so the container is exactly as large as the
          // active screen.
          _sceneObject.Model.Size = _state.SceneObject.Model.Size;
          _state.SceneObject.Update(GameTime.Zero, _sceneObject.Model, _sceneObject.ImageModel, null);
        });
    }

    public void Update(GameTime time)
    {
      // These forwarders dereference _state, so they need an active state other than None.
      _state.Update(time);
    }

    public void Init(ContestUserListDto info)
    {
      _state.Init(info);
    }

    public void Update(ContestInfo info)
    {
      _state.Update(info);
    }

    public void Close()
    {
      _state.Close();
    }

    public bool OnNavigateBack()
    {
      return _state.HandleBack();
    }

    public void SwitchToLoginState(long facebookRewardCoins)
    {
      SwitchToState(State.Login);
      // If the panel was already in Login, the switch is skipped and the existing panel receives
      // the new amount in place.
      var loginPanel = _state as ContestLoginPanel;
      if (loginPanel != null)
        loginPanel.FacebookRewardCoins = facebookRewardCoins;
    }
  }
}
