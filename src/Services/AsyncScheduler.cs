/*
 * Runs a delegate repeatedly on a thread-pool loop, aiming for one start per run frequency: each
 * wait is the frequency minus how long the previous run took. Every constructor reduces its action
 * and optional handler to task-returning delegates and starts the loop at once, so scheduling
 * begins on construction. Stopping cancels the shared token source. Changing the frequency waits
 * for the running loop to end, then starts a new one with a fresh token source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Recap.Services
{
    /// <summary>
    /// This class will run Action/Tasks on a specific frequency and trap exceptions that the called code throws while attempting to be agnostic
    /// of the possibility that that runtime could crash with an exception. If the child function runs for longer than the alloted amount of time
    /// then an exception will be passed to the exception handler though the execution will not be terminated.
    /// </summary>
    public class AsyncScheduler
    {
        /// <summary>
        /// Read on every loop iteration; assigned only by the constructors and
        /// SetRunFrequencyAsync.
        /// </summary>
        private TimeSpan _runFrequency;
        /// <summary>
        /// Replaced by SetRunFrequencyAsync, because a cancelled source can't be reset. The loop
        /// reads this field on each pass, so a new loop sees the new source.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private readonly Func<CancellationToken, Task> _action;
        private readonly Func<Exception, Task> _exceptionHandler;

        /// <summary>
        /// Holds the continuation chained after the loop, not the loop task itself, so awaiting it
        /// also waits for the restart decision. The continuation sets it back to null.
        /// </summary>
        private Task _bgTask;

        public AsyncScheduler(TimeSpan runFrequency, Action action)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            // Synchronous actions are wrapped to return a completed task, so the loop awaits every
            // kind of action the same way.
            _action = token =>
            {
                action();
                return Task.CompletedTask;
            };

            RunBackgroundTask();
        }

        public AsyncScheduler(TimeSpan runFrequency, Func<Task> action)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            _action = token => action();

            RunBackgroundTask();
        }

        public AsyncScheduler(TimeSpan runFrequency, Action<CancellationToken> action)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            _action = token =>
            {
                action(token);
                return Task.CompletedTask;
            };

            RunBackgroundTask();
        }

        public AsyncScheduler(TimeSpan runFrequency, Func<CancellationToken, Task> action)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            _action = action;

            RunBackgroundTask();
        }

        public AsyncScheduler(TimeSpan runFrequency, Action action, Action<Exception> exceptionHandler)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            _action = token =>
            {
                action();
                return Task.CompletedTask;
            };
            // Handlers are wrapped likewise. With no handler passed, as in the first four
            // constructors, this field stays null and the ?.Invoke calls skip reporting.
            _exceptionHandler = e =>
            {
                exceptionHandler(e);
                return Task.CompletedTask;
            };

            RunBackgroundTask();
        }

        public AsyncScheduler(TimeSpan runFrequency, Action action, Func<Exception, Task> exceptionHandler)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            _action = token =>
            {
                action();
                return Task.CompletedTask;
            };
            _exceptionHandler = exceptionHandler;

            RunBackgroundTask();
        }

        public AsyncScheduler(TimeSpan runFrequency, Func<Task> action, Action<Exception> exceptionHandler)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            _action = token => action();
            _exceptionHandler = e =>
            {
                exceptionHandler(e);
                return Task.CompletedTask;
            };

            RunBackgroundTask();
        }

        public AsyncScheduler(TimeSpan runFrequency, Func<Task> action, Func<Exception, Task> exceptionHandler)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            _action = token => action();
            _exceptionHandler = exceptionHandler;

            RunBackgroundTask();
        }

        public AsyncScheduler(TimeSpan runFrequency, Action<CancellationToken> action, Action<Exception> exceptionHandler)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            _action = token =>
            {
                action(token);
                return Task.CompletedTask;
            };
            _exceptionHandler = e =>
            {
                exceptionHandler(e);
                return Task.CompletedTask;
            };

            RunBackgroundTask();
        }

        public AsyncScheduler(TimeSpan runFrequency, Action<CancellationToken> action, Func<Exception, Task> exceptionHandler)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            _action = token =>
            {
                action(token);
                return Task.CompletedTask;
            };
            _exceptionHandler = exceptionHandler;

            RunBackgroundTask();
        }

        public AsyncScheduler(TimeSpan runFrequency, Func<CancellationToken, Task> action, Action<Exception> exceptionHandler)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            _action = action;
            _exceptionHandler = e =>
            {
                exceptionHandler(e);
                return Task.CompletedTask;
            };

            RunBackgroundTask();
        }

        public AsyncScheduler(TimeSpan runFrequency, Func<CancellationToken, Task> action, Func<Exception, Task> exceptionHandler)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _runFrequency = runFrequency;
            _action = action;
            _exceptionHandler = exceptionHandler;

            RunBackgroundTask();
        }

        private void RunBackgroundTask()
        {
            try
            {
                _bgTask = Task.Run(async () =>
                {
                    // Zero before the first run, so the first wait is a full period: the action
                    // first runs one run frequency after construction.
                    var delta = TimeSpan.Zero;

                    while (!_cancellationTokenSource.IsCancellationRequested)
                    {
                        try
                        {
                            // Subtracting the last run's duration keeps start-to-start spacing
                            // near the frequency. With a 1000 ms frequency and a 300 ms run, 700
                            // goes to Between with bounds 0 and 1000. The int cast drops
                            // fractional milliseconds.
                            int waitMs = (int)((_runFrequency - delta).TotalMilliseconds).Between(0, _runFrequency.TotalMilliseconds);
                            if (waitMs > 0)
                            {
                                try
                                {
                                    // Cancellation ends the delay early with
                                    // TaskCanceledException, which is caught so the check below
                                    // can leave the loop.
                                    await Task.Delay(waitMs, _cancellationTokenSource.Token).ConfigureAwait(false);
                                }
                                catch (TaskCanceledException)
                                {
                                    //If the wait was cancelled, then something's going on and we need to end this execution permanently
                                }
                            }

                            // Checked again after the wait, so a Stop during the delay prevents
                            // one more run.
                            if (_cancellationTokenSource.IsCancellationRequested)
                            {
                                break;
                            }
                            
                            var nowTime = DateTime.Now;
                            await _action(_cancellationTokenSource.Token);
                            // Measured until the action's task completes, so awaited asynchronous
                            // work counts toward the duration.
                            delta = DateTime.Now - nowTime;

                            // A run lasting at least one full period is reported but not
                            // interrupted. The next wait computation then starts at zero or below.
                            if (delta >= _runFrequency)
                            {
                                _exceptionHandler?.Invoke(new LongRunningTaskException("The scheduled task ran for longer than expected"));
                            }
                        }
                        catch (Exception e)
                        {
                            // Handler failures are swallowed so a faulty handler can't end the
                            // loop.
                            try
                            {
                                _exceptionHandler?.Invoke(e);
                            }
                            catch
                            {
                                //Swallow exception
                            }
                        }
                    }
                }).ContinueWith(t =>
                {
                    // The loop body catches its own exceptions, so ending without cancellation is
                    // unexpected, and in that case a new loop is started.
                    _bgTask = null;

                    if (!_cancellationTokenSource.IsCancellationRequested)
                    {
                        RunBackgroundTask();
                    }
                });
            }
            catch (Exception e)
            {
                // Failures starting the task or its continuation go to the handler, if there is
                // one.
                try
                {
                    _exceptionHandler?.Invoke(e);
                }
                catch { }
            }
        }

        /// <summary>
        /// Cancels without waiting; the current run isn't aborted, since the action is only handed
        /// the token. The source stays cancelled, so a stopped scheduler starts again only through
        /// SetRunFrequencyAsync.
        /// </summary>
        public void Stop()
        {
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Does nothing while no loop is recorded, including after the continuation has cleared
        /// _bgTask.
        /// </summary>
        public async Task StopAndWaitAsync()
        {
            var bgTask = _bgTask;
            if (bgTask != null)
            {
                _cancellationTokenSource.Cancel();
                await bgTask;
            }
        }

        /// <summary>
        /// The old loop must end before the fields change. Otherwise it would read the new,
        /// uncancelled source and keep running beside the new loop.
        /// </summary>
        public async Task SetRunFrequencyAsync(TimeSpan runFrequency)
        {
            await StopAndWaitAsync();

            _runFrequency = runFrequency;

            _cancellationTokenSource = new CancellationTokenSource();
            RunBackgroundTask();
        }
    }
}
