// A plain stand-in of the Android API (no Android runs here).
namespace Android.Content
{
    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }
}
