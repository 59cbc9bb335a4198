/*
 * Fixed names for the reel background object, its states and the anticipation containers in the Sm
 * family.
 */
namespace Plugin.Common.NameConventions.Renvatra
{
	public class SmSlotNameConvention : ISlotNameConvention
	{
		public string BgObject
		{
			get { return "reel_bg"; }
		}

		public string BgFsShowState
		{
			get { return "fs"; }
		}

		public string BgDefaultState
		{
			get { return "default"; }
		}

		public string BgAnticipationContainer
		{
			get {return "anticipators_bg"; }
		}

		public string VideoAnticipationContainer
		{
			get { return "anticipators"; }
		}

		public string LinesLabel
		{
			get { return "lines_label_"; }
		}

		/// <summary>
		/// Several states share values. Hiding free spins and enabling the gift both map to
		/// default, and disabling the gift maps to fs, the same state shown for free spins.
		/// </summary>
		public string BgFsHideState
		{
			get { return "default"; }
		}


		public string BgGiftEnabled
		{
			get { return "default"; }
		}


		public string BgGiftDisabled
		{
			get { return "fs"; }
		}
	}
}
