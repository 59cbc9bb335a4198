/*
 * Maps the progressive roles to this slot's scene object ids and state names. ProgressBar,
 * "ladder_0", is where ResetProgress returns the character. FlyingObjState is the state every
 * flying star enters.
 */
namespace Plugin.Common.Slot.Slot.Slot68
{
	class Slot68ProgressiveNameConvention : IProgressiveNameConvention
	{
		public string	ProgressHolder			{ get { return "progress_bar_holder"; }}
		public string	ProgressBar				{ get { return "ladder_0"; }}
		public string	ProgressSize			{ get { return "progressSize"; }}
		public string	EndProgress				{ get { return "box_pb"; }}
		public string	CurrentProgress			{ get { return "currentProgress"; }}
		public string	PrizeCoins				{ get { return "prizeCoins"; }}
		public string	PrizeKeys				{ get { return "prizeKey"; }}
		public string	SpinFeedBack			{ get { return "Coin"; }}
		public string	SpinFeedBackState		{ get { return "anim"; }}
		public string	PromotionObject			{ get { return "character"; }}
		/// <summary>
		/// The same state the character component posts for an even step.
		/// </summary>
		public string	PromotionState			{ get { return "even_step"; }}
		public string	PromotionStateReset		{ get { return ""; }}
		public string	FlyingObjState			{ get { return "star"; }}
		public string	WinState				{ get { return "win"; }}
	}
}
