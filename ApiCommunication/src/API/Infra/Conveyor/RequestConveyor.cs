/*
 * Runs RPC requests through a chain of steps wrapped around one raw request made by
 * ApiRequestManager. Decorate nests every step from Steps around that call. The three public
 * methods differ only in how they report the outcome: MakeRequest returns the result data,
 * MakeRequestSafe returns the uniform response and passes its allowed error codes on, and
 * MakeRawRequest returns the ApiResponse itself, turning any exception into one. Steps must be set
 * before a request, since Decorate enumerates it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ApiCommunication.Network;
using Core;
using Core.Http;

namespace ApiCommunication.API.Infra.Conveyor {
  public class RequestConveyor : IRequestConveyor {
    private readonly ApiRequestManager _apiRequestManager;

    public RequestConveyor(ApiRequestManager apiRequestManager) {
      _apiRequestManager = apiRequestManager;
    }

    public IEnumerable<IRequestConveyorStep> Steps { get; set; }


    public async Task<T> MakeRequest<T>(RpcAddress rpcAddress, Func<object> requestDtoFactory, RequestExecutionParams reqParams)
        where T : class {
      // An AppException from a step or the raw request reaches the caller as it is.
      ApiResponse<T> apiResponse = await Decorate(() => _apiRequestManager.MakeRawRequest<T>(rpcAddress, requestDtoFactory(), ignoreAllErrorCodes: false), reqParams)();

      if (apiResponse != null) return apiResponse.GetResult().Data;

      // Reached when a step returned null.
      throw new NoResponseException("Improper conveyor step implementation");
    }

    public async Task<UniformResponse<T>> MakeRequestSafe<T>(RpcAddress rpcAddress, Func<object> requestDtoFactory, RequestExecutionParams reqParams,
        params long[] allowedErrorCodes) where T : class {
      ApiResponse<T> apiResponse = await Decorate(() => _apiRequestManager.MakeRawRequest<T>(rpcAddress, requestDtoFactory(), allowedErrorCodes), reqParams)();

      if (apiResponse != null) return apiResponse.GetResult();

      throw new NoResponseException("Improper conveyor step implementation");
    }

    public async Task<ApiResponse<T>> MakeRawRequest<T>(RpcAddress rpcAddress, Func<object> requestDtoFactory, RequestExecutionParams reqParams, bool ignoreErrorCodes)
        where T : class {
      ApiResponse<T> apiResponse;
      try {
        apiResponse = await Decorate(() => _apiRequestManager.MakeRawRequest<T>(rpcAddress, requestDtoFactory(), ignoreErrorCodes), reqParams)();
      } catch (Exception e) {
        // Any exception becomes a failed ApiResponse built on a request that carries only the
        // address's HTTP and RPC methods.
        return new ApiResponse<T>(rpcAddress, new HttpResponse<string>(new HttpRequest(rpcAddress.HttpMethod, rpcAddress.RpcMethod, null, RequestPlacement.Body, null)),
          e);
      }

      if (apiResponse != null) return apiResponse;

      return new ApiResponse<T>(rpcAddress, new HttpResponse<string>(new HttpRequest(rpcAddress.HttpMethod, rpcAddress.RpcMethod, null, RequestPlacement.Body, null)),
        new NoResponseException("Improper conveyor step implementation"));
    }

    /// <summary>
    /// Wraps in enumeration order, so the last step is outermost: for Steps [A, B] the result calls
    /// B.Process(() =&gt; A.Process(raw, p), p). The raw call, and with it requestDtoFactory, runs
    /// each time the innermost func is invoked.
    /// </summary>
    private Func<Task<ApiResponse<TResult>>> Decorate<TResult>(Func<Task<ApiResponse<TResult>>> func, RequestExecutionParams reqParams) {
      foreach (var step in Steps) {
        // The copy is needed because capturing func itself would make each lambda call the
        // reassigned func, which is itself.
        var funcCopy = func;
        func = () => step.Process(funcCopy, reqParams);
      }
      return func;
    }
  }

  /// <summary>
  /// The default value has both flags false, and IsSessionLess stays writable after construction.
  /// </summary>
  public struct RequestExecutionParams {
    public readonly bool IsRetryAllowed;
    public bool IsSessionLess;

    public RequestExecutionParams(bool wrapWithRetry) {
      IsRetryAllowed = wrapWithRetry;
      IsSessionLess = false;
    }

    public RequestExecutionParams(bool wrapWithRetry, bool ignoreSessionRestore) {
      IsRetryAllowed = wrapWithRetry;
      IsSessionLess = ignoreSessionRestore;
    }
  }
}
