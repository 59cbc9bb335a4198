/*
 * Single-engine cheat area that covers all reels laid side by side and feeds every touch to
 * ProcessTouch as engine 0.
 */
using System.Runtime.CompilerServices;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene;
using Slots.Common;

namespace Plugin.Common.Slot
{
	public class CheatArea : AbstractCheatArea
	{
		private Size _reelSize;
		private readonly int _reelsCount;

		public CheatArea(Game game, Size reelSize, int reelsCount, IEventAggregator eventAggregator) : base(game, eventAggregator)
		{
			_reelSize = reelSize;
			_reelsCount = reelsCount;
			_minReelSizeHeight = reelSize.Height;
		}
		
		public override void Initialize()
		{
			base.Initialize();
			// The strip is reel width times reel count wide; 5 reels of 150 give 750.
			TouchableArea = new Rectangle(0, 0, _reelSize.Width * _reelsCount, _reelSize.Height);
			IsTouchable = true;
			TouchEvent += DoSwipeTouch;
		}

		public override void Deinitialize()
		{
			base.Deinitialize();
			TouchEvent -= DoSwipeTouch;
		}

		void DoSwipeTouch(SceneObject obj, AbstractTouchEvent e)
		{
			ProcessTouch(0, e);
		}

		protected override int GetReelIndex(int engine, Touch touch)
		{
			// Local x divided by reel width: x 320 with width 150 gives reel 2, which is SLOT3.
			return (int)TransformWorldToLocal(new Vector2D(touch.Location)).X / _reelSize.Width;
		}
	}
}
