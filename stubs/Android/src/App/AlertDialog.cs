// A plain stand-in of the Android API (no Android runs here): a dialog with a title, a message and
// two buttons. Nothing is drawn; it only knows whether it is showing.
using System;
using Android.Content;

namespace Android.App
{
    public class AlertDialog : Java.Lang.Object, IDialogInterface
    {
        public bool IsShowing { get; private set; }

        public void Show()
        {
            IsShowing = true;
        }

        public void Dismiss()
        {
            IsShowing = false;
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                return this;
            }

            public Builder SetMessage(string message)
            {
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return this;
            }

            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener)
            {
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                return this;
            }

            public AlertDialog Create()
            {
                return new AlertDialog();
            }
        }
    }
}
