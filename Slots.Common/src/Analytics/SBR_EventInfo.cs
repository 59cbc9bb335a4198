/*
 * Stream event "super_bonus_respin" built from three enums. The constructor stores each one as its
 * member name through ToString, so renaming any member changes the posted value.
 */
using EventStreaming;

namespace Slots.Common.Analytics
{
    public class SBR_EventInfo : ESEventBase
    {
        public string event_name;
        public string respin_dialog_action_id;
        public string respin_dialog_type_id;

        public SBR_EventInfo(SBR_EventName eventName, Respin_dialog_action_id actionId, Respin_dialog_type_id typeId) : base("super_bonus_respin")
        {
            event_name = eventName.ToString();
            respin_dialog_action_id = actionId.ToString();
            respin_dialog_type_id = typeId.ToString();
        }
    }
}
