/*
 * Controls the reel footer. The constructor finds its labels and buttons in the scene by id and
 * turns presses of the spin, max lines, bet, lines and paytable buttons into event aggregator
 * messages. Callers report game state through the Set*Mode and To* methods, and the mode flags
 * those methods set decide which message a click sends and which controls are enabled. A skip
 * state set by ToSkip makes the next click on the spin or max lines button send a skip trigger
 * instead. Load and Unload initialize and deinitialize the scene, and Dispose releases it together
 * with the spin button.
 */
using System;
using System.Collections.Generic;

using System.Threading;
using Evtero;
using Evtero.Events;
using XLog;

using Evtero.Actions;
using Evtero.Scene;
using Evtero.SceneV2.Widgets;

using static Plugin.Common.Slot.Events.SlotEvents;
using static Plugin.Common.Slot.Events.FooterEvents;
using Slots.Common;
using Slots.Common.Utils;
using Plugin.Common.Slot.Events;
using Plugin.Common.Slot.Footer.SpinButtons;
using Plugin.Common.Slot.Footer.SpinButtons.MaxLines;
using Plugin.GameControls;

namespace Plugin.Common.Slot.Footer
{
	/// <summary>
	/// Footer для рилов с двумя состояниями spin и stop. Реагирует на пользовательские и системные события интерфейса.
	/// </summary>
	public class SpinStopFooter : IDisposableExt
	{
		#region Controls
		protected readonly IEventAggregator _eventAggregator;
		private bool _isDisposed;
		public SceneObject Scene { get; protected set; }
		protected readonly TextSceneObject _textBet;
		private readonly TextSceneObject _textLinesCount;
		protected readonly TextSceneObject _textTotalBet;
		protected readonly TextSceneObject _textWin;
		private readonly TextSceneObject _textFreeSpinsBalance;
		private readonly TextSceneObject _freeSpinsCounter;
		private readonly TextSceneObject _textScatterInfo;
		protected readonly SceneObject _borderIndicator;
		protected readonly SpinButtonView _spinButtonView;
		protected readonly MaxLinesView _maxLinesView;
		#endregion

		#region State
		public bool IsFreeSpins { get { return _isInFreeSpin; } }
		public bool IsReSpins { get { return _isInReSpin; } }
		public bool IsAutoSpins { get { return _isInAutoSpin; } }
		protected bool _isInAutoSpin;
		protected bool _isInFreeSpin;
		protected bool _isInReSpin;
		private bool _isPaysBothWaysEnabled;
		/// <summary>
		/// True only in the idle spin state set by ToIdleSpin; DoClick sends SpinPressed when it is
		/// set and StopPressed otherwise.
		/// </summary>
		protected bool _isSpin;
		/// <summary>
		/// Set by ToSkip and consumed by the next spin or max lines click in OnSkipClicked;
		/// DisableSkip also clears it.
		/// </summary>
		private bool _isSkip;

		/// <summary>
		/// Используется для воспроизведения анимации Infobox.
		/// </summary>
		protected System.Action HideInfoAction = () => { };

		/// <summary>
		/// Инфо-бокс.
		/// </summary>
		protected SceneObject _infoSceneObject;

		/// <summary>
		/// May be absent from the scene, so SetPaysBothWaysEnable checks it for null before use.
		/// </summary>
		protected SceneObject _paysBothWaysSceneObject;
		#endregion

