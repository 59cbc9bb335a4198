/*
 * Respin dialog kinds. SBR_EventInfo posts the member's name, so each name is sent as spelled.
 */
namespace Slots.Common.Analytics
{
    public enum Respin_dialog_type_id
    {
        After_win,
        After_purchase,
        repeat
    }
}
