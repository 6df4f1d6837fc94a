/*
 * Runs an async callback once after dueTime milliseconds and then every period milliseconds until
 * cancelled, using the timer itself as the CancellationTokenSource that stops it. The constructor
 * chains a Task.Delay on the timer's own token to a continuation on the caller's synchronization
 * context. That continuation loops: it awaits the callback, logs and stops on any exception,
 * waits, and stops after one pass when repeat is false. When the loop exits it completes the task
 * that WaitForCancel awaits, and Dispose cancels the token the loop checks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TalriZa.Extensions
{
	public sealed class AsyncAwaitTimer : System.Threading.CancellationTokenSource
	{
		/// <summary>
		/// Set to true once the loop exits, whatever the reason.
		/// </summary>
		private TaskCompletionSource<bool> _cancel;
		public AsyncAwaitTimer(Func<object, Task> callback, object state, int dueTime, int period, bool repeat = true)
		{
			_cancel = new TaskCompletionSource<bool>();

			// The loop is skipped when the token is cancelled before dueTime, so the callback
			// never runs. FromCurrentSynchronizationContext throws when the
			// constructing thread has no synchronization context.
			Task.Delay(dueTime, this.Token)
							 .ContinueWith(async (t, s) =>
							 {
								 var tuple = (Tuple<Func<object, Task>, object>)s;

								 while (!this.IsCancellationRequested)
								 {
									 try
									 {
										 await tuple.Item1(tuple.Item2);
									 }
									 catch (Exception ex)
									 {
										 Galtadex.Mobile.LogHelper.Log(ex.ToString());
										 break;
									 }

									 // Under 100 ms a single uncancellable delay is used; from 100
									 // ms up the wait polls in 10 ms steps, so a 1000 ms period
									 // checks for cancel about 100 times.
									 if (period < 100)
									 {
										 await Task.Delay(period);
									 }
									 else
									 {
										 var start = DateTime.Now;
										 while ((DateTime.Now - start).TotalMilliseconds < period && !this.IsCancellationRequested)
										 {
											 await Task.Delay(10);
										 }
									 }

									 if (!repeat)
										 break;

								 }

								 _cancel.SetResult(true);

							 }, Tuple.Create(callback, state),
							 CancellationToken.None,
							 TaskContinuationOptions.ExecuteSynchronously,
							 TaskScheduler.FromCurrentSynchronizationContext()
							 );
		}

		public bool IsDisposed { get; private set; }


		public async Task WaitForCancel()
		{
			await _cancel.Task;
		}

		protected override void Dispose(bool disposing)
		{
			IsDisposed = true;
			if (disposing)
				base.Cancel();

			base.Dispose(disposing);
		}
	}
}
