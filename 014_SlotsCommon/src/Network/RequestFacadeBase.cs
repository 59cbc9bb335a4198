using System;
using System.Threading;
using System.Threading.Tasks;

namespace Slots.Common.Network
{
    /// <summary>
    /// The forms of the request facade's calls that the app's own facade (in the app layer, where
    /// the view context type lives) does not declare: without a view context, and with the
    /// per-call display flags. Each hands the call to the derived facade's own method, chosen at
    /// run time by the view context's type; the display flags are not used by that method.
    /// </summary>
    public abstract class RequestFacadeBase
    {
        public Task<T> CallAndRepeatWhileFails<T>(Func<Task<T>> task, CancellationToken cancelToken = default(CancellationToken))
        {
            return ((dynamic)this).CallAndRepeatWhileFails(task, (dynamic)null, cancelToken, true, true);
        }

        public Task<T> CallAndRepeatWhileFails<T>(Func<Task<T>> task, object viewContext,
            CancellationToken cancelToken = default(CancellationToken), bool allowCancelRepeating = true,
            bool useSilentReconnect = true, bool showNetworkDialog = true, bool isOpenLoader = false,
            bool reportError = false, bool useParametersLog = false, bool isTransactionalRequest = false)
        {
            return ((dynamic)this).CallAndRepeatWhileFails(task, (dynamic)viewContext, cancelToken, allowCancelRepeating, useSilentReconnect);
        }

        public Task<SafeCallResult<T>> SafeCall<T>(Func<Task<T>> task, CancellationToken cancelToken = default(CancellationToken))
        {
            return ((dynamic)this).SafeCall(task, (dynamic)null, cancelToken, false, true);
        }

        public Task<SafeCallResult<T>> SafeCall<T>(Func<Task<T>> task, object viewContext,
            CancellationToken cancelToken = default(CancellationToken), bool reconnectHack = false,
            bool useSilentReconnect = true, bool showProgressDlg = true)
        {
            return ((dynamic)this).SafeCall(task, (dynamic)viewContext, cancelToken, reconnectHack, useSilentReconnect);
        }
    }
}
