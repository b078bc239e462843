/*
 * Contract for running API calls through a common wrapper, with or without a result.
 */
using System.Threading.Tasks;
using System;

namespace CyleRia.Contracts.Services
{
    public interface IApiService
    {
        /// <summary>
        /// refreshToken receives a bool flag, attempt defaults to 0, and notLog and
        /// forceTokenUpdate default to false.
        /// </summary>
        Task<T> Request<T>(Func<Task<T>> call, Func<bool, Task> refreshToken = null, bool notLog = false, int attempt = 0, bool forceTokenUpdate = false);
        /// <summary>
        /// The non-generic overload reports the call's outcome only as a bool.
        /// </summary>
        Task<bool> Request(Func<Task> call, Func<bool, Task> refreshToken = null, bool notLog = false, int attempt = 0, bool forceTokenUpdate = false);
    }
}
