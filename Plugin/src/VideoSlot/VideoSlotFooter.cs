/*
 * Builds and drives a slot game's footer bar: a scene loaded from aspect-specific resources with
 * text fields for bet, lines, total bet, win and balance, plus buttons whose presses are forwarded
 * as public events. Callers set free-spin and auto-spin flags through setters, and those flags
 * decide what ShowSpin, ShowStop and EnableControls do to the spin button's state machine and
 * touchability. Footer12 adds four text fields from a separate free-spins scene, mirrors bet,
 * total bet and win into them while free spins run, and ignores spin and stop updates during that
 * time. WildVideos plays two video clips back to back and reports their combined length in
 * milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.SceneV2;
using Evtero.SceneV2.Resource;
using Evtero.SceneV2.Widgets;
using Plugin.Common;
using Plugin.Common.Slot.Footer;
using Plugin.Common.Slot.Footer.SpinButtons;
using Plugin.GameControls;
using Slots.Common;

namespace Plugin.VideoSlot
{
	/// <summary>
	/// Two video objects shown one after the other; the constructor turns looping off on both
	/// players so each clip plays once.
	/// </summary>
	public class WildVideos
	{
		/// <summary>
		/// Combined length of both clips in milliseconds; stays 0 until Init succeeds.
		/// </summary>
		private float m_totalDuration;

        public VideoSceneObject firstWild;

        public VideoSceneObject secondWild;

		/// <summary>
		/// The ref parameters are only read, so the fields hold copies of the references and later
		/// reassigning the caller's variables does not affect this instance.
		/// </summary>
		public WildVideos(ref VideoSceneObject firstVideo, ref VideoSceneObject secondVideo)
		{
			firstWild = firstVideo;
			secondWild = secondVideo;
			firstWild.VideoPlayer.Loop = false;
			secondWild.VideoPlayer.Loop = false;
		}

		public float Duration { get { return m_totalDuration; } }

		/// <summary>
		/// Must run before Play and Duration. Both objects are initialized before the decoder
		/// check, so on a null return they are already initialized; otherwise returns this,
		/// allowing chained calls.
		/// </summary>
		public WildVideos Init()
		{
			firstWild.Initialize();
			secondWild.Initialize();

            if (firstWild.VideoPlayer.VideoDecoder == null || secondWild.VideoPlayer.VideoDecoder == null)
            {
                return null;
            }

			// Each clip is centered on its position and sized to its decoder's frame width and
			// height.
			firstWild.Model.HPositionAlignment = HAlignment.Center;
			firstWild.Model.VPositionAlignment = VAlignment.Center;
            
            secondWild.Model.HPositionAlignment = HAlignment.Center;
            secondWild.Model.VPositionAlignment = VAlignment.Center;

            var firstVideoSize = new Size((int)firstWild.VideoPlayer.VideoDecoder.Description.FrameWidth,
                            (int)firstWild.VideoPlayer.VideoDecoder.Description.FrameHeight);
                            
            var secondVideoSize = new Size((int)secondWild.VideoPlayer.VideoDecoder.Description.FrameWidth,
                            (int)secondWild.VideoPlayer.VideoDecoder.Description.FrameHeight);

            firstWild.Model.Size = firstVideoSize;
            secondWild.Model.Size = secondVideoSize;

            // Clip length in milliseconds is frames divided by frame rate times 1000; for example,
            // 150 frames at a rate of 30 gives 150 / 30 * 1000 = 5000.
            float firstVideoDuration = firstWild.VideoPlayer.VideoDecoder.Description.TotalFrames /
                                       firstWild.VideoPlayer.VideoDecoder.Description.FrameRate * 1000;
            float secondVideoDuration = secondWild.VideoPlayer.VideoDecoder.Description.TotalFrames /
                                        secondWild.VideoPlayer.VideoDecoder.Description.FrameRate * 1000;

		    m_totalDuration = firstVideoDuration + secondVideoDuration;

			return this;
		}

		/// <summary>
		/// Fields are cleared after disposal, so any later Play, Stop or Visible call on this
		/// instance throws NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			firstWild.Dispose();
			secondWild.Dispose();
			firstWild = null;
			secondWild = null;
		}

		/// <summary>
		/// Shows the first clip and starts it from 0; its Done handler hides it and starts the
		/// second clip, and the second clip's Done handler hides both.
		/// </summary>
		public void Play()
		{
            firstWild.Visible = true;
            secondWild.Visible = false;
			firstWild.VideoPlayer.Start(0);

			firstWild.VideoPlayer.Done += () =>
			{
                firstWild.Visible = false;
                secondWild.Visible = true;
                secondWild.VideoPlayer.Start(0);
			};

			secondWild.VideoPlayer.Done += () =>
			{
                firstWild.Visible = false;
                secondWild.Visible = false;
			};
		}

		/// <summary>
		/// Halts both players without changing their visibility.
		/// </summary>
		public void Stop()
		{
			firstWild.VideoPlayer.Stop();
			secondWild.VideoPlayer.Stop();
		}

        public void Visible(bool visible)
        {
            firstWild.Visible = visible;
            secondWild.Visible = visible;
        }
	}

	/// <summary>
	/// The footer scene, its text fields and its buttons, with the button events and the
	/// spin-button state logic.
	/// </summary>
	public class Footer : IDisposableExt
	{
		/// <summary>
		/// Set by Dispose and exposed through IsDisposed.
		/// </summary>
		private bool m_isDisposed = false;
		private SceneObject m_scene;

		// Sub fonts
		private readonly TextSceneObject m_textBet;
		private readonly TextSceneObject m_textLinesCount;
		private readonly TextSceneObject m_textTotalBet;
		private readonly TextSceneObject m_textWin;
		private readonly TextSceneObject m_textFreeSpinsBalance;
		private readonly TextSceneObject m_freeSpinsCounter;
        /// <summary>
        /// Text inside the spin button that shows the auto-spin count; SetAutoSpinCount checks it
        /// for null.
        /// </summary>
        private readonly TextSceneObject _spinsCountText;
        private bool _isInFreeSpins;
        private bool _isInAutoSpins;
		/// <summary>
		/// Buttons switched on and off together by EnableControls; the spin and DOS buttons are not
		/// in this list and are handled separately.
		/// </summary>
		private readonly List<SceneObject> m_controls = new List<SceneObject>();

		// Button(s)
		private readonly SceneObject m_borderIndicator;
		private readonly Button m_maxLines;
		private readonly Button m_spin;
		private readonly Button m_DosButton;
		/// <summary>
		/// Every event starts with an empty delegate, so the button lambdas can raise them without
		/// null checks until Dispose sets them to null.
		/// </summary>
		public event Action SpinPressed = () => { };
		public event Action LongSpinPressed = () => { };
		public event Action SpinMaxLinesPressed = () => { };
		public event Action LinesDecreasePressed = () => { };
		public event Action LinesIncreasePressed = () => { };
		public event Action LinesIncreaseMaxPressed = () => { };
		public event Action LinesDecreaseMaxPressed = () => { };
		public event Action BetDecreasePressed = () => { };
		public event Action BetIncreasePressed = () => { };
		public event Action BetIncreaseMaxPressed = () => { };
		public event Action BetDecreaseMaxPressed = () => { };
		public event Action DosButtonPressed = () => { };
		public event Action PaytablePressed = () => { };
		public event Action Disposing = () => { };

		public SceneObject Scene { get { return m_scene; } }
		/// <summary>
		/// Supplies the event names posted to the spin button's state machine; it is Default after
		/// construction and can be replaced before Load.
		/// </summary>
		public SpinButtonStateIds SpinButtonStates { get; set; }

		public Footer(
			SlotsGame game,
			IContentManager contentManager,
			bool isDouble = false)
		{
			SpinButtonStates = SpinButtonStateIds.Default;

			// isDouble picks which footer scene to load; CreateAspectSpecificName fills the {0}
			// placeholder for the current screen.
			var footerResource = contentManager.Load<SceneResource>(game.DeviceScreen.CreateAspectSpecificName(isDouble ? "slot/footer/sceneDouble{0}.object" : "slot/footer/scene{0}.object"));
			var builder = new SceneBuilder(game, contentManager);
			this.m_scene = builder.BuildSceneObject<SceneObject>("root", footerResource);

			//TEMPORARY SOLUTION TO MOVE DOS BUTTON AT TOP OF ALL BUTTONS
			var tempResource = contentManager.Load<SceneResource>(game.DeviceScreen.CreateAspectSpecificName("scene{0}.object"));
			var dosScene = builder.BuildSceneObject<SceneObject>("root", tempResource);
			m_DosButton = dosScene.FindById<Button>("DosBtn");
			m_DosButton.DrawOrder = 1000;
			dosScene.RemoveAllChildren(ComponentRemoveMode.RemoveOnly);
			m_scene.AddChild(m_DosButton);
			dosScene.Dispose();

			// Connect sub fonts
			this.m_textBet = this.m_scene.FindById<TextSceneObject>("bet_text");
			this.m_textLinesCount = this.m_scene.FindById<TextSceneObject>("lines_text");
			this.m_textTotalBet = this.m_scene.FindById<TextSceneObject>("totalbet_textt");
			this.m_textWin = this.m_scene.FindById<TextSceneObject>("win_text");
			this.m_textFreeSpinsBalance = this.m_scene.FindById<TextSceneObject>("balance_text");

			// Connect button(s)
			this.m_spin = this.m_scene.FindById<Button>("spin_button");
			// For every hold-capable button, the first action raises the Long or Max event and the
			// second raises the plain event. Callbacks are given the game thread's synchronization
			// context.
			m_spin.AddBtnPressHandlers(
						1000,
						() => LongSpinPressed(),
						() => SpinPressed(),
						game.Platform.GameThreadEnvironment.SynchronizationContext, this);
			// Also binds the spin button to the hardware SpinStop game button.
			m_spin.AddGameControlHandler(GameButton.SpinStop);
			_spinsCountText = m_spin.FindById<TextSceneObject>("SpinsCountText");

			Button linesMax = this.m_scene.FindById<Button>("lines_button");
			linesMax.AddBtnPressHandlers(
						1000,
						() => LinesIncreaseMaxPressed(),
						() => LinesIncreasePressed(),
						game.Platform.GameThreadEnvironment.SynchronizationContext, this);
			linesMax.AddGameControlHandler(GameButton.IncereaseLines);
			AddControl(linesMax);

			Button linesMin = this.m_scene.FindById<Button>("linesDecrease_button");
			linesMin.AddBtnPressHandlers(
						1000,
						() => LinesDecreaseMaxPressed(),
						() => LinesDecreasePressed(),
						game.Platform.GameThreadEnvironment.SynchronizationContext, this);
			linesMin.AddGameControlHandler(GameButton.DecreaseLines);
			AddControl(linesMin);

			Button bet = this.m_scene.FindById<Button>("bet_button");
			bet.AddBtnPressHandlers(
						1000,
						() => BetIncreaseMaxPressed(),
						() => BetIncreasePressed(),
						game.Platform.GameThreadEnvironment.SynchronizationContext, this);
			bet.AddGameControlHandler(GameButton.IncreaseBet);
			AddControl(bet);

			Button betMin = this.m_scene.FindById<Button>("betDecrease_button");
			betMin.AddBtnPressHandlers(
						1000,
						() => BetDecreaseMaxPressed(),
						() => BetDecreasePressed(),
						game.Platform.GameThreadEnvironment.SynchronizationContext, this);
			betMin.AddGameControlHandler(GameButton.DecreaseBet);
			AddControl(betMin);

			// Max lines and paytable only react to Clicked, with no separate long-press action.
			this.m_maxLines = this.m_scene.FindById<Button>("maxlines_button");
			this.m_maxLines.Clicked += () => SpinMaxLinesPressed();
			m_maxLines.AddGameControlHandler(GameButton.MaxLines);
			AddControl(m_maxLines);

			Button paytable = this.m_scene.FindById<Button>("paytable_button");
			paytable.Clicked += () => PaytablePressed();
			paytable.AddGameControlHandler(GameButton.Options);
			AddControl(paytable);

			this.m_borderIndicator = this.m_scene.FindById<SceneObject>("indicator");
			this.m_freeSpinsCounter = this.m_scene.FindById<TextSceneObject>("freespins_text");

			// The DOS button starts hidden and untouchable until ShowDosButton runs.
			this.HideDosButton();
		}

		/// <summary>
		/// Adds the current invocation list of DosButtonPressed to the button. Handlers added to
		/// DosButtonPressed after this call reach the button only after another Subscribe, because
		/// delegates are immutable.
		/// </summary>
		public void Subscribe()
		{
			m_DosButton.Clicked += DosButtonPressed;
		}

		public void Unsubscribe()
		{
			m_DosButton.Clicked -= DosButtonPressed;
		}

		/// <summary>
		/// Stores the flag that ShowSpin and ShowStop use to keep max lines enabled during auto
		/// spins. It also moves the indicator to its "freespins" or "empty" state.
		/// </summary>
		public void SetFreeSpinMode(bool freeSpins)
		{
		    _isInFreeSpins = freeSpins;

			this.m_borderIndicator.StateMachine.PostEvent(new ParamEvent<FastString>(freeSpins ? "freespins" : "empty"));
		}

		/// <summary>
		/// Drives the same indicator state machine as SetFreeSpinMode, so whichever call comes last
		/// decides the indicator state.
		/// </summary>
		public void SetScatterBorderMode(bool enable)
		{
			this.m_borderIndicator.StateMachine.PostEvent(new ParamEvent<FastString>(enable ? "pickstuff" : "empty"));
		}

		public void SetFreeSpinsCounter(string counter)
		{
			this.m_freeSpinsCounter.TextLineRenderer.Text = counter;
		}

		public void HideDosButton()
		{
			m_DosButton.Visible = false;
			m_DosButton.IsTouchable = false;
		}

		/// <summary>
		/// Posts "init" to the DOS button's state machine every time the button is shown.
		/// </summary>
		public void ShowDosButton()
		{
			m_DosButton.Visible = true;
			m_DosButton.IsTouchable = true;
			m_DosButton.StateMachine.PostEvent(new ParamEvent<FastString>("init"));
		}

		#region IDisposableExt

		/// <summary>
		/// After the events are nulled, a button press routed through the constructor's lambdas
		/// would invoke null and throw. The scene is disposed only once because of the null guard.
		/// </summary>
		public void Dispose()
		{
			this.m_isDisposed = true;

			SpinPressed = null;
			LongSpinPressed = null;
			SpinMaxLinesPressed = null;
			LinesDecreasePressed = null;
			LinesIncreasePressed = null;
			LinesIncreaseMaxPressed = null;
			LinesDecreaseMaxPressed = null;
			BetDecreasePressed = null;
			BetIncreasePressed = null;
			BetIncreaseMaxPressed = null;
			BetDecreaseMaxPressed = null;
			PaytablePressed = null;
			Disposing = null;

			if (this.m_scene != null)
			{
				this.m_scene.Dispose();
				this.m_scene = null;
			}

			Utils.RemoveAllGameControlHandlers();
		}

		public bool IsDisposed { get { return this.m_isDisposed; } }

		#endregion

		/// <summary>
		/// Initializes the scene, then puts the spin button in the EnabledSpin state from
		/// SpinButtonStates, so SpinButtonStates must be set before this call.
		/// </summary>
		public void Load()
		{
			if (m_scene != null)
			{
				m_scene.Initialize();
			}

			m_spin.StateMachine.PostEvent(new ParamEvent<FastString>(SpinButtonStates.EnabledSpin));
		}

		public void Unload()
		{
			if (m_scene != null)
			{
				m_scene.Deinitialize();
			}
		}

		/// <summary>
		/// The listed controls always follow the enable flag. While auto spins are on, the spin
		/// button's touchability and state are left unchanged.
		/// </summary>
		public void EnableControls(bool enable)
		{
			foreach (var control in m_controls)
			{
				Utils.EnableControl(control, enable);
			}

            if (_isInAutoSpins) return;

			m_spin.IsTouchable = enable;
			m_spin.StateMachine.PostEvent(new ParamEvent<FastString>(enable
				? SpinButtonStates.EnabledSpin
				: SpinButtonStates.DiabledSpin));
		}

        /// <summary>
        /// Max lines is disabled only when auto spins are on outside free spins. Auto off gives
        /// enabled; auto on with free spins gives enabled; auto on without free spins gives
        /// disabled.
        /// </summary>
        public virtual void ShowSpin()
        {
            Utils.EnableControl(m_maxLines, !_isInAutoSpins || _isInFreeSpins);
            if (_isInAutoSpins) return;

            m_spin.IsTouchable = true;
            m_spin.StateMachine.PostEvent(new ParamEvent<FastString>(SpinButtonStates.EnabledSpin));
        }

		/// <summary>
		/// The stop state is disabled when requested manually, or when it is hidden outside auto
		/// spins. For example, show=false during auto spins gives EnabledStop and a touchable
		/// button. Max lines is enabled only when show is true and the max-lines rule from ShowSpin
		/// holds.
		/// </summary>
		public virtual void ShowStop(bool show, bool disableStopButtonManually = false)
		{
		    Utils.EnableControl(m_maxLines, (!_isInAutoSpins || _isInFreeSpins) && show);
			var makeDisabled = disableStopButtonManually || (!show && !_isInAutoSpins);
			m_spin.StateMachine.PostEvent(new ParamEvent<FastString>(makeDisabled
				? SpinButtonStates.DisabledStop
				: SpinButtonStates.EnabledStop));
			m_spin.IsTouchable = !makeDisabled;
		}

		public void AddControl(SceneObject control)
		{
			m_controls.Add(control);
		}

		public virtual void SetBet(int bet)
		{
			m_textBet.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(bet);
		}

		public virtual void SetTotalBet(long totalBet)
		{
			m_textTotalBet.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(totalBet);
		}

		public void SetLinesCount(int cnt)
		{
			m_textLinesCount.TextLineRenderer.Text = cnt.ToString();
		}

		public virtual void SetWin(long win)
		{
			m_textWin.Text = StringFormater.StringSeparatedByCommaFromNumber(win);
		}

		/// <summary>
		/// The balance text is optional; after setting it, its scale is adjusted by
		/// Utils.FixTextScale.
		/// </summary>
		public virtual void SetBalance(long balance)
		{
			if (m_textFreeSpinsBalance != null)
			{
				m_textFreeSpinsBalance.Text = StringFormater.StringSeparatedByCommaFromNumber(balance);
				Utils.FixTextScale(m_textFreeSpinsBalance);
			}
		}

		/// <summary>
		/// Centers the indicator horizontally over relatedObject and keeps its Y. For example, a
		/// related X of 100 with width 200 and an indicator width of 50 gives 100 + 100 - 25 = 175.
		/// </summary>
		public void ChangeIndicatorPosition(SceneObject relatedObject)
		{
			var indicator = this.Scene.FindById<SceneObject>("indicator");
			if (indicator != null)
			{
				var relObjMiddle = relatedObject.Model.Size.Width * 0.5f;
				var indicatorMiddle = indicator.Model.Size.Width * 0.5f;
				indicator.Model.Position = new Vector2D(relatedObject.Model.Position.X + relObjMiddle - indicatorMiddle,
					indicator.Model.Position.Y);
			}
		}

        /// <summary>
        /// Only stores the flag; buttons change on the next EnableControls, ShowSpin or ShowStop
        /// call.
        /// </summary>
        public void SetAutoSpinMode(bool autoSpins)
        {
            _isInAutoSpins = autoSpins;
        }

        /// <summary>
        /// A count of zero clears the text; other counts are formatted with the invariant culture.
        /// </summary>
        public void SetAutoSpinCount(long count)
        {
            if (_spinsCountText != null)
            {
                _spinsCountText.Text = count == 0 ? string.Empty : count.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

	/// <summary>
	/// Clipping is turned off on all four free-spins texts so text can extend past its box;
	/// FixScale then shrinks long values.
	/// </summary>
	public class Footer12 : Footer
	{
		private bool m_freeSpinsRunning;
		private TextSceneObject m_textFreeSpinsBet;
		private TextSceneObject m_textFreeSpinsBalance;
		private TextSceneObject m_textFreeSpinsTotalBet;
		private TextSceneObject m_textFreeSpinsWin;

		/// <summary>
		/// freeSpinsScene must contain objects with the ids bet, balance, totalbet and win.
		/// </summary>
		public Footer12(SlotsGame game, SceneObject freeSpinsScene, IContentManager contentManager)
			: base(game, contentManager)
		{
			this.m_textFreeSpinsBet = freeSpinsScene.FindById<TextSceneObject>("bet");
			this.m_textFreeSpinsBalance = freeSpinsScene.FindById<TextSceneObject>("balance");
			this.m_textFreeSpinsTotalBet = freeSpinsScene.FindById<TextSceneObject>("totalbet");
			this.m_textFreeSpinsWin = freeSpinsScene.FindById<TextSceneObject>("win");
			m_textFreeSpinsBet.TextLineRenderer.Clip = false;
			m_textFreeSpinsBalance.TextLineRenderer.Clip = false;
			m_textFreeSpinsTotalBet.TextLineRenderer.Clip = false;
			m_textFreeSpinsWin.TextLineRenderer.Clip = false;
		}

		/// <summary>
		/// While free spins are running, spin and stop updates are ignored, here and in ShowStop.
		/// </summary>
		public override void ShowSpin()
		{
            if (!m_freeSpinsRunning) base.ShowSpin();
		}

		public override void ShowStop(bool show, bool disableStopButtonManually = false)
		{
            if (!m_freeSpinsRunning) base.ShowStop(show, disableStopButtonManually);
		}

		public void OnFreeSpinsStarted()
		{
			m_freeSpinsRunning = true;
            ShowStop(false);
		}

		public void OnFreeSpinsFinished()
		{
			m_freeSpinsRunning = false;
		}

		/// <summary>
		/// Writes only the free-spins balance text, whatever the mode, and never calls the base
		/// method, so the footer's own balance text is not updated.
		/// </summary>
		public override void SetBalance(long balance)
		{
			this.m_textFreeSpinsBalance.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(balance);
			this.FixScale(m_textFreeSpinsBalance);
		}

		/// <summary>
		/// The footer text is always updated. The overlay text is updated only while free spins
		/// run, so a value set before OnFreeSpinsStarted shows in the overlay only after the next
		/// call.
		/// </summary>
		public override void SetBet(int bet)
		{
            base.SetBet(bet);
			if (m_freeSpinsRunning)
			{
				m_textFreeSpinsBet.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(bet);
				FixScale(m_textFreeSpinsBet);
			}
		}

		public override void SetTotalBet(long totalBet)
		{
            base.SetTotalBet(totalBet);
			if (m_freeSpinsRunning)
			{
				m_textFreeSpinsTotalBet.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(totalBet);
				this.FixScale(m_textFreeSpinsTotalBet);
			}
		}

		public override void SetWin(long win)
		{
            base.SetWin(win);
			if (m_freeSpinsRunning)
			{
				m_textFreeSpinsWin.TextLineRenderer.Text = StringFormater.StringSeparatedByCommaFromNumber(win);
				this.FixScale(m_textFreeSpinsWin);
			}
		}

		/// <summary>
		/// Shrinks the text uniformly to fit 90% of its box width. For example, a 200-wide box
		/// gives a limit of 180, and 240-wide text gets scale 0.75. Otherwise the scale returns to
		/// 1, so a short value after a long one is drawn at full size. The maxWidth &gt; 0 check
		/// skips zero-width boxes and guarantees a nonzero divisor.
		/// </summary>
		private void FixScale(TextSceneObject textScObj)
		{
			//Hack to avoid text out of border
			var maxWidth = textScObj.Model.Size.Width * .9f;
			var currentWidth = textScObj.TextLineRenderer.TextBounds.Width;
			if (maxWidth > 0 && currentWidth > maxWidth)
			{
				var scale = maxWidth / currentWidth;
				textScObj.Model.Scale = new Vector2D(scale, scale);
			}
			else
			{
				textScObj.Model.Scale = Vector2D.One;
			}
		}
	}
}
