/*
 * Debounces calls. Each Touch puts a new cancellation source in the shared field and cancels the
 * one it replaces, so when delayed calls overlap only the last one runs its delegate. A zero
 * timeout runs the delegate at once. The generic overload returns the delegate's result, or
 * default(T) when that call was superseded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace core.talleVia.thread
{
	public class DelayedAction
	{
		private CancellationTokenSource _cancellationTokenSource;
		
		public async Task Touch(Action action, int timeout = 0)
		{
			using (var cancellationTokenSource = new CancellationTokenSource())
			{
				//cancel previous action if any
				Interlocked.Exchange(ref _cancellationTokenSource, cancellationTokenSource)?.Cancel();

				try
				{
					if (timeout == 0)
					{
						action();
					}
					else
					{
						// Example: Touch(a, 300) followed by Touch(b, 300) 100 ms later cancels
						// a's delay, which then throws OperationCanceledException, swallowed
						// below; only b runs.
						await Task.Delay(timeout, cancellationTokenSource.Token);
						if (!cancellationTokenSource.IsCancellationRequested)
						{
							action();
						}
					}
				}
				catch (OperationCanceledException)
				{
					// ignore
				}
				finally
				{
					// Staying clean so that it can be reused
					Interlocked.CompareExchange(ref _cancellationTokenSource, null, cancellationTokenSource);
				}
			}
		}

		public async Task<T> Touch<T>(Func<T> func, int timeout = 0)
		{
			using (var cancellationTokenSource = new CancellationTokenSource())
			{
				//cancel previous action if any
				Interlocked.Exchange(ref _cancellationTokenSource, cancellationTokenSource)?.Cancel();

				try
				{
					if (timeout == 0)
					{
						return func();
					}
					else
					{
						await Task.Delay(timeout, cancellationTokenSource.Token);
						if (!cancellationTokenSource.IsCancellationRequested)
						{
							return func();
						}
					}
				}
				catch (OperationCanceledException)
				{
					// ignore
				}
				finally
				{
					// Staying clean so that it can be reused
					Interlocked.CompareExchange(ref _cancellationTokenSource, null, cancellationTokenSource);
				}
			}

			// Reached when the delay was cancelled, including a cancel that arrived after the
			// delay finished but before func ran.
			return default(T);
		}

	}
}
