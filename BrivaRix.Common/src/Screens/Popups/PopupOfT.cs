/*
 * Adds a typed result to Popup: DoClose runs the OnClosing hook and then raises Close with the
 * result. The close button and back navigation both close with default(T), for example false for a
 * bool popup.
 */
using System;
using System.Threading;
using Evtero;
using Evtero.Content;

namespace BrivaRix.Common.Screens.Popups
{
    public class Popup<T> : Popup, IPopup<T>
    {
        /// <summary>
        /// Within this class and its subclasses, this event hides the base class's Close button
        /// field.
        /// </summary>
        public event Action<T> Close;

        public Popup(string path, string sceneName, IHierarchicContentManager commonContentManager = null) : base(path, sceneName, commonContentManager)
        {
            Log.Info(string.Format("Created {0}", GetType().Name));
        }

        public Popup(IContentManager sharedContentManager, string sceneName) : base(sharedContentManager, sceneName)
        {
            Log.Info(string.Format("Created {0}", GetType().Name));
        }

        protected void DoClose(T result)
        {
            Log.Info(string.Format("Closing {0}...", GetType().Name));

            OnClosing();
            Close.SafeInvoke(result);
        }

        protected virtual void OnClosing()
        { }

        protected override void OnClosePopupCliked()
        {
            DoClose(default(T));
        }

        public void SetCloseToken(CancellationToken cancellationToken)
        {
            // Cancelling the token runs OnClosing only; Close is not raised.
            cancellationToken.Register(OnClosing);
        }

        public override bool OnNavigateBack()
        {
            OnClosePopupCliked();
            // Returning true reports the back navigation as handled.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Listeners are dropped before OnClosing runs here. OnClosing can also run from
            // DoClose and the cancel token, so overrides must tolerate being called more than
            // once.
            Close = null;

            if (disposing)
            {
                OnClosing();
            }
        }
    }
}
