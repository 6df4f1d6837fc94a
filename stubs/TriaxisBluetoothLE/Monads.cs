// Stands in for the triaxis library's monad helpers (triaxis.Monads): the observables of scans and
// notifications made from a subscribe function, and a disposable from an action.
using System;
using System.Threading;

namespace triaxis.Monads
{
    public static class Observable
    {
        /// <summary>
        /// An observable whose subscription runs subscribe; the action it returns runs on Dispose (once).
        /// </summary>
        public static IObservable<T> Create<T>(Func<IObserver<T>, Action> subscribe) => new AnonymousObservable<T>(subscribe);

        /// <summary>
        /// Subscribes with an action for each value (and optionally for the error).
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError = null)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, onError));
        }

        private sealed class AnonymousObservable<T> : IObservable<T>
        {
            private readonly Func<IObserver<T>, Action> _subscribe;

            public AnonymousObservable(Func<IObserver<T>, Action> subscribe) => _subscribe = subscribe;

            public IDisposable Subscribe(IObserver<T> observer) => Disposable.Create(_subscribe(observer));
        }

        private sealed class AnonymousObserver<T> : IObserver<T>
        {
            private readonly Action<T> _onNext;
            private readonly Action<Exception> _onError;

            public AnonymousObserver(Action<T> onNext, Action<Exception> onError)
            {
                _onNext = onNext;
                _onError = onError;
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error) => _onError?.Invoke(error);

            public void OnNext(T value) => _onNext(value);
        }
    }

    public static class Disposable
    {
        public static IDisposable Create(Action dispose) => new ActionDisposable(dispose);

        private sealed class ActionDisposable : IDisposable
        {
            private Action _dispose;

            public ActionDisposable(Action dispose) => _dispose = dispose;

            public void Dispose() => Interlocked.Exchange(ref _dispose, null)?.Invoke();
        }
    }
}
