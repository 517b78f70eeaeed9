// Stands in for Android's main thread (its Looper): one thread runs every UI callback in order, and
// async continuations of the app come back to it through this SynchronizationContext.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace TradeCensus.Device
{
    sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly int _threadId = Environment.CurrentManagedThreadId;

        public static Looper Main { get; private set; }

        /// <summary>Makes the calling thread the main thread.</summary>
        public static Looper Prepare()
        {
            Main = new Looper();
            SetSynchronizationContext(Main);
            return Main;
        }

        public bool IsMainThread => Environment.CurrentManagedThreadId == _threadId;

        /// <summary>Called whenever a callback throws; Android would end the app, the Device shows it.</summary>
        public Action<Exception> Crashed;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action action) => _queue.Add(action);

        /// <summary>Runs one queued callback, waiting up to <paramref name="timeoutMs"/> for one.</summary>
        public bool RunOne(int timeoutMs)
        {
            if (!_queue.TryTake(out var action, timeoutMs))
                return false;
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Crashed?.Invoke(ex);
            }
            return true;
        }

        /// <summary>Runs callbacks until none came for <paramref name="quietMs"/> or <paramref name="maxMs"/> passed.</summary>
        public void RunUntilQuiet(int quietMs, int maxMs)
        {
            var total = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (quiet.ElapsedMilliseconds < quietMs && total.ElapsedMilliseconds < maxMs)
            {
                if (RunOne(20))
                    quiet.Restart();
            }
        }
    }
}
