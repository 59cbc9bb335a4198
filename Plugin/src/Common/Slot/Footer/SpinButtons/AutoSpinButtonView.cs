/*
 * Drives the spin button when auto spin is available, turning it into a start/stop control for
 * auto spin. From construction until Disposing it listens on the event aggregator, tracking
 * _isInAutoSpin and _isInFreeSpin from auto-spin and free-spin messages and choosing StateIds from
 * their combination. While auto spin runs, the ToDisabledSpin, ToEnabledSpin and ToDisabledStop
 * overrides all show the enabled Stop look instead, so the player can still stop it. A click in
 * that state, or an OutOfCoins message, sends StopAutoSpinPressed.
 */
using Evtero.SceneV2.Widgets;
using static Plugin.Common.Slot.Events.AutoSpinEvents;
using static Plugin.Common.Slot.Events.FooterEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using Slots.Common;
using Evtero.Scene;
using System.Globalization;

namespace Plugin.Common.Slot.Footer.SpinButtons
{
	public class AutoSpinButtonView : SpinButtonView,
		//auto spin events
		IListener<CountUpdate>,
		IListener<Start>, IListener<Resume>,
		IListener<End>,
		//free spins events
		IListener<ReelsEngine.EventArgs.FreeSpins.Recovery>, IListener<ReelsEngine.EventArgs.FreeSpins.UpdateCount>, IListener<ReelsEngine.EventArgs.FreeSpins.End>,
		IListener<OutOfCoins>
	{
		private readonly TextSceneObject _spinsCountText;
		protected readonly IEventAggregator _eventAggregator;

		protected bool _isInAutoSpin;
		protected bool _isInFreeSpin;

		public AutoSpinButtonView(Button button, IEventAggregator eventAggregator)
			: base(button, SpinButtonStateIds.AutoSpin)
		{
			_eventAggregator = eventAggregator;
			_spinsCountText = button.FindById<TextSceneObject>("SpinsCountText");
			_eventAggregator.AddListener(this);

			Disposing += AutoSpinButtonView_Disposing;
		}

		private void AutoSpinButtonView_Disposing()
		{
			// Detaches itself first, so the listener is removed from the aggregator only once.
			Disposing -= AutoSpinButtonView_Disposing;
			_eventAggregator.RemoveListener(this);
		}

		#region IListener<T> Members

		public void Handle(CountUpdate message)
		{
			_spinsCountText.Text = message.Count.ToString(CultureInfo.InvariantCulture);
		}

		public void Handle(Start message)
		{
			StateIds = SpinButtonStateIds.ActiveAutoSpin;
			ToEnabledStop();
			_isInAutoSpin = true;
			_spinsCountText.TextLineRenderer.Text = message.Count.ToString(CultureInfo.InvariantCulture);
		}

		public void Handle(Resume message)
		{
			StateIds = SpinButtonStateIds.ActiveAutoSpin;
			ToEnabledStop();
			_isInAutoSpin = true;
			_spinsCountText.TextLineRenderer.Text = message.Count.ToString(CultureInfo.InvariantCulture);
		}

		public void Handle(End message)
		{
			StateIds = SpinButtonStateIds.AutoSpin;
			_isInAutoSpin = false;
			ToEnabledSpin();
			_spinsCountText.TextLineRenderer.Text = string.Empty;
		}

		public void Handle(ReelsEngine.EventArgs.FreeSpins.Recovery message)
		{
			_isInFreeSpin = true;
			StateIds = SpinButtonStateIds.AutoSpinOnFreeSpins;
		}

		public void Handle(ReelsEngine.EventArgs.FreeSpins.UpdateCount message)
		{
			_isInFreeSpin = true;
			// A free-spin count update keeps the active look when auto spin was already running
			// when the update arrived.
			StateIds = _isInAutoSpin
						   ? SpinButtonStateIds.ActiveAutoSpinOnFreeSpins
						   : SpinButtonStateIds.AutoSpinOnFreeSpins;
		}

		public void Handle(ReelsEngine.EventArgs.FreeSpins.End message)
		{
			_isInFreeSpin = false;
			StateIds = _isInAutoSpin ? SpinButtonStateIds.ActiveAutoSpin : SpinButtonStateIds.AutoSpin;
		}

		public void Handle(OutOfCoins message)
		{
			StateIds = SpinButtonStateIds.AutoSpin;
			// Stop is requested only if auto spin was running; the state and the counter text are
			// reset either way.
			if (_isInAutoSpin)
			{
				_eventAggregator.SendMessageAsync<StopAutoSpinPressed>();
			}

			_isInAutoSpin = false;
			_spinsCountText.TextLineRenderer.Text = string.Empty;
		}
		#endregion

		/// <summary>
		/// There are three cases. Outside auto spin, the base handles the click. With a pending
		/// skip (_isSkip from the base view), the button returns to its spin look and the base
		/// handles the click. Otherwise auto spin is stopped here.
		/// </summary>
		protected override void DoClick()
		{
			if (!_isInAutoSpin)
			{
				base.DoClick();
				return;
			}

			if (_isSkip)
			{
				ToEnabledSpin();
				base.DoClick();
				return;
			}

			// The flag is cleared before ToDisabledStop, so that override falls through to the
			// base disabled Stop instead of redirecting to the enabled one, and the button shows
			// as disabled.
			_isInAutoSpin = false;
			_spinsCountText.TextLineRenderer.Text = string.Empty;
			StateIds = _isInFreeSpin ? SpinButtonStateIds.AutoSpinOnFreeSpins : SpinButtonStateIds.AutoSpin;
			ToDisabledStop();
			_eventAggregator.SendMessageAsync<StopAutoSpinPressed>();
		}

		protected override void DoLongClick()
		{
			// A long press is ignored while auto spin runs.
			if (!_isInAutoSpin)
			{
				base.DoLongClick();
			}
		}

		public override void ToDisabledSpin()
		{
			if (!_isInAutoSpin)
			{
				base.ToDisabledSpin();
				return;
			}

			base.ToEnabledStop();
		}

		public override void ToEnabledSpin()
		{
			// A pending skip is cleared in both branches, including while auto spin runs.
			_isSkip = false;
			if (!_isInAutoSpin)
			{
				base.ToEnabledSpin();
				return;
			}

			base.ToEnabledStop();
		}

		public override void ToDisabledStop()
		{
			if (!_isInAutoSpin)
			{
				base.ToDisabledStop();
				return;
			}
			base.ToEnabledStop();
		}
	}
}
