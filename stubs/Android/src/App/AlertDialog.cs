// A plain stand-in of the Android API (no Android runs here): a dialog with a title, a message and
// two buttons. Nothing is drawn; it keeps its state, and Click presses one of its buttons.
using System;
using Android.Content;

namespace Android.App
{
    public class AlertDialog : Java.Lang.Object, IDialogInterface
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;

        private readonly Builder _builder;

        private AlertDialog(Builder builder)
        {
            _builder = builder;
        }

        public bool IsShowing { get; private set; }

        public string Title
        {
            get { return _builder.TitleText; }
        }

        public string Message
        {
            get { return _builder.MessageText; }
        }

        public void Show()
        {
            IsShowing = true;
        }

        public void Dismiss()
        {
            IsShowing = false;
        }

        public void Click(int which)
        {
            Dismiss();
            if (which == ButtonPositive && _builder.PositiveHandler != null)
            {
                _builder.PositiveHandler(this, new DialogClickEventArgs(which));
            }
            else if (which == ButtonNegative && _builder.NegativeListener != null)
            {
                _builder.NegativeListener.OnClick(this, which);
            }
        }

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            internal string TitleText { get; private set; }

            internal string MessageText { get; private set; }

            internal EventHandler<DialogClickEventArgs> PositiveHandler { get; private set; }

            internal IDialogInterfaceOnClickListener NegativeListener { get; private set; }

            internal bool Cancelable { get; private set; }

            public Builder SetTitle(string title)
            {
                TitleText = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                MessageText = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                PositiveHandler = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener)
            {
                NegativeListener = listener;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                Cancelable = cancelable;
                return this;
            }

            public AlertDialog Create()
            {
                return new AlertDialog(this);
            }
        }
    }
}
