using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Common
{
	/// <summary>
	/// Entry point for request execution
	/// </summary>
	public interface IRequestFacade
	{
		/// <summary>
		/// Method makes request calling while request is not succeeded or cancellation request was done
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="task">Request</param>
		/// <param name="cancelToken">Cancellation token for stop request calling</param>
		/// <returns>Request execution task</returns>
		Task<T> CallAndRepeatWhileFails<T>(Func<Task<T>> task, CancellationToken cancelToken = default(CancellationToken));
		/// <summary>
		/// Executes safe request with no exceptions
		/// </summary>
		/// <typeparam name="T">Request respose type</typeparam>
		/// <param name="task">Reqest</param>
		/// <param name="cancelToken">Cancellation token for stop request execution</param>
		/// <returns>Request execution task</returns>
		Task<T> SafeCall<T>(Func<Task<T>> task, CancellationToken cancelToken = default(CancellationToken));
	}
}
