/*
 * Drives a popup scene object as a reel animation activator. Start posts "show", Stop posts
 * "hide", and the duration is the enter action duration of the popup's "show" state. The reel,
 * icon and animation arguments are ignored.
 */
using BrivaRix.Common.Utils;
using Evtero;
using Evtero.Events;
using Evtero.Scene;
using ReelsEngine;

namespace Plugin.Common.Slot.Slot.Slot75
{
	internal class WildQueensRespinActivator : IReelAnimationActivator
	{
		private readonly SceneObject _popup;

		public WildQueensRespinActivator(SceneObject popup)
		{
			_popup = popup;
		}

		public ReelEngine Engine { get; set; }

		public void Deinitialize()
		{
			// Deinitializing the activator deinitializes the popup it wraps.
			_popup.Deinitialize();
		}

		public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
		{
			_popup.StateMachine.PostEvent(new ParamEvent<FastString>("show"));
		}

		public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
		{
			_popup.StateMachine.PostEvent(new ParamEvent<FastString>("hide"));
		}

		public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
		{
			return _popup.StateMachine.FindStateById("show").EnterAction.Duration;
		}
	}
}
