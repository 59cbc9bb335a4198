/*
 * Turns touches on the reels into a swipe-selected cheat. A press stores its touch Time as the
 * armed swipe id and broadcasts ReelsEvents.Touch. A later move with the same id that travels far
 * enough disarms the swipe, raises Swipe, and stores in LastCheat the cheat for the reel under the
 * touch. Subclasses supply _minReelSizeHeight and GetReelIndex, and feed touch events into
 * ProcessTouch with an engine index.
 */
using System;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;
using Slots.Common;
using Slots.Common.Network.ApiRequests;
using Plugin.Common.Slot.Events;

namespace Plugin.Common.Slot
{
	public abstract class AbstractCheatArea : SceneObject
	{
		/// <summary>
		/// Base for the swipe threshold. It stays 0 unless a subclass sets it, and then any nonzero
		/// move counts as a swipe.
		/// </summary>
		protected int _minReelSizeHeight;
		/// <summary>
		/// -1 means no swipe is armed. Resetting it after a swipe stops one press from firing more
		/// than once.
		/// </summary>
		private long _swipeTouchId = -1;
		protected readonly IEventAggregator _eventAggregator;
		protected AbstractCheatArea(Game game, IEventAggregator eventAggregator) : base(game)
		{
			_eventAggregator = eventAggregator;
		}
		
		/// <summary>
		/// Holds the result of the latest swipe. This class never clears it.
		/// </summary>
		public ApiRequest.Cheat LastCheat { get; set; }

		/// <summary>
		/// Handlers start as empty delegates, so both events can be raised without a null check.
		/// </summary>
		public event Action Swipe = () => { };
		public event Action LongTouch = () => { };

		/// <summary>
		/// Maps reel 0 to SLOT1 and so on up to reel 4 to SLOT5, so index 2 gives SLOT3. Any other
		/// index, including negative ones, gives NONE.
		/// </summary>
		protected static ApiRequest.Cheat GetCheat(int reelIndex)
		{
			switch (reelIndex)
			{
				case 0:
					return ApiRequest.Cheat.SLOT1;
				case 1:
					return ApiRequest.Cheat.SLOT2;
				case 2:
					return ApiRequest.Cheat.SLOT3;
				case 3:
					return ApiRequest.Cheat.SLOT4;
				case 4:
					return ApiRequest.Cheat.SLOT5;
				default:
					return ApiRequest.Cheat.NONE;
			}
		}

		protected abstract int GetReelIndex(int engine, Touch touch);
		protected void ProcessTouch(int engine, AbstractTouchEvent e)
		{
			if (e is TouchEvent)
			{
				// The press time acts as the id that later move events must match.
				_swipeTouchId = e.Touch.Time;
				_eventAggregator.SendMessageAsync<ReelsEvents.Touch>();
			}
			else if (e is MoveEvent && _swipeTouchId == e.Touch.Time)
			{
				var me = e as MoveEvent;
				// The squared distance is compared against the square of a quarter of the reel
				// height. With a height of 200, a move must be longer than 50 px to count as a
				// swipe.
				var minSwipeDistance = (int)(_minReelSizeHeight * 0.25f);
				if (Vector2D.DistanceSquared(new Vector2D(me.Touch.Location.X, me.Touch.Location.Y), new Vector2D(me.MoveTouch.Location.X, me.MoveTouch.Location.Y)) > minSwipeDistance * minSwipeDistance)
				{
					_swipeTouchId = -1;
					Swipe();
					// The reel is picked from e.Touch, which is the same point the distance is
					// measured from, not from MoveTouch.
					OnActivateCheat(engine, e.Touch);
					e.Accept();
				}
			}
			// Checked apart from the branches above, so a long touch is handled whether or not a
			// swipe was armed.
			var trigerableevent = e as LongTouchEvent;
			if (trigerableevent != null)
			{
				e.Accept();
				LongTouch();
				trigerableevent.Accept();
			}
		}

		void OnActivateCheat(int engine, Touch touch)
		{
			LastCheat = GetCheat(GetReelIndex(engine, touch));
		}
	}
}
