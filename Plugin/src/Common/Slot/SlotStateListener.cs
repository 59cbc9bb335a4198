/*
 * Tracks whether auto-spins, free spins, re-spins, scatter and bonus modes are active by handling
 * slot and engine events, exposing read-only booleans for other code to query. Each Handle
 * overload writes a single flag and reads none, so several flags can be true at once, such as
 * auto-spins during free spins. All flags start false and change only when events arrive, so a
 * lost end or finished event leaves its flag set.
 */
using Plugin.Common.Slot.Components;
using Plugin.Common.Slot.Events;
using static Plugin.Common.Slot.Events.AutoSpinEvents;
using static Plugin.Common.Slot.Events.SlotEvents;
using ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.EventArgs.ReSpins;
using Slots.Common;

namespace Plugin.Common.Slot
{
    /// <summary>
    /// Holds flags for the current slot state. Each flag is set by start, resume, recovery or
    /// in-result events and cleared by its matching end or finished event.
    /// </summary>
    public class SlotStateListener : ListenerSlotComponent,
		IListener<OutOfCoins>,
		IListener<AutoSpinEvents.Start>,
		IListener<AutoSpinEvents.Resume>,
		IListener<AutoSpinEvents.End>,
		IListener<ReelsEngine.EventArgs.FreeSpins.Start>,
		IListener<ReelsEngine.EventArgs.FreeSpins.Recovery>,
		IListener<ReelsEngine.EventArgs.FreeSpins.End>, 
		IListener<ReelsEngine.EventArgs.ReSpins.Recovery>, 
		IListener<ReelsEngine.EventArgs.ReSpins.End>,
		IListener<FreeSpinInResult>,
		IListener<ReSpinInResult>, 
		IListener<BonusInResult>,
		IListener<BonusFinished>,
		IListener<ScatterInResult>,
		IListener<ScatterIsFinished>
    {
        /// <summary>
        /// Three events set this flag (Start, Recovery and FreeSpinInResult), so repeated sets are
        /// harmless; only FreeSpins.End clears it.
        /// </summary>
        public bool IsFreeSpins { get; private set; }
		public bool IsScatter { get; private set; }
        public bool IsAutoSpins { get; private set; }
		/// <summary>
		/// No start event is handled here; the flag is set only by ReSpinInResult or
		/// ReSpins.Recovery and cleared only by ReSpins.End.
		/// </summary>
		public bool IsReSpins { get; private set; }
		public bool IsBonus { get; private set; }

        public void Handle(AutoSpinEvents.Start message)
        {
            IsAutoSpins = true;
        }

        public void Handle(AutoSpinEvents.Resume message)
        {
            IsAutoSpins = true;
        }

        public void Handle(AutoSpinEvents.End message)
        {
            IsAutoSpins = false;
        }

        public void Handle(ReelsEngine.EventArgs.FreeSpins.Start message)
        {
            IsFreeSpins = true;
        }

		/// <summary>
		/// Recovery sets the flag exactly as Start does, so a recovered free-spin session reads the
		/// same as a newly started one.
		/// </summary>
		public void Handle(ReelsEngine.EventArgs.FreeSpins.Recovery message)
		{
			IsFreeSpins = true;
		}

		public void Handle(FreeSpinInResult message)
		{
			IsFreeSpins = true;
		}

        public void Handle(ReelsEngine.EventArgs.FreeSpins.End message)
        {
            IsFreeSpins = false;
        }

		public void Handle(ReSpinInResult message)
		{
			IsReSpins = true;
		}

		public void Handle(ReelsEngine.EventArgs.ReSpins.Recovery message)
		{
			IsReSpins = true;
		}

		public void Handle(ReelsEngine.EventArgs.ReSpins.End message)
		{
			IsReSpins = false;
		}

        /// <summary>
        /// Running out of coins clears auto-spins the same way AutoSpinEvents.End does. The other
        /// flags are left unchanged.
        /// </summary>
        public void Handle(OutOfCoins message)
		{
			IsAutoSpins = false;
		}

		/// <summary>
		/// Scatter and bonus each pair one in-result event with one finished event; a finished
		/// event with no prior in-result just leaves the flag false.
		/// </summary>
		public void Handle(ScatterInResult message)
		{
			IsScatter = true;
		}

		public void Handle(ScatterIsFinished message)
		{
			IsScatter = false;
		}

		public void Handle(BonusInResult message)
		{
			IsBonus = true;
		}

		public void Handle(BonusFinished message)
		{
			IsBonus = false;
		}
    }
}
