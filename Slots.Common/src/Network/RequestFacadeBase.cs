using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Slots.Common.Network
{
    /// <summary>
    /// The forms of the request facade's calls that the app's own facade (in the app layer, where
    /// the view context type lives) does not declare: without a view context, and with the
    /// per-call display flags. Each hands the call to the derived facade's own method of the same
    /// name (task, view context, token and its two flags); the display flags are not used by it.
    /// </summary>
    public abstract class RequestFacadeBase
    {
        public Task<T> CallAndRepeatWhileFails<T>(Func<Task<T>> task, CancellationToken cancelToken = default(CancellationToken))
        {
            return Forward<T, T>("CallAndRepeatWhileFails", task, null, cancelToken, true, true);
        }

        public Task<T> CallAndRepeatWhileFails<T>(Func<Task<T>> task, object viewContext,
            CancellationToken cancelToken = default(CancellationToken), bool allowCancelRepeating = true,
            bool useSilentReconnect = true, bool showNetworkDialog = true, bool isOpenLoader = false,
            bool reportError = false, bool useParametersLog = false, bool isTransactionalRequest = false,
            bool show = false, bool overlay = false, bool isCatchable = false)
        {
            return Forward<T, T>("CallAndRepeatWhileFails", task, viewContext, cancelToken, allowCancelRepeating, useSilentReconnect);
        }

        public Task<SafeCallResult<T>> SafeCall<T>(Func<Task<T>> task, CancellationToken cancelToken = default(CancellationToken))
        {
            return Forward<SafeCallResult<T>, T>("SafeCall", task, null, cancelToken, false, true);
        }

        public Task<SafeCallResult<T>> SafeCall<T>(Func<Task<T>> task, object viewContext,
            CancellationToken cancelToken = default(CancellationToken), bool reconnectHack = false,
            bool useSilentReconnect = true, bool showProgressDlg = true)
        {
            return Forward<SafeCallResult<T>, T>("SafeCall", task, viewContext, cancelToken, reconnectHack, useSilentReconnect);
        }

        private Task<TResult> Forward<TResult, T>(string name, Func<Task<T>> task, object viewContext, CancellationToken cancelToken, bool first, bool second)
        {
            var method = GetType().GetMethods().First(m => m.Name == name && m.IsGenericMethodDefinition
                && m.DeclaringType != typeof(RequestFacadeBase) && m.GetParameters().Length == 5);
            try
            {
                return (Task<TResult>)method.MakeGenericMethod(typeof(T)).Invoke(this, new object[] { task, viewContext, cancelToken, first, second });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
