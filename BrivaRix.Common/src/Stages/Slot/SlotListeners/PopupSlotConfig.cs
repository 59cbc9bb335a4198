/*
 * Holds per-listener popup settings: fade defaults to 0.35, NeedSendCloseEvent defaults to true,
 * and both centring flags are false unless set.
 */
namespace BrivaRix.Common.Stages.Slot.SlotListeners
{
	public class PopupSlotConfig
	{
		private float _fade = 0.35f;

		public float Fade
		{
			get { return _fade; }
			set { _fade = value; }
		}

		private bool _needSendCloseEvent = true;

		public bool NeedSendCloseEvent
		{
			get { return _needSendCloseEvent; }
			set { _needSendCloseEvent = value; }
		}

		public bool NeedCenterOverSlot { get; set; }

		public bool NeedCenterVertical { get; set; }
	}
}