		/// <summary>
		/// Создает объект для доступа и управления элементами объекта сцены.
		/// </summary>
		public SpinStopFooter(SceneObject footerSceneObject, bool autoSpinEnabled, bool maxBetEnabled, IEventAggregator eventAggregator)
		{
			// Assigned first because CreateAutoSpinButtonView passes it to the view and
			// ProcessLinesButtons sends through it.
			_eventAggregator = eventAggregator;
			Scene = footerSceneObject;

			// The auto-spin view subscribes itself to the aggregator; both kinds of view report
			// presses through Click and LongClick.
			_spinButtonView = autoSpinEnabled ? CreateAutoSpinButtonView(footerSceneObject) : CreateSpinButtonView(footerSceneObject);
			_spinButtonView.Click += DoClick;
			_spinButtonView.LongClick += DoLongClick;

			_maxLinesView = new MaxLinesView(Scene.FindById<Button>("maxlines_button"), maxBetEnabled);
			_maxLinesView.Button.Clicked += OnMaxLinesClicked;
			_maxLinesView.Button.AddGameControlHandler(GameButton.MaxLines);

			Game game = Scene.Game;

			_textBet = Scene.FindById<TextSceneObject>("bet_text"); ;
			_textLinesCount = Scene.FindById<TextSceneObject>("lines_text");
			_textTotalBet = Scene.FindById<TextSceneObject>("totalbet_textt");
			_textWin = Scene.FindById<TextSceneObject>("win_text");
			_textFreeSpinsBalance = Scene.FindById<TextSceneObject>("balance_text");
			// This virtual call runs from the constructor, so an override executes before the
			// deriving class's constructor body and sees that class's fields still unset.
			ProcessLinesButtons();

			Button btn = Scene.FindById<Button>("bet_button");
			// The first delegate sends the max variant and the second sends the single step; the
			// game thread's synchronization context is passed along, and the button also joins
			// _controls.
			btn.AddBtnPressHandlers(1000,
					() => _eventAggregator.SendMessageAsync<BetIncreaseMaxPressed>(),
					() => _eventAggregator.SendMessageAsync<BetIncreasePressed>(),
					game.Platform.GameThreadEnvironment.SynchronizationContext,
					this);
			btn.AddGameControlHandler(GameButton.IncreaseBet);
			_controls.Add(btn);

			btn = Scene.FindById<Button>("betDecrease_button");
			btn.AddBtnPressHandlers(1000,
					() => _eventAggregator.SendMessageAsync<BetDecreaseMaxPressed>(),
					() => _eventAggregator.SendMessageAsync<BetDecreasePressed>(),
					game.Platform.GameThreadEnvironment.SynchronizationContext,
					this);
			btn.AddGameControlHandler(GameButton.DecreaseBet);
			_controls.Add(btn);

			btn = Scene.FindById<Button>("paytable_button");
			btn.Clicked += delegate { _eventAggregator.SendMessageAsync<PaytablePressed>(); };
			btn.AddGameControlHandler(GameButton.Options);
			_controls.Add(btn);

			_borderIndicator = Scene.FindById<SceneObject>("indicator");
			_freeSpinsCounter = Scene.FindById<TextSceneObject>("freespins_text");
			_textScatterInfo = Scene.FindById<TextSceneObject>("InfoText");
			_infoSceneObject = Scene.FindById<SceneObject>("box");
			_paysBothWaysSceneObject = Scene.FindById<SceneObject>("pays_both_ways_box");
		}

		#region Controls event handlers
		protected virtual void DoClick()
		{
			// A pending skip takes the whole click; otherwise the pays-both-ways box is hidden
			// before the spin or stop message is sent.
			if (OnSkipClicked())
			{
				return;
			}

			SetPaysBothWaysEnable(false, true);
			if (_isSpin)
			{
				_eventAggregator.SendMessageAsync<SpinPressed>();
				return;
			}

			_eventAggregator.SendMessageAsync<StopPressed>();
		}

		/// <summary>
		/// Shared by the spin and max lines buttons. When a skip is pending, it clears the skip,
		/// disables max lines, shows the disabled skip look, sends SkipEvents.Triggered and reports
		/// the click as consumed.
		/// </summary>
		private bool OnSkipClicked()
		{
			if (_isSkip)
			{
				_isSkip = false;
				_maxLinesView.Enable(false);
				_spinButtonView.ToDisabledSkip();
				_eventAggregator.SendMessageAsync<Events.SkipEvents.Triggered>();
				return true;
			}

			return false;
		}

		protected void DoLongClick()
		{
			SetPaysBothWaysEnable(false, true);
			// A long spin starts only from the idle spin state outside free spins and re-spins,
			// and it first hides any info box left open by ShowInfoMessage.
			if (_isSpin && !_isInFreeSpin && !_isInReSpin)
			{
				HideInfoAction();
				_eventAggregator.SendMessageAsync<LongSpinPressed>();
			}
		}

		private void OnMaxLinesClicked()
		{
			if (OnSkipClicked())
			{
				return;
			}

			// The message carries _isSpin so listeners can tell a press in idle spin from a press
			// in any other state.
			_eventAggregator.SendMessageAsync(new MaxLinesPressed(_isSpin));
		}

		/// <summary>
		/// Создает объект, управляющий кнопкой "Spin". Переопределяется в более универсальных компонентах.
		/// </summary>
		protected virtual SpinButtonView CreateSpinButtonView(SceneObject sceneObject)
		{
			return new SpinButtonView(SpinButtonViewHelper.FindSpinButton(sceneObject));
		}

		/// <summary>
		/// Создает объект, управляющий кнопкой "Auto Spin". Переопределяется в более универсальных компонентах.
		/// </summary>
		protected virtual SpinButtonView CreateAutoSpinButtonView(SceneObject sceneObject)
		{
			return new AutoSpinButtonView(SpinButtonViewHelper.FindSpinButton(sceneObject), _eventAggregator);
		}

		protected const string LINE_PLUS_BUTTON_PATTERN = "lines_button";
		protected const string LINE_MINUS_BUTTON_PATTERN = "linesDecrease_button";

