// Stands in for the Android phone's main (UI) thread: its message queue, its timers and its synchronization context.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace CyleRia.AndroidHost
{
    /// <summary>
    /// One thread that runs posted actions in order and timers when they fall due, as Android's
    /// main looper does. A SynchronizationContext on that thread posts back to the queue, so await
    /// continuations return to the main thread.
    /// </summary>
    public sealed class MainLoop
    {
        private readonly object _gate = new object();
        private readonly Queue<Posted> _queue = new Queue<Posted>();
        private readonly List<Timer> _timers = new List<Timer>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly Action<Exception> _onError;
        private Thread _thread;
        private bool _stopping;
        private long _timerSequence;
        private long _lastPostedRunAt;

        public MainLoop(Action<Exception> onError)
        {
            _onError = onError;
        }

        /// <summary>
        /// Raised on the loop thread each time the queue has run empty after actions or timers ran.
        /// </summary>
        public event Action Idle;

        public Thread Thread => _thread;

        public bool IsLoopThread => Thread.CurrentThread == _thread;

        /// <summary>
        /// Posted actions waiting to run.
        /// </summary>
        public int Pending
        {
            get
            {
                lock (_gate)
                {
                    return _queue.Count;
                }
            }
        }

        /// <summary>
        /// Milliseconds since a posted action (not a timer) last finished.
        /// </summary>
        public long QuietMilliseconds => _clock.ElapsedMilliseconds - Interlocked.Read(ref _lastPostedRunAt);

        public void Start(string name)
        {
            var started = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext(this));
                started.Set();
                Run();
            })
            {
                IsBackground = true,
                Name = name
            };
            _thread.Start();
            started.Wait();
        }

        public bool IsStopped
        {
            get
            {
                lock (_gate)
                {
                    return _stopping;
                }
            }
        }

        /// <summary>
        /// Queues the action; dropped once the loop is stopped. An action that is not activity
        /// (the host looking at the screen) leaves QuietMilliseconds running.
        /// </summary>
        public bool Post(Action action, bool activity = true)
        {
            lock (_gate)
            {
                if (_stopping)
                {
                    return false;
                }

                _queue.Enqueue(new Posted { Action = action, Activity = activity });
                Monitor.PulseAll(_gate);
                return true;
            }
        }

        /// <summary>
        /// Calls the callback on the loop every interval while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var milliseconds = Math.Max(1L, (long)interval.TotalMilliseconds);
            lock (_gate)
            {
                _timers.Add(new Timer
                {
                    DueAt = _clock.ElapsedMilliseconds + milliseconds,
                    Interval = milliseconds,
                    Callback = callback,
                    Sequence = _timerSequence++
                });
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>
        /// Ends the loop after the action that is running; queued actions and timers are dropped.
        /// </summary>
        public void Stop()
        {
            lock (_gate)
            {
                _stopping = true;
                _queue.Clear();
                _timers.Clear();
                Monitor.PulseAll(_gate);
            }
        }

        public bool Join(TimeSpan timeout)
        {
            return _thread == null || IsLoopThread || _thread.Join(timeout);
        }

        private void Run()
        {
            var wasBusy = true;

            while (true)
            {
                Posted action = null;
                Timer timer = null;

                lock (_gate)
                {
                    while (true)
                    {
                        if (_stopping)
                        {
                            return;
                        }

                        var now = _clock.ElapsedMilliseconds;
                        timer = NextDueTimer(now);

                        if (timer != null)
                        {
                            _timers.Remove(timer);
                            break;
                        }

                        if (_queue.Count > 0)
                        {
                            action = _queue.Dequeue();
                            break;
                        }

                        if (wasBusy)
                        {
                            // Tell the idle listeners once per busy stretch, outside the lock.
                            break;
                        }

                        var wait = NextTimerDelay(now);
                        Monitor.Wait(_gate, wait < 0 ? 1000 : (int)Math.Min(wait, 1000));
                    }
                }

                if (timer != null)
                {
                    var again = Execute(() => timer.Callback(), true);

                    if (again)
                    {
                        lock (_gate)
                        {
                            if (!_stopping)
                            {
                                timer.DueAt = _clock.ElapsedMilliseconds + timer.Interval;
                                _timers.Add(timer);
                            }
                        }
                    }

                    wasBusy = true;
                    continue;
                }

                if (action != null)
                {
                    Execute(() =>
                    {
                        action.Action();
                        return false;
                    }, false);

                    if (action.Activity)
                    {
                        Interlocked.Exchange(ref _lastPostedRunAt, _clock.ElapsedMilliseconds);
                        wasBusy = true;
                    }

                    continue;
                }

                wasBusy = false;
                Execute(() =>
                {
                    Idle?.Invoke();
                    return false;
                }, false);
            }
        }

        private bool Execute(Func<bool> work, bool isTimer)
        {
            try
            {
                return work();
            }
            catch (Exception exception)
            {
                // As MainActivity's handler marks Android's unhandled exceptions handled, the loop
                // reports the exception and goes on.
                _onError?.Invoke(exception);
                return false;
            }
        }

        private Timer NextDueTimer(long now)
        {
            Timer next = null;

            foreach (var timer in _timers)
            {
                if (timer.DueAt <= now && (next == null || timer.DueAt < next.DueAt || (timer.DueAt == next.DueAt && timer.Sequence < next.Sequence)))
                {
                    next = timer;
                }
            }

            return next;
        }

        private long NextTimerDelay(long now)
        {
            long delay = -1;

            foreach (var timer in _timers)
            {
                var due = Math.Max(0, timer.DueAt - now);
                if (delay < 0 || due < delay)
                {
                    delay = due;
                }
            }

            return delay;
        }

        private class Posted
        {
            public Action Action;
            public bool Activity;
        }

        private class Timer
        {
            public long DueAt;
            public long Interval;
            public long Sequence;
            public Func<bool> Callback;
        }
    }

    /// <summary>
    /// The main thread's context: Post queues on the loop; Send runs at once on the loop thread and
    /// waits for the loop from any other.
    /// </summary>
    public sealed class MainLoopSynchronizationContext : SynchronizationContext
    {
        private readonly MainLoop _loop;

        public MainLoopSynchronizationContext(MainLoop loop)
        {
            _loop = loop;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _loop.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_loop.IsLoopThread)
            {
                d(state);
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _loop.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception exception)
                    {
                        error = exception;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            if (error != null)
            {
                throw error;
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
