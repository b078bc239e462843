/*
 * Runs a delegate on the main thread and blocks the caller until it returns its result; a failure
 * surfaces as the delegate's own exception rather than as an AggregateException.
 */
using System;
using Xamarin.Essentials;

namespace CyleRia.Helpers
{
    public static class AsyncUtil
    {
        public static TResult RunOnMainThreadSync<TResult>(Func<TResult> action)
        {
            var result = default(TResult);
            try
            {
                result = MainThread.InvokeOnMainThreadAsync(action).Result;
            }
            catch (AggregateException exception)
            {
                throw exception.InnerException;
            }

            return result;
        }
    }
}
