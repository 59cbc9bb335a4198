/*
 * Wraps a request function with retries for responses that fail with NoResponseException, allowing
 * MinimalResponseTimesInMs.Length + 1 attempts. After a failed attempt it pads that attempt out to
 * its minimal time slice before retrying. While the network monitor reports a connection it simply
 * sleeps. Otherwise it polls every NetworkCheckIntervalMs until the connection returns or the
 * slice runs out.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using ApiCommunication.API.Infra.Conveyor;
using ApiCommunication.Http;
using ApiCommunication.Network;
using Core;
using Core.Network;

namespace ApiCommunication.API.Infra.Conveyor
{
    public class RepeatRequestConveyorStep : IRequestConveyorStep
    {
        private readonly IClientHttpSettings _httpSettings;
        private readonly INetworkStatusMonitor _networkMonitor;

        public RepeatRequestConveyorStep(IClientHttpSettings httpSettings, INetworkStatusMonitor networkMonitor)
        {
            _httpSettings = httpSettings;
            _networkMonitor = networkMonitor;
        }

        public async Task<ApiResponse<T>> Process<T>(Func<Task<ApiResponse<T>>> func, RequestExecutionParams reqParams)
        {
            // Without retry permission the function runs once and its response is returned as is,
            // failed or not.
            if (!reqParams.IsRetryAllowed)
            {
                return await func.Invoke();
            }

            var trialNo = 0;
            var maxNumberOfRetries = _httpSettings.MinimalResponseTimesInMs.Length + 1;

            while (true)
            {
                trialNo ++;

                var totalProcessingTime = Stopwatch.StartNew();

                ApiResponse<T> response = null;
                try
                {
                    response = await func.Invoke();
                    
                    response.EnsureSuccess();

                    return response;
                }
                catch (NoResponseException) //timeout
                {
                    // The last allowed attempt returns its failed response, which still carries
                    // the NoResponseException for the caller's EnsureSuccess.
                    if (trialNo >= maxNumberOfRetries)
                    {
                        return response;
                    }

                    //time to try again
                }
                catch (Exception)
                {
                    // Any other failure is not retried; if func itself threw, response is still
                    // null here.
                    return response;
                }

                {
                    // Example: times [2000, 5000] give three attempts. Attempt 1 failing after 500
                    // ms waits 1500 ms, attempt 2 uses 5000 ms, and attempt 3's failure is
                    // returned. The stopwatch includes the request time.
                    var minimalTimeSlice = (int)_httpSettings.MinimalResponseTimesInMs[trialNo - 1];
                    var remainTime = Math.Max(minimalTimeSlice - (int)totalProcessingTime.ElapsedMilliseconds, 0);
               
                    if (remainTime > 0) //network err
                    {
                        if (_networkMonitor.Status.IsConnected) //network is ok
                        {
                            await Task.Delay(remainTime);
                        }
                        else
                        {
                            while (!_networkMonitor.Status.IsConnected && totalProcessingTime.ElapsedMilliseconds < minimalTimeSlice)
                            {
                                await Task.Delay((int)_httpSettings.NetworkCheckIntervalMs);
                            }
                        }
                    }
                }
                response = null; //clean up memory
            }
        }
    }
}
