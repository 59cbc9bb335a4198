/*
 * Enables the two no-win-line tooltip buttons only while the game is idle and no autospin is
 * running. A HoldAction counts the blocking conditions: leaving idle and autospin start each add a
 * hold, and entering idle and autospin end each remove one. The buttons switch only when the count
 * crosses zero. Load must run before Initialize, which needs the stored scene and reels game.
 */
using Evtero;
using Evtero.SceneV2.Widgets;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using Plugin.Common.Slot.Slot;
using Slots.Common;

namespace Plugin.Common.Slot.NoWinLineTooltips
{
	internal class NoWinLinesTooltipComponent : ListenerSlotComponent,
		IListener<AutoSpinEvents.Start>,
		IListener<AutoSpinEvents.End>
	{
		public override void Load(Plugin.Common.Slot.Slot.LoadContext context)
		{
			_game = context.Game;
			_slotScene = context.Scene;
			_reelsGame = context.ReelsGame;
		}

		public override void Initialize()
		{
			_gameStateMachine = _reelsGame.GameEnvironment
				.GetGameStateMachine<GameStateMachine<SpinResponse>>();

			_leftButton = CreateTooltipButton(LEFT_LABEL_PATTERN, LEFT_TOOLTIP_PATTERN);
			_rightButton = CreateTooltipButton(RIGHT_LABEL_PATTERN, RIGHT_TOOLTIP_PATTERN);

			_enableAction = new HoldAction(DisableButtons, EnableButtons);
			// The buttons start disabled. For example, entering idle (1 to 0) enables them,
			// autospin start (0 to 1) disables them, leaving idle goes 1 to 2, entering idle goes
			// 2 to 1 and they stay disabled, and autospin end (1 to 0) enables them.
			_enableAction.Hold();
			_gameStateMachine.Idle.Entering += _enableAction.Release;
			_gameStateMachine.Idle.Exited += _enableAction.Hold;
		}

		private NoWinLinesPopupButtonBundle CreateTooltipButton(string buttonName, string progressName)
		{
			var button = _slotScene.BFSearch<Button>(buttonName);
			var progress = _slotScene.BFSearch<ProgressBar>(progressName);

			// A scene missing either widget yields null, and each later use checks for that.
			if (button != null && progress != null)
			{
				return new NoWinLinesPopupButtonBundle(_game, button, progress, _slotScene.FramePulse);
			}

			return null;
		}

		public override void Unsubscribe()
		{
			// This is null when Initialize never ran, so there is nothing to detach.
			if (_gameStateMachine != null)
			{
				_gameStateMachine.Idle.Entering -= _enableAction.Release;
				_gameStateMachine.Idle.Exited -= _enableAction.Hold;
			}
		}

		private void EnableButtons()
		{
			if (_rightButton != null)
			{
				_rightButton.Enable();
			}

			if (_leftButton != null)
			{
				_leftButton.Enable();
			}
		}

		private void DisableButtons()
		{
			if (_rightButton != null)
			{
				_rightButton.Disable();
			}

			if (_leftButton != null)
			{
				_leftButton.Disable();
			}
		}

		/// <summary>
		/// Each bundle detaches its own click and touch handlers before the base disposal runs.
		/// </summary>
		public override void Dispose()
		{
			if (_leftButton != null)
			{
				_leftButton.Dispose();
			}
			if (_rightButton != null)
			{
				_rightButton.Dispose();
			}
			base.Dispose();
		}

		public void Handle(AutoSpinEvents.Start message)
		{
			// Relies on Initialize having already created _enableAction.
			_enableAction.Hold();
		}

		public void Handle(AutoSpinEvents.End message)
		{
			_enableAction.Release();
		}

		private const string LEFT_LABEL_PATTERN = "leftLabel";
		private const string LEFT_TOOLTIP_PATTERN = "leftTooltip";

		private const string RIGHT_LABEL_PATTERN = "rightLabel";
		private const string RIGHT_TOOLTIP_PATTERN = "rightTooltip";

		private Game _game;
		private NoWinLinesPopupButtonBundle _leftButton;
		private NoWinLinesPopupButtonBundle _rightButton;
		private HoldAction _enableAction;

		private Evtero.Scene.SceneObject _slotScene;
		private BaseReelsGame _reelsGame;
		private GameStateMachine<SpinResponse> _gameStateMachine;
	}
}
