// Stand-in for Android's Looper: the message loop of a thread. The main looper runs queued work in
// order on one thread of its own, which is the app's UI thread; awaits on it resume on it.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        /// <summary>
        /// The main looper's thread is made on first use of MainLooper, as a background thread,
        /// unlike Android, where the main looper runs on the thread the process starts with.
        /// </summary>
        private static readonly Lazy<Looper> _mainLooper = new Lazy<Looper>(() => new Looper("main"));

        [ThreadStatic]
        private static Looper _threadLooper;

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        private Looper(string name)
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = name };
            _thread.Start();
        }

        public static Looper MainLooper => _mainLooper.Value;

        public static Looper MyLooper() => _threadLooper;

        internal bool IsCurrentThread => _threadLooper == this;

        internal void Enqueue(Action action) => _queue.Add(action);

        private void Loop()
        {
            _threadLooper = this;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // Android would end the app here; the stand-in reports it and goes on.
                    Console.Error.WriteLine("Unhandled exception on thread " + _thread.Name + ": " + ex);
                }
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _looper.Enqueue(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            // This always gives true, since these loopers never quit; Android gives false when the
            // looper is exiting.
            _looper.Enqueue(action);
            return true;
        }
    }
}
