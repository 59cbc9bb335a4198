/*
 * Base for free-spin listeners that drives the free-spins background scene and its sound through
 * the free-spin cycle. The background is fetched from the current slot on first use and cached.
 * Its first sound child is found once and moved out to sit under the slot itself, and it stays
 * there until ShowFreeSpinsBg puts it back. Start plays that sound and End stops it. Scatter and
 * recovery messages switch the background's state machine between the default, show and gift
 * states, and Dispose releases both cached objects after the base cleanup.
 */
using BrivaRix.Common.Screens;
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Scene;
using Plugin.Common.NameConventions;
using Plugin.Common.Slot;
using static Plugin.Common.Slot.Events.AutoSpinEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine.BaseGame;
using Recovery = ReelsEngine.EventArgs.FreeSpins.Recovery;
using Slots.Common;
using System.Linq;
using System.Threading;

namespace BrivaRix.Common.Stages.Slot.SlotListeners
{

	public abstract class AbstractFreeSpinListenerListener: PopupSlotListener,
	IListener<Start>,
	IListener<End>,
	IListener<ScatterIsStarted>,
	IListener<ScatterIsFinished>,
	IListener<Recovery>
	{
		protected GraphicsSlotGame<BaseReelsGame> _currentSlot;

		/// <summary>
		/// Both fields stay null until they are first read through their properties, and both are
		/// disposed with this listener.
		/// </summary>
		private SceneObject _freeSpinsBg;
		private BaseSoundSceneObject _freeSpinsBgSound;

		protected IComponentManager _componentManager;

		protected AbstractFreeSpinListenerListener(IComponentManager componentManager, ScreenFactory screenFactory, IViewContext screen, GraphicsSlotGame<BaseReelsGame> currentSlot, CancellationToken cancellationToken, IEventAggregator eventAggregator)
			: base(componentManager, screenFactory, screen, cancellationToken, eventAggregator)
		{
			_currentSlot = currentSlot;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			_freeSpinsBg.DisposeIfNotNull();
			_freeSpinsBgSound.DisposeIfNotNull();
		}

		/// <summary>
		/// The background is fetched from the slot on first use; while the slot returns null, the
		/// fetch is repeated on every read.
		/// </summary>
		protected SceneObject FreeSpinsBg
		{
			get
			{
				if (_freeSpinsBg == null)
					_freeSpinsBg = _currentSlot.GetFreeSpinsBackground();

				return _freeSpinsBg;
			}
		}

		protected BaseSoundSceneObject FreeSpinsBgSound
		{
			get
			{
				// On the first successful lookup the sound is moved at once to sit under the slot.
				// The nested ExtractFreeSpinsBgSound reads this property again, but the field is
				// already set by then, so the call does not recurse.
				if (_freeSpinsBgSound == null && FreeSpinsBg != null)
				{
					_freeSpinsBgSound = FreeSpinsBg.FindByType<BaseSoundSceneObject>().FirstOrDefault();

					if (_freeSpinsBgSound != null)
						ExtractFreeSpinsBgSound();
				}

				return _freeSpinsBgSound;
			}
		}

		/// <summary>
		/// Stops the sound and moves it from the background to the slot; DoNotDispose keeps the
		/// sound object alive across the move.
		/// </summary>
		protected void ExtractFreeSpinsBgSound()
		{
			if (FreeSpinsBgSound != null)
			{
				FreeSpinsBgSound.Stop();
				FreeSpinsBg.RemoveChild(FreeSpinsBgSound, ComponentRemoveMode.DoNotDispose);
				_currentSlot.AddChild(FreeSpinsBgSound);
			}
		}

		/// <summary>
		/// This is the reverse of ExtractFreeSpinsBgSound: it stops the sound and puts it back
		/// under the background, which ShowFreeSpinsBg does before it changes the background state.
		/// </summary>
		protected void InlineFreeSpinsBgSound()
		{
			if (FreeSpinsBgSound != null)
			{
				FreeSpinsBgSound.Stop();
				_currentSlot.RemoveChild(FreeSpinsBgSound, ComponentRemoveMode.DoNotDispose);
				FreeSpinsBg.AddChild(FreeSpinsBgSound);
			}
		}

		/// <summary>
		/// Reads the current spin result, or the last spin result in the game response when there
		/// is no current one. The result is true only while gift spins remain and none has produced
		/// free spins: giftFreeSpins 3 with a count of 0 gives true, and the same with a count of 1
		/// gives false.
		/// </summary>
		protected bool IsGiftFreeSpins()
		{
			var calcResult = _currentSlot.ResponseWrapper.SpinResult != null
				? _currentSlot.ResponseWrapper.SpinResult
				: _currentSlot.ResponseWrapper.GameResponse.lastSpinResult;

			return calcResult.giftFreeSpins > 0 && calcResult.freeSpinsDuringGiftFreeSpinsCount == 0;
		}

		public void Handle(Start message)
		{
			if (FreeSpinsBgSound != null)
				FreeSpinsBgSound.Play();
		}

		public virtual void Handle(End message)
		{
			if (FreeSpinsBgSound != null)
				FreeSpinsBgSound.Stop();
		}

		/// <summary>
		/// During free spins a scatter turns off the gift look of the background.
		/// </summary>
		public virtual void Handle(ScatterIsStarted message)
		{
			if (_currentSlot.SlotStateListener.IsFreeSpins && FreeSpinsBg != null)
				FreeSpinsBg.PostStateMachineEvent(NameConvention.Slot.BgGiftDisabled);
		}

		/// <summary>
		/// Returns the sound to the background first. The default state is then posted before the
		/// show or gift state, so the background always passes through default.
		/// </summary>
		protected void ShowFreeSpinsBg(bool isGiftSpins = false)
		{
			InlineFreeSpinsBgSound();

			if (FreeSpinsBg != null)
			{
				FreeSpinsBg.PostStateMachineEvent(NameConvention.Slot.BgDefaultState);
				FreeSpinsBg.PostStateMachineEvent(isGiftSpins ? NameConvention.Slot.BgGiftEnabled : NameConvention.Slot.BgFsShowState);
			}
		}

		/// <summary>
		/// Resets the background to its default state and moves the sound back out to the slot;
		/// nothing happens when the slot has no background.
		/// </summary>
		protected void HideFreeSpinsBg()
		{
			if (FreeSpinsBg == null)
				return;

			FreeSpinsBg.PostStateMachineEvent(NameConvention.Slot.BgDefaultState);
			ExtractFreeSpinsBgSound();
		}

		/// <summary>
		/// When the scatter finishes inside free spins, the background is shown in its normal
		/// state, not the gift state.
		/// </summary>
		public virtual void Handle(ScatterIsFinished message)
		{
			if (_currentSlot.SlotStateListener.IsFreeSpins)
				ShowFreeSpinsBg();
		}

		/// <summary>
		/// On recovery the background is always shown, in the gift state when the next spin will be
		/// a gift.
		/// </summary>
		public void Handle(Recovery message)
		{
			ShowFreeSpinsBg(message.IsNextSpinWillBeGift);
		}
	}
}
