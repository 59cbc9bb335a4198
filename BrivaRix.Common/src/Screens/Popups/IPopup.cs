/*
 * IPopup adds SetShown to a screen. The generic form raises Close with a T result and accepts a
 * cancellation token for closing.
 */
using BrivaRix.Common.Stages;
using Slots.Common.Navigation;
using System;
using System.Threading;

namespace BrivaRix.Common.Screens.Popups
{
    public interface IPopup : IScreen
    {
        void SetShown();
    }

    public interface IPopup<T> : IPopup
    {
        event Action<T> Close;

        void SetCloseToken(CancellationToken cancellationToken);
    }
}
