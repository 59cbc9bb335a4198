/*
 * Super bonus respin steps. SBR_EventInfo posts the member name, so "WASLaunched" is sent with
 * that casing.
 */
namespace Slots.Common.Analytics
{
    public enum SBR_EventName
    {
        WASLaunched,
        WasShown,
        WasClosed,
        ContinuePopupAppeared,
        ActionButtonClicked,
        CloseButtonClicked,
        RespinStarted
    }
}
