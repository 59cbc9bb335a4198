/*
 * Actions taken on the respin dialog. SBR_EventInfo posts the member's name, so the mixed casing
 * reaches the stream exactly as written.
 */
namespace Slots.Common.Analytics
{
    public enum Respin_dialog_action_id
    {
        open,
        close,
        spin_now,
        Was_shown,
        No_thanks_clicked,
        Spin_Button_clicked,
        Reveal_win_clicked,
        Spin_Again_clicked
    }
}
