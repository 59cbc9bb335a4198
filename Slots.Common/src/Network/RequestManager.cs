using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ApiCommunication.API.Infra.Conveyor;
using ApiCommunication.Exceptions;
using ApiCommunication.Network;
using Slots.Common.Exceptions;
using Slots.Common.Network.ApiRequests;

namespace Slots.Common.Network
{
    /// <summary>
    /// Queues the services' requests to the game server and sends them when ForceMakeRequests is
    /// called (every frame, and by callers that started a batch). Each request gets the session,
    /// and the server's error codes come back as the exceptions the request facade handles.
    /// </summary>
    public class RequestManager
    {
        public const long SessionExpiredCode = -1100;
        public const long SessionTakenCode = -1101;
        public const long PlayingAroundCode = -1103;
        public const long MaintenanceCode = -1200;
        public const long AccountRestoredCode = -1300;

        private readonly IRequestConveyor _conveyor;
        private readonly GameSession _gameSession;
        private readonly List<Action> _pending = new List<Action>();

        public RequestManager(IRequestConveyor conveyor, GameSession gameSession)
        {
            _conveyor = conveyor;
            _gameSession = gameSession;
        }

        /// <summary>
        /// Queues the request; the task ends with the reply's data or the error's exception
        /// (ApiRequestException for the codes that have no exception of their own).
        /// </summary>
        public Task<T> MakeRequest<T>(RpcAddress address, ApiRequest.Base request, bool isRetryAllowed = true) where T : class
        {
            return Enqueue(address, request, reqParams => _conveyor.MakeRequest<T>(address, () => request, reqParams), isRetryAllowed, true);
        }

        /// <summary>
        /// Queues the request; the task ends with the whole reply when it succeeds or carries one
        /// of the allowed codes. Other codes end it with ApiResponseException, unless they have an
        /// exception of their own (session, maintenance, account restored).
        /// </summary>
        public Task<UniformResponse<T>> MakeRequestSafe<T>(RpcAddress address, ApiRequest.Base request, params long[] allowedErrorCodes) where T : class
        {
            return Enqueue(address, request, reqParams => _conveyor.MakeRequestSafe<T>(address, () => request, reqParams, allowedErrorCodes), true, false);
        }

        private Task<TResult> Enqueue<TResult>(RpcAddress address, ApiRequest.Base request, Func<RequestExecutionParams, Task<TResult>> make,
            bool isRetryAllowed, bool translateAll)
        {
            var completion = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var sessionLess = address == RpcAddresses.Login;
            Action send = async () =>
            {
                try
                {
                    if (!sessionLess && _gameSession.SessionInfo != null)
                    {
                        request.session_id = _gameSession.SessionInfo.sessionId;
                        request.user_id = _gameSession.SessionInfo.userDbId;
                    }
                    completion.TrySetResult(await make(new RequestExecutionParams(isRetryAllowed, sessionLess)).ConfigureAwait(false));
                }
                catch (BadResponseException e)
                {
                    // A reply that could not be read is not an error code; callers catch it as it is.
                    completion.TrySetException(e);
                }
                catch (ApiResponseException e)
                {
                    completion.TrySetException(Translate(e) ?? (translateAll ? new ApiRequestException(e.Message, e.ErrorCode) : e));
                }
                catch (Exception e)
                {
                    completion.TrySetException(e);
                }
            };
            lock (_pending)
            {
                _pending.Add(send);
            }
            return completion.Task;
        }

        /// <summary>
        /// Sends every queued request now.
        /// </summary>
        public void ForceMakeRequests()
        {
            Action[] toSend;
            lock (_pending)
            {
                if (_pending.Count == 0)
                {
                    return;
                }
                toSend = _pending.ToArray();
                _pending.Clear();
            }
            foreach (var send in toSend)
            {
                send();
            }
        }

        private static Exception Translate(ApiResponseException e)
        {
            switch (e.ErrorCode)
            {
                case SessionExpiredCode:
                    return new SessionLostException("Session expired", e.ErrorCode, false, e);
                case SessionTakenCode:
                case PlayingAroundCode:
                    return new SessionLostException("Session taken by another login", e.ErrorCode, true, e);
                case MaintenanceCode:
                    return new MaintenanceModeException();
                case AccountRestoredCode:
                    return new AccountRestoredOnAnotherDeviceException();
                default:
                    return null;
            }
        }
    }
}
