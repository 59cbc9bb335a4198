/*
 * Supplies, as fixed strings, the scene object ids and state names looked up for the slot 86
 * progressive. The ladder pieces follow the ladder_{n} pattern the progressive component builds,
 * with ProgressBar naming the first piece.
 */
namespace Plugin.Common.Slot.Slot.Slot86
{
    internal class Slot86ProgressiveNameConvention : IProgressiveNameConvention
    {
        public string ProgressHolder
        {
            get { return "progress_bar_holder"; }
        }

        public string ProgressBar
        {
            get { return "ladder_0"; }
        }

        public string ProgressSize
        {
            get { return "progressSize"; }
        }

        public string EndProgress
        {
            get { return "box_pb"; }
        }

        public string CurrentProgress
        {
            get { return "currentProgress"; }
        }

        public string PrizeCoins
        {
            get { return "prizeCoins"; }
        }
        /// <summary>
        /// Looked up in Slot86ProgressiveComponent.Initialize to find the text that shows the
        /// summed keys.
        /// </summary>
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
            get { return "character"; }
		}
		public string PromotionState
		{
			get { return "even_step"; }
		}
		public string PromotionStateReset
		{
			get { return ""; }
		}

		public string FlyingObjState
		{
			get { return "star"; }
		}

		public string WinState
		{
			get { return "win"; }
		}
	}
}
