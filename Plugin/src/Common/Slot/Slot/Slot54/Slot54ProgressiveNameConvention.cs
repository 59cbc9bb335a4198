/*
 * Supplies the fixed object ids and state names that the shared progressive code looks up for
 * Slot54.
 */
namespace Plugin.Common.Slot.Slot.Slot54
{
	class Slot54ProgressiveNameConvention : IProgressiveNameConvention
	{
		/// <summary>
		/// Each property returns a constant, so renaming an object or state in the Slot54 scene
		/// resources requires changing the matching literal here.
		/// </summary>
		public string ProgressHolder
		{
			get { return "progress_bar_holder"; }
		}

		public string ProgressBar
		{
			get { return "progress"; }
		}

		public string ProgressSize
		{
			get { return "progressSize"; }
		}

		public string EndProgress
		{
			get { return "endProgressHolder"; }
		}

		public string CurrentProgress
		{
			get { return "currentProgress"; }
		}

		public string PrizeCoins
		{
			get { return "prizeCoins"; }
		}

		public string PrizeKeys
		{
			get { return "prizeKey"; }
		}

		public string SpinFeedBack
		{
			get { return "Coin"; }
		}

		public string SpinFeedBackState
		{
			get { return "anim"; }
		}

		public string PromotionObject
		{
			get { return "Moon"; }
		}

		public string PromotionState
		{
			get { return "MoonJump"; }
		}

		public string PromotionStateReset
		{
			get { return "Show"; }
		}

		public string FlyingObjState
		{
			get { return "sound"; }
		}

		public string WinState
		{
			get { return ""; }
		}
	}
}