		/// <summary>
		/// Инициализация кнопок +/- для выбора количества линий.
		/// </summary>
		protected virtual void ProcessLinesButtons()
		{
			Game game = Scene.Game;

			Button btn = Scene.FindById<Button>(LINE_PLUS_BUTTON_PATTERN);
			if (btn != null)
			{
				btn.AddBtnPressHandlers(1000,
						() => _eventAggregator.SendMessageAsync<LinesIncreaseMaxPressed>(),
						() => _eventAggregator.SendMessageAsync<LinesIncreasePressed>(),
						game.Platform.GameThreadEnvironment.SynchronizationContext,
						this);
				btn.AddGameControlHandler(GameButton.IncereaseLines);
				_controls.Add(btn);
			}

			btn = Scene.FindById<Button>(LINE_MINUS_BUTTON_PATTERN);
			if (btn != null)
			{
				btn.AddBtnPressHandlers(1000,
						() => _eventAggregator.SendMessageAsync<LinesDecreaseMaxPressed>(),
						() => _eventAggregator.SendMessageAsync<LinesDecreasePressed>(),
						game.Platform.GameThreadEnvironment.SynchronizationContext,
						this);
				btn.AddGameControlHandler(GameButton.DecreaseLines);
				_controls.Add(btn);
			}
		}
		#endregion

		#region Interface implementation
		public void SetFreeSpinMode(bool enable)
		{
			_isInFreeSpin = enable;
			// The flag is set before SetPaysBothWaysEnable, so entering free spins leaves the box
			// untouched because the call returns at its guard. Leaving free spins with the box
			// enabled and no re-spin posts "default".
			_borderIndicator.StateMachine.PostEvent(new ParamEvent<FastString>(enable ? "freespins" : "empty"));

			SetPaysBothWaysEnable(false, false);
		}

		public void SetPaysBothWaysEnable(bool enable, bool isNeedHide = false)
		{
			/// Block show PaysBothWays while FreeSpin
			if (_isPaysBothWaysEnabled == enable || _isInFreeSpin || _isInReSpin)
			{
				return;
			}

			// Reached only on a real change outside free spins and re-spins. On disable,
			// isNeedHide picks "hide" over "default", so a spin click, which passes (false, true)
			// after the box was enabled, posts "hide".
			_isPaysBothWaysEnabled = enable;

			if (_paysBothWaysSceneObject != null && _paysBothWaysSceneObject.StateMachine != null)
			{
				_paysBothWaysSceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(enable ? "show" : isNeedHide ? "hide" : "default"));
			}
		}

		public void SetReSpinMode(bool enable)
		{
			_isInReSpin = enable;
		}

		/// <summary>
		/// Empty hooks for subclasses; SetAdditionalFreeSpinsMode, SetTotalWin and
		/// SetInitMultiplierCount do nothing here.
		/// </summary>
		public virtual void SetAdditionalFreeSpinsMode(bool enable)
		{
			
		}
		public virtual void SetTotalWin(long totalWin)
		{
		}

		public virtual void SetInitMultiplierCount(int count)
		{

		}

		public virtual void SetAutoSpinMode(bool enable)
		{
			// Only the flag changes; the buttons reflect it at the next To* call.
			_isInAutoSpin = enable;
		}

		public void SetScatterMode(bool enable)
		{
			_borderIndicator.StateMachine.PostEvent(new ParamEvent<FastString>(
					enable ? "pickstuff" : "empty"));
		}

		public void SetScatterInfo(string info)
		{
			_textScatterInfo.TextLineRenderer.Text = info;
		}

		public virtual void SetFreeSpinsCounter(int counter, long totalFreeSpins, int increasingFreeSpinMultiplier = 1)
		{
			// Only counter is shown here; totalFreeSpins and increasingFreeSpinMultiplier are left
			// to overrides.
			_freeSpinsCounter.TextLineRenderer.Text = counter.ToString();
		}
		#endregion

		#region Resources

