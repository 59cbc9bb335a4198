// A plain stand-in of the Android API (no Android runs here).
namespace Android.Content
{
    public interface IDialogInterface
    {
        void Dismiss();
    }
}
