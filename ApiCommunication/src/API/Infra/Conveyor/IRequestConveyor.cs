/*
 * Declares the request pipeline: three ways to send an RPC call built by a DTO factory, differing
 * in the shape of the result, and a step that receives the next call in the chain with the
 * execution parameters and returns its response.
 */
using System;
using System.Threading.Tasks;
using ApiCommunication.Network;

namespace ApiCommunication.API.Infra.Conveyor {
  public interface IRequestConveyor {
    Task<T> MakeRequest<T>(RpcAddress rpcAddress, Func<object> requestDtoFactory, RequestExecutionParams reqParams) where T : class;
    Task<UniformResponse<T>> MakeRequestSafe<T>(RpcAddress rpcAddress, Func<object> requestDtoFactory, RequestExecutionParams reqParams, params long[] allowedErrorCodes)
        where T : class;
    Task<ApiResponse<T>> MakeRawRequest<T>(RpcAddress rpcAddress, Func<object> requestDtoFactory, RequestExecutionParams reqParams, bool ignoreErrorCodes)
        where T : class;
  }

  public interface IRequestConveyorStep {
    Task<ApiResponse<T>> Process<T>(Func<Task<ApiResponse<T>>> func, RequestExecutionParams reqParams);
  }
}
