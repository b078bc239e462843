// Stands in for the Android phone's view of its network traffic: counts the app's HTTP requests in flight, so the host knows when a screen has settled.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace CyleRia.AndroidHost
{
    /// <summary>
    /// Listens to HttpClient's diagnostic events (request sent, response or failure) for the whole
    /// process.
    /// </summary>
    internal sealed class HttpActivity : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private const string RequestEvent = "System.Net.Http.Request";
        private const string ResponseEvent = "System.Net.Http.Response";

        private static readonly object Gate = new object();
        private static HttpActivity _instance;
        private static int _inFlight;

        /// <summary>
        /// Requests sent whose response has not come back yet.
        /// </summary>
        public static int InFlight => Math.Max(0, Volatile.Read(ref _inFlight));

        public static void EnsureListening()
        {
            lock (Gate)
            {
                if (_instance == null)
                {
                    _instance = new HttpActivity();
                    DiagnosticListener.AllListeners.Subscribe(_instance);
                }
            }
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this, name => name == RequestEvent || name == ResponseEvent);
            }
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == RequestEvent)
            {
                Interlocked.Increment(ref _inFlight);
            }
            else if (value.Key == ResponseEvent)
            {
                Interlocked.Decrement(ref _inFlight);
            }
        }

        void IObserver<DiagnosticListener>.OnCompleted()
        {
        }

        void IObserver<DiagnosticListener>.OnError(Exception error)
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnCompleted()
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnError(Exception error)
        {
        }
    }
}
