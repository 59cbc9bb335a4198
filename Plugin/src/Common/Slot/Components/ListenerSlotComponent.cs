using Slots.Common; 

namespace Plugin.Common.Slot.Components
{
	/// <summary>
	/// Base class for components that are just listeners for some components. 
	/// </summary>
	public class ListenerSlotComponent : SlotComponent
	{
		/// <summary>
		/// Subscribe to the events.
		/// </summary>
		public override void Subscribe()
        {
			// The component registers itself, so it receives every message type whose listener
			// interface it implements.
			MachineEnvironment.EventAggregator.AddListener(this);
		}
        
		/// <summary>
		/// Unsubscribe from the events.
		/// </summary>
		public override void Unsubscribe()
        {
	        MachineEnvironment.EventAggregator.RemoveListener(this);
		}
	}
}