		#region IDisposableExt Members
		/// <summary>
		/// Marks the footer as disposed, then disposes the scene and nulls it so later Load and
		/// Unload calls skip it. It detaches the spin button handlers before disposing that view,
		/// and then clears game control handlers through Utils.
		/// </summary>
		public virtual void Dispose()
		{
			_isDisposed = true;

			if (Scene != null)
			{
				Scene.Dispose();
				Scene = null;
			}

			if (_spinButtonView != null)
			{
				_spinButtonView.Click -= DoClick;
				_spinButtonView.LongClick -= DoLongClick;
				_spinButtonView.Dispose();
			}

			Utils.RemoveAllGameControlHandlers();
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		public void Load()
		{
			if (Scene != null)
				Scene.Initialize();
		}

		public void Unload()
		{
			if (Scene != null)
				Scene.Deinitialize();
		}

		#endregion

		#region Event
		public event Action Disposing = delegate { };
		#endregion
		#endregion

		#region Collections
		/// <summary>
		/// Holds the bet, bet decrease and paytable buttons, plus the lines buttons when they are
		/// found; the To* methods enable or disable them together.
		/// </summary>
		protected readonly List<SceneObject> _controls = new List<SceneObject>();
		#endregion

		#region Public methods
		public virtual void ToIdleSpin()
		{
			_isSpin = true;
			_spinButtonView.ToEnabledSpin();
			// Max lines stays usable unless auto spin runs outside free spins and re-spins. For
			// example, auto on with free spins and re-spins off gives false || (false || false) =
			// false.
			_maxLinesView.Enable(_isInFreeSpin || (!_isInAutoSpin || _isInReSpin));
			foreach (SceneObject control in _controls)
			{
				// The other controls are usable only when no auto, free or re-spin mode is active.
				control.EnableControl(!_isInFreeSpin && !_isInAutoSpin && !_isInReSpin);
			}
		}

		public virtual void ToBusySpin()
		{
			_isSpin = false;
			_spinButtonView.ToDisabledSpin();
			_maxLinesView.Enable(false);
			foreach (SceneObject control in _controls)
			{
				control.EnableControl(false);
			}
		}

		public virtual void ToIdleStop()
		{
			_isSpin = false;
			_spinButtonView.ToEnabledStop();
			_maxLinesView.Enable(_isInFreeSpin || (!_isInAutoSpin || _isInReSpin));
			foreach (SceneObject control in _controls)
			{
				control.EnableControl(false);
			}
		}

		public virtual void ToSkip()
		{
			_isSpin = false;
			_isSkip = true;
			// The _controls keep their current state; max lines is enabled because its click also
			// triggers the skip.
			_spinButtonView.ToEnabledSkip();
			_maxLinesView.Enable(true);
		}

		public void DisableSkip()
		{
			// Clears a pending skip without changing the button's look.
			_isSkip = false;
		}

		public virtual void ToBusyStop()
		{
			_isSpin = false;
			_spinButtonView.ToDisabledStop();
			_maxLinesView.Enable(false);
			foreach (SceneObject control in _controls)
			{
				control.EnableControl(false);
			}
		}

		public virtual void SetBet(long bet)
		{
			if (_textBet != null)
				_textBet.Text = StringFormater.StringSeparatedByCommaFromNumber(bet);
		}

		public void SetTotalBet(long totalBet)
		{
			if (_textTotalBet != null)
				_textTotalBet.Text = StringFormater.StringSeparatedByCommaFromNumber(totalBet);
		}

		public void SetLinesCount(long cnt)
		{
			if (_textLinesCount != null)
				_textLinesCount.Text = cnt.ToString();
		}

		public virtual void SetWin(long win, long freeSpinsAmount = 0)
		{
			_textWin.Text = StringFormater.StringSeparatedByCommaFromNumber(win);
			// Expects win_text to be present, unlike the null-checked bet, lines and balance
			// labels; the scale is fixed after each text change.
			_textWin.FixTextScale();
		}

		public virtual void ResetWin()
		{
			// Writes a plain "0" without the number formatting or scale fix that SetWin applies.
			_textWin.Text = "0";
		}

		public virtual void SetBalance(long balance)
		{
			if (_textFreeSpinsBalance != null)
			{
				_textFreeSpinsBalance.Text = StringFormater.StringSeparatedByCommaFromNumber(balance);
				_textFreeSpinsBalance.FixTextScale();
			}
		}

		public virtual void OnReelsAccelerate()
		{
			HideInfoAction();
		}

		/// <summary>
		/// Отображает INFO-бокс.
		/// </summary>
		public bool ShowInfoMessage(string eventName = "show", bool autoHided = false)
		{
			// Returns false when the scene has no box; otherwise copies the total bet text into
			// the box's text_coins label, if both exist.
			if (_infoSceneObject == null) return false;
			TextSceneObject textCoins = _infoSceneObject.FindById<TextSceneObject>("text_coins");
			if (textCoins != null && _textTotalBet != null)
			{
				textCoins.TextLineRenderer.Text = _textTotalBet.TextLineRenderer.Text;
			}

			_infoSceneObject.StateMachine.PostEvent(new ParamEvent<FastString>(eventName));
			// Unless the box hides by itself, this arms HideInfoAction to post "hide" once and
			// then reset itself to a no-op. The first of DoLongClick or OnReelsAccelerate to run
			// afterwards hides the box, and later calls do nothing.
			if (!autoHided)
			{
				HideInfoAction = () => {
							_infoSceneObject.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
							HideInfoAction = () => { };	
					};
			}
			return true;
		}

		public virtual void MoveIndicator(Vector2D offset)
		{
			// Shifts the indicator by offset from its current position, so repeated calls add up.
			_borderIndicator.Model.Position += offset;
		}
		#endregion
	}
}
