using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Recap.Observables
{
    /// <summary>
    /// Base for objects that notify bindings. Set compares and stores a field, and the returned
    /// continuation decides whether to raise PropertyChanged or run actions, optionally throttled.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaiseNow(string propertyName, bool isAsync = true)
        {
            if (isAsync)
            {
                // Handlers run on a thread pool thread, and the log line below may be written
                // before they do.
                Task.Run(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
            }
            else
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            }
            // This is logged whether or not anything is subscribed.
            App.Log?.Verbose("Raised {property} from {object}", propertyName, GetType().Name);
        }
        #endregion

        #region Delay Action Run
        /// <summary>
        /// Runs an Action, logging any exception it throws
        /// </summary>
        /// <typeparam name="T">The type to pass in and execute</typeparam>
        /// <param name="Action">The action to run</param>
        /// <param name="value">Value to pass to the Action</param>
        private void RunNow<T>(Action<T> Action, T value)
        {
            // Exceptions from the action are logged and swallowed. The setter that called it still
            // completes, and a throttle loop keeps going.
            try
            {
                Action(value);
            }
            catch (Exception e)
            {
                App.Log.Error(e, "Exception during Changed event");
            }
        }
        #endregion

        #region Fluent Setting & Continuations
        /// <summary>
        /// Sets the source to be the value, returning a 
        /// FluentContinuation class for further inspection of a raise or 
        /// running actions
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected FluentContinuation<T> Set<T>(
            ref T source,
            T value,
            [CallerMemberName] string propertyName = "")
        {
            // Object.Equals handles a null on either side; otherwise the Equals of the current field
            // value decides.
            bool isEqual = (source == null || value == null) ? Object.Equals(source, value) : source.Equals(value);

            if (!isEqual)
            {
                // The field is written only when the values differ; equal input leaves it
                // untouched.
                source = value;
            }

            // The continuation receives !isEqual, so its valueChanged is true exactly when the
            // field was written.
            return new FluentContinuation<T>(
                this,
                value,
                propertyName,
                !isEqual);
        }

        /// <summary>
        /// Sets the source of type T to be the converted value from Z, returning a FluentContinuation
        /// class for further inspection of a raise or running actions.
        /// </summary>
        /// <typeparam name="T">Type to set source to</typeparam>
        /// <typeparam name="Z">Type of value to be converted from</typeparam>
        /// <param name="source">source field</param>
        /// <param name="value">value to convert</param>
        /// <param name="convert">conversion function to apply to value</param>
        /// <param name="propertyName">name of property (auto filled :-)</param>
        /// <returns></returns>
        protected FluentContinuation<T> Set<T, Z>(
            ref T source,
            Z value,
            Func<Z, T> convert,
            [CallerMemberName] string propertyName = "")
        {
            // convert runs on every call, even when its result equals the field. Nothing here
            // catches its exceptions, so they reach the setter.
            T convertedValue = convert(value);

            return this.Set(
                ref source,
                convertedValue,
                propertyName);
        }

        /// <summary>
        /// No operation set, allows committing the FluentContinuation to 
        /// not as the raise condition
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected FluentContinuation<T> NoOp<T>(
            [CallerMemberName] string propertyName = "")
        {
            // This reports a change with default(T). RaiseIfChanged and RunIfChanged always fire,
            // the NotChanged variants never do, and Action<T> receives default(T).
            return new FluentContinuation<T>(
                this,
                default(T),
                propertyName,
                true);
        }
        #endregion

        public class FluentContinuation<T>
        {
            protected ObservableObject parent;
            protected T value;
            protected string propertyName;
            protected bool valueChanged;
            /// <summary>
            /// These are static, so every instance shares them, and each T has its own separate
            /// pair of dictionaries. Setters and the background loops use them from different
            /// threads, so every use locks the dictionary.
            /// </summary>
            private static Dictionary<(ObservableObject, string), ThrottleRaiseData> _activeRaiseThrottles = new Dictionary<(ObservableObject, string), ThrottleRaiseData>();
            private static Dictionary<(ObservableObject, string), ThrottleActionData> _activeActionThrottles = new Dictionary<(ObservableObject, string), ThrottleActionData>();
            private readonly (ObservableObject, string) _throttleKey;

            private async Task DelayAndCheckForRaise(TimeSpan throttle)
            {
                try
                {
                    // Each pass waits one interval and raises once if anything was marked. The
                    // first interval with no marks ends the loop. With a 500 ms throttle and
                    // changes at 0, 100 and 300 ms, raises happen at 0 and about 500 ms, and the
                    // loop ends near 1000 ms.
                    while (true)
                    {
                        await Task.Delay(throttle);
                        ThrottleRaiseData data;
                        lock (_activeRaiseThrottles)
                        {
                            if (_activeRaiseThrottles.TryGetValue(_throttleKey, out data))
                            {
                                if (!data.NeedsRaise)
                                {
                                    // Removing the key closes the window, so the next change raises
                                    // immediately again. It is removed under the lock, so no change
                                    // can mark it after the check and be lost.
                                    _activeRaiseThrottles.Remove(_throttleKey);
                                    break;
                                }
                                else
                                {
                                    // Cleared before the raise, so a change made during it is
                                    // raised at the next pass.
                                    data.NeedsRaise = false;
                                }
                            }
                        }
                        if (data != null)
                        {
                            parent.RaiseNow(propertyName, data.IsAsync);
                        }
                    }
                    App.Log.Debug("Ending throttle Raise task for {property} on {object}", propertyName, parent.GetType().Name);
                }
                catch (Exception e)
                {
                    // A synchronous handler that threw ends the loop; its key goes too, so the next
                    // change raises again.
                    lock (_activeRaiseThrottles)
                    {
                        _activeRaiseThrottles.Remove(_throttleKey);
                    }
                    App.Log.Error(e, "Exception in {action} from {object}", nameof(FluentContinuation<T>.DelayAndCheckForRaise), GetType().Name);
                }
            }

            private async Task DelayAndCheckForRun(TimeSpan throttle)
            {
                try
                {
                    while (true)
                    {
                        await Task.Delay(throttle).ConfigureAwait(false);
                        ThrottleActionData data;
                        T lastValue = default(T);
                        lock (_activeActionThrottles)
                        {
                            if (_activeActionThrottles.TryGetValue(_throttleKey, out data))
                            {
                                if (!data.NeedsRun)
                                {
                                    _activeActionThrottles.Remove(_throttleKey);
                                    break;
                                }
                                else
                                {
                                    // Cleared before the run, so a change made during it runs
                                    // again with the latest value.
                                    data.NeedsRun = false;
                                    lastValue = data.LastValue;
                                }
                            }
                        }
                        if (data != null)
                        {
                            // The trailing run happens on a thread pool thread, not on the
                            // thread that set the property.
                            parent.RunNow(data.Action, lastValue);
                        }
                    }
                    App.Log.Debug("Ending throttle Run task for {property} on {object}", propertyName, parent.GetType().Name);
                }
                catch (Exception e)
                {
                    App.Log.Error(e, "Exception in {action} from {object}", nameof(FluentContinuation<T>.DelayAndCheckForRun), GetType().Name);
                }
            }

            protected void RaisePropertyChangedEvent(bool isAsync = true, TimeSpan? throttle = null)
            {
                if (throttle != null)
                {
                    // The first call raises at once and opens a window. Later calls inside the
                    // window only set NeedsRaise. The isAsync of the first call is the one the
                    // background loop uses, and later isAsync values are ignored.
                    ThrottleRaiseData data;
                    lock (_activeRaiseThrottles)
                    {
                        if (_activeRaiseThrottles.TryGetValue(_throttleKey, out data))
                        {
                            // there is a pending raise, just mark that it needs raise
                            data.NeedsRaise = true;
                        }
                        else
                        {
                            _activeRaiseThrottles[_throttleKey] = new ThrottleRaiseData
                            {
                                IsAsync = isAsync
                            };
                        }
                    }
                    if (data == null)
                    {
                        // there is no pending raise, start the background task and a raise; the
                        // task starts first, so a handler that throws can't leave the key behind
                        Task.Run(() => DelayAndCheckForRaise(throttle.Value));
                        parent.RaiseNow(propertyName, isAsync);
                    }
                }
                else
                {
                    // no throttle, just raise the event
                    parent.RaiseNow(propertyName, isAsync);
                }
            }

            protected void RunAction(Action<T> Action, TimeSpan? throttle = null)
            {
                if (throttle != null)
                {
                    ThrottleActionData data;
                    lock (_activeActionThrottles)
                    {
                        if (_activeActionThrottles.TryGetValue(_throttleKey, out data))
                        {
                            // there is a pending run, just mark that it needs run
                            data.NeedsRun = true;
                            // Only the value is updated here; the Action stored by the first call is
                            // kept. An action passed during the window is not run, and the trailing
                            // run uses the latest value.
                            data.LastValue = value;
                        }
                        else
                        {
                            // LastValue stays default here. It is read only after a later call
                            // sets NeedsRun and LastValue together.
                            _activeActionThrottles[_throttleKey] = new ThrottleActionData
                            {
                                Action = Action,
                            };
                        }
                    }
                    if (data == null)
                    {
                        // there is no pending run, start a run and the background task
                        parent.RunNow(Action, value);
                        Task.Run(() => DelayAndCheckForRun(throttle.Value));
                    }
                }
                else
                {
                    // no throttle, just run the event
                    parent.RunNow(Action, value);
                }
            }

            private class ThrottleRaiseData
            {
                public bool NeedsRaise = false;

                public bool IsAsync = false;
            }

            private class ThrottleActionData
            {
                public bool NeedsRun = false;

                public Action<T> Action = null;

                public T LastValue;
            }

            public FluentContinuation(
                ObservableObject parent,
                T value,
                string propertyName,
                bool valueChanged)
            {
                this.parent = parent;
                this.value = value;
                this.propertyName = propertyName;
                this.valueChanged = valueChanged;
                // The key is the instance plus the property name, so each object has its own
                // throttle window per property.
                _throttleKey = (parent, propertyName);
            }

            /// <summary>
            /// If the value has changed, raises a notification. Defaults to raising
            /// the event on a background thread
            /// </summary>
            /// <param name="isAsync">Whether to raise the event on a background thread (default true).</param>
            /// <returns>Time to delay before raising, if there are multiple changes during this interval only one update will be sent.</returns>
            public FluentContinuation<T> RaiseIfChanged(
                bool isAsync = true,
                TimeSpan? throttle = null)
            {
                if (valueChanged)
                {
                    RaisePropertyChangedEvent(isAsync, throttle);
                }
                // Returning this allows raises and runs to be chained. Every link tests the same
                // valueChanged fixed at Set.
                return this;
            }

            /// <summary>
            /// Raises a notification only if the value hasn't changed, defaults to 
            /// raising the event on a background thread
            /// </summary>
            /// <param name="isAsync">Whether to raise the event on a background thread (default true).</param>
            /// <returns>Time to delay before raising, if there are multiple changes during this interval only one update will be sent.</returns>
            public FluentContinuation<T> RaiseIfNotChanged(
                bool isAsync = true,
                TimeSpan? throttle = null)
            {
                // This fires when the new value equalled the field, so the field was not written.
                if (!valueChanged)
                {
                    RaisePropertyChangedEvent(isAsync, throttle);
                }
                return this;
            }

            /// <summary>
            /// Always raises a notification event, defaults to raising
            /// the event on a background thread
            /// </summary>
            /// <returns>Time to delay before raising, if there are multiple changes during this interval only one update will be sent.</returns>
            /// <param name="isAsync">Whether to raise the event on a background thread (default true).</param>
            public FluentContinuation<T> RaiseAlways(
                bool isAsync = true,
                TimeSpan? throttle = null)
            {
                RaisePropertyChangedEvent(isAsync, throttle);
                return this;
            }

            /// <summary>
            /// Runs the Action based of a true comparison of the passed in value to the current value in the object
            /// </summary>
            /// <param name="action"></param>
            /// <returns>Time to delay before running, if there are multiple changes during this interval only one update will be sent.</returns>
            public FluentContinuation<T> RunIfChanged(
                Action<T> action,
                TimeSpan? throttle = null)
            {
                if (valueChanged)
                {
                    RunAction(action, throttle);
                }
                return this;
            }

            public FluentContinuation<T> RunIfChanged(
                Action action,
                TimeSpan? throttle = null)
            {
                if (valueChanged)
                {
                    // The wrapper ignores the value. Under a throttle each call makes a new
                    // wrapper, but only the first one is stored and run.
                    RunAction(value => action(), throttle);
                }
                return this;
            }

            /// <summary>
            /// Runs the Action only if the value hasn't changed
            /// </summary>
            /// <param name="action"></param>
            /// <returns>Time to delay before running, if there are multiple changes during this interval only one update will be sent.</returns>
            public FluentContinuation<T> RunIfNotChanged(
                Action action,
                TimeSpan? throttle = null)
            {
                if (!valueChanged)
                {
                    RunAction(value => action(), throttle);
                }
                return this;
            }
            public FluentContinuation<T> RunIfNotChanged(
                Action<T> action,
                TimeSpan? throttle = null)
            {
                if (!valueChanged)
                {
                    RunAction(action, throttle);
                }
                return this;
            }

            /// <summary>
            /// Runs the Action regardless of the value being diffrent or not
            /// </summary>
            /// <param name="action"></param>
            /// <returns>Time to delay before running, if there are multiple changes during this interval only one update will be sent.</returns>
            public FluentContinuation<T> RunAlways(
                Action action,
                TimeSpan? throttle = null)
            {
                RunAction(value => action(), throttle);
                return this;
            }
            public FluentContinuation<T> RunAlways(
                Action<T> action,
                TimeSpan? throttle = null)
            {
                RunAction(action, throttle);
                return this;
            }
        }
    }
}
