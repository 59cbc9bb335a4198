/*
 * Screen contract for showing popups and other scene holders, combining scene holding, display,
 * back navigation and disposal. ShowModal and ShowNormal each take either an IPopup<T> or a holder
 * plus a closeTask of the same result type. Fade defaults to 0.85. By holder, ShowModal defaults
 * to Silent mode and ShowNormal to Block. WaitForIdle and ShowModalSafe take a required
 * cancellation token.
 */
using BrivaRix.Common.Screens.Popups;

using Evtero;

using Slots.Common.Navigation;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace BrivaRix.Common.Screens
{
    public interface IViewContext : ISceneObjectHolder, IDisplayable, INavigationBackSupport, IDisposable
    {
        Task WaitForIdle(CancellationToken cancellationToken);

        Task ShowModalSafe<T>(IPopup<T> popup, CancellationToken cancellationToken);

        Task<T> ShowModal<T>(IPopup<T> popup, CancellationToken cancellationToken = default(CancellationToken), float fade = 0.85f);

        Task<T> ShowNormal<T>(IPopup<T> popup, CancellationToken cancellationToken = default(CancellationToken), float fade = 0.85f, Mode mode = Mode.Block);

        Task<T> ShowModal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null, float fade = 0.85f, Mode mode = Mode.Silent);

        Task<T> ShowNormal<T>(ISceneObjectHolder sceneObjectHolder, Task<T> closeTask, Action addedCallback = null, float fade = 0.85f, Mode mode = Mode.Block);

        Task ShowModalScreen(IScreen screen, Task closeTask);

        bool OnNavigateBack();
    }
}
