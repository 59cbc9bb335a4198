/*
 * Runs the intro shown when a game starts. On entering InitGame, it moves the "startSlot" scene to
 * the game-space position of a placeholder, locks the cheat area, creates two single-shot timers
 * and announces an open popup. The resource timer removes startSlot once the length of its "on"
 * state's enter action has passed. The applause timer plays "applause", announces the popup closed
 * and unlocks the cheat area. Load and Initialize must both run before InitGame is entered.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Scene;
using Evtero.States;
using Plugin.Common.Slot.Components;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace Plugin.Common.Slot.Slot.Slot83
{
  internal class MagicShowStartSlotAnimationComponent : SlotComponent
  {
    private SceneObject _gameScene;
    private SceneObject _slotScene;
    private BaseReelsGame _reelsGame;
    private GameStateMachine<SpinResponse> _gameStateMachine;
    private SceneObject _placeholder;
    private SceneObject _startSlotScene;
    private SceneObject _applauseScene;
    private State _animState;
    private GameTimer _freeResoursesTimer;
    private GameTimer _applauseTimer;
    private AbstractCheatArea _cheatArea;

    /// <summary>
    /// Single-shot length given to the applause timer.
    /// </summary>
    private const int APPLAUSE_TO_START_DELAY = 3000;
    public override void Load(LoadContext context)
    {
      _gameScene = context.GameScene;
      _slotScene = context.Scene;
      _reelsGame = context.ReelsGame;
    }

    public override void Initialize()
    {
      _cheatArea = MachineEnvironment.CheatArea;
      _gameStateMachine = _reelsGame.GameEnvironment.GetGameStateMachine<GameStateMachine<SpinResponse>>();
      _gameStateMachine.InitGame.Entering += InitGameOnEntering;
      _placeholder = _slotScene.BFSearch<SceneObject>("start_animation_placeholder");
    }

    private void InitGameOnEntering()
    {
      // Searched on every InitGame entry. If startSlot is missing, the intro block is skipped but
      // applause is still positioned.
      _startSlotScene = _gameScene.BFSearch<SceneObject>("startSlot");
      _applauseScene = _gameScene.BFSearch<SceneObject>("applause");

      // Adds positions up the parent chain until the game scene is reached, giving the
      // placeholder's position in game-scene space. For example, (10, 20) under a parent at (100,
      // 0) that sits directly in the game scene gives (110, 20). The placeholder must therefore be
      // a descendant of _gameScene.
      var gamePosition = _placeholder.Model.Position;
      var parent = _placeholder.SceneParent;
      while (!parent.Equals(_gameScene))
      {
        gamePosition += parent.Model.Position;
        parent = parent.SceneParent;
      }

      if (_startSlotScene != null)
      {
        _cheatArea.IsTouchable = false;

        _startSlotScene.Model.Position = gamePosition;
      
        _animState = _startSlotScene.StateMachine.FindStateById<State>("on");
        // The timer's length equals the duration of the "on" state's enter action.
        _freeResoursesTimer = new GameTimer(_animState.EnterAction.Duration, GameTimer.TimerMode.Single);
        _freeResoursesTimer.Elapsed += FreeResoursesTimerOnElapsed;

        _applauseTimer = new GameTimer(APPLAUSE_TO_START_DELAY, GameTimer.TimerMode.Single);
        _applauseTimer.Elapsed += ApplauseStart;

        // The message is sent without awaiting its result.
        MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsOpened>();
      }

      var rect = _gameScene.Game.Platform.GraphicsDevice.CoordinateSystem;
      // Runs whether or not startSlot exists, so "applause" must be present in the game scene. It
      // is pinned to the coordinate system's left-bottom corner.
      _applauseScene.Model.Position = new Vector2D(rect.Left, rect.Bottom);
    }

    /// <summary>
    /// Unhooks itself before doing anything else. The body is skipped once the component is
    /// disposed or if startSlot was not found.
    /// </summary>
    private async void ApplauseStart()
    {
      if (_applauseTimer != null)
      {
        _applauseTimer.Elapsed -= ApplauseStart;
      }

      if (_startSlotScene != null && _gameScene != null && !_isDisposed)
      {
        // Waits for the "on" event to complete, so "off", the popup-closed message and the
        // cheat-area unlock all follow the applause.
        await _applauseScene.PostStateMachineEventAsync("on");

        _applauseScene.PostStateMachineEvent("off");

        MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsClosed>();

        _cheatArea.IsTouchable = true;
      }
    }

    /// <summary>
    /// Unhooks only when removal actually happens. If either scene is null, the handler stays
    /// attached.
    /// </summary>
    private void FreeResoursesTimerOnElapsed()
    {
      if (_startSlotScene != null && _gameScene != null)
      {
        _gameScene.RemoveChild(_startSlotScene);

        if (_freeResoursesTimer != null)
        {
          _freeResoursesTimer.Elapsed -= FreeResoursesTimerOnElapsed;
        }
      }
    }

    /// <summary>
    /// Detaches only the InitGame handler. The timer handlers unhook themselves when they fire.
    /// </summary>
    public override void Unsubscribe()
    {
      if (_gameStateMachine != null)
      {
        _gameStateMachine.InitGame.Entering -= InitGameOnEntering;
      }
    }
  }
}
