/*
 * Wraps RequestFacade for plugin code and binds every call to the view context given at
 * construction. API errors are logged, announced through ApiException and turned into
 * OperationCanceledException. A cancelled retry raises RetryingCanceled and is rethrown unchanged.
 * Dispose clears both events and the view context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaRix.Common.Screens;
using Evtero;
using Plugin.Common;
using Slots.Common.Exceptions;
using Slots.Common.Network;
using XLog;

namespace BrivaRix.Common.Stages.Plugin
{
    public class PluginRequestFacade : IRequestFacade, IDisposable
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(PluginRequestFacade));

        public event Action RetryingCanceled;
        public event Action ApiException;
        
        private RequestFacade _facade;
        private IViewContext _viewContext;
        
        public PluginRequestFacade(RequestFacade facade, IViewContext viewContext)
        {
            _facade = facade;
            _viewContext = viewContext;
        }

        public async Task<T> CallAndRepeatWhileFails<T>(Func<Task<T>> task, CancellationToken cancelToken = default(CancellationToken))
        {
            try
            {
                return await _facade.CallAndRepeatWhileFails(task, _viewContext, cancelToken);
            }
            catch (ApiRequestException e)
            {
                Log.Error("Plugin API exception", e);
                ApiException.SafeInvoke();
                // Callers see a cancellation instead of the API error, and the original exception
                // reaches only the log.
                throw new OperationCanceledException();
            }
            catch (RetryingCanceledException)
            {
                RetryingCanceled.SafeInvoke();
                throw;
            }
            
        }

        /// <summary>
        /// An unsuccessful response also ends in OperationCanceledException. Unlike
        /// CallAndRepeatWhileFails, this method does not catch RetryingCanceledException.
        /// </summary>
        public async Task<T> SafeCall<T>(Func<Task<T>> task, CancellationToken cancelToken = default(CancellationToken))
        {
            try
            {
                var response = await _facade.SafeCall(task, _viewContext, cancelToken);
                if (!response.Success)
                {
                    throw new OperationCanceledException();
                }
                return response.Result;
            }
            catch (ApiRequestException e)
            {
                Log.Error("Plugin API exception", e);
                ApiException.SafeInvoke();
                throw new OperationCanceledException();
            }
        }

        public void Dispose()
        {
            // Clearing the handlers stops further notifications. Any later call would pass a null
            // view context to the wrapped facade.
            RetryingCanceled = null;
            ApiException = null;
            _viewContext = null;

        }
    }
}
