// Part of the stand-in device (not an Android API): the main thread with its queue, the main looper of
// Xamarin.Android. RunOnUiThread, looper callbacks, broadcasts and service callbacks run here, and its
// SynchronizationContext makes `await` in a screen resume on it.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace StandIn.Device
{
    internal sealed class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        readonly Action<Exception> crash;
        int pending;
        volatile bool stopped;

        internal MainThread(Action<Exception> crash)
        {
            this.crash = crash;
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        internal bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>After Stop nothing more runs: the process is gone.</summary>
        internal void Stop() => stopped = true;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    if (!stopped)
                        action();
                }
                catch (Exception e)
                {
                    crash(e);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        /// <summary>Queues the action; it runs after everything queued before it.</summary>
        internal void Post(Action action)
        {
            if (stopped)
                return;
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the action on the main thread and waits for it (as input events are dispatched).</summary>
        internal void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            var done = new ManualResetEventSlim();
            Post(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    done.Set();
                }
            });
            while (!done.Wait(50))
                if (stopped)
                    return;
        }

        /// <summary>Waits until the queue has stayed empty for quietMs (at most maxMs in all).</summary>
        internal void WaitIdle(int quietMs, int maxMs)
        {
            var clock = Stopwatch.StartNew();
            long idleSince = -1;
            while (clock.ElapsedMilliseconds < maxMs && !stopped)
            {
                if (Volatile.Read(ref pending) != 0)
                    idleSince = -1;
                else if (idleSince < 0)
                    idleSince = clock.ElapsedMilliseconds;
                else if (clock.ElapsedMilliseconds - idleSince >= quietMs)
                    return;
                Thread.Sleep(5);
            }
        }
    }
}
