// Part of the Xamarin.Forms.Platform.Android stand-in: the app's UI thread. Work posted to it
// runs in order on the thread that started the app; it counts the async-void operations in
// flight, so the text host can tell when the app has settled.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int operations;

        public Thread Thread { get; } = Thread.CurrentThread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(s =>
            {
                try { d(s); }
                finally { done.Set(); }
            }, state);
            done.Wait();
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs posted work until none is queued and no operation is in flight, or until
        /// <paramref name="stop"/> holds (a dialog waits for an answer).
        /// </summary>
        public void RunUntilSettled(Func<bool> stop)
        {
            while (true)
            {
                while (queue.TryTake(out var work))
                    Run(work);
                if (Volatile.Read(ref operations) == 0 || stop())
                    return;
                if (queue.TryTake(out var next, 50))
                    Run(next);
            }
        }

        /// <summary>An exception that nothing caught ends the app, as on a phone.</summary>
        static void Run((SendOrPostCallback callback, object state) work)
        {
            try
            {
                work.callback(work.state);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Unhandled exception, the app stops: " + ex);
                Console.Out.Flush();
                Environment.Exit(1);
            }
        }
    }
}
