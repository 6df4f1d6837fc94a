// Stands in for the triaxis BluetoothLE library's OperationQueue: GATT operations run one at a time (a platform's
// GATT client takes one request at a time), each after its start delay and ended by a timeout.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace triaxis.BluetoothLE
{
    public sealed class OperationQueue
    {
        private readonly SemaphoreSlim _one = new SemaphoreSlim(1, 1);

        public OperationQueue(int timeoutMs = 10000)
        {
            TimeoutMs = timeoutMs;
        }

        public int TimeoutMs { get; }

        /// <summary>
        /// Runs an operation after those queued before it; its result, or TimeoutException.
        /// </summary>
        public async Task<T> Enqueue<T>(Func<Task<T>> operation)
        {
            var op = new FuncOperation<T>(operation);
            await Run(op).ConfigureAwait(false);
            return await op.Result.ConfigureAwait(false);
        }

        internal async Task Run(IOperation op)
        {
            await _one.WaitAsync().ConfigureAwait(false);
            try
            {
                if (op.StartDelay > 0)
                    await Task.Delay(op.StartDelay).ConfigureAwait(false);
                try
                {
                    op.Start(this);
                }
                catch (Exception e)
                {
                    op.Abort(e);
                }
                var done = await Task.WhenAny(op.Task, Task.Delay(TimeoutMs)).ConfigureAwait(false);
                if (done != op.Task)
                    op.OnTimeout();
            }
            finally
            {
                _one.Release();
            }
        }

        private sealed class FuncOperation<T> : IOperation
        {
            private readonly Func<Task<T>> _operation;
            private readonly TaskCompletionSource<T> _result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

            public FuncOperation(Func<Task<T>> operation) => _operation = operation;

            public Task<T> Result => _result.Task;

            public Task Task => _result.Task.ContinueWith(_ => { }, TaskScheduler.Default);

            public int StartDelay => 0;

            public void Start(OperationQueue q)
            {
                _operation().ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        _result.TrySetException(t.Exception.InnerExceptions);
                    else if (t.IsCanceled)
                        _result.TrySetCanceled();
                    else
                        _result.TrySetResult(t.Result);
                }, TaskScheduler.Default);
            }

            public void OnTimeout() => _result.TrySetException(new TimeoutException("The Bluetooth LE operation timed out"));

            public void Abort(Exception e) => _result.TrySetException(e);

            public void Cancel() => _result.TrySetCanceled();

            public IEnumerable<KeyValuePair<string, object>> GetScope()
            {
                yield break;
            }
        }
    }
}
