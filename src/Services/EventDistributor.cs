/*
 * Drives periodic callbacks for other services from a single one-second scheduler tick. Actions
 * are kept in five lists by frequency. Each tick runs the one-second list, then each longer list
 * whose period divides the current clock second. Register, Remove and ChangeFrequency only queue
 * changes, which the tick applies after running the actions, removals before additions, so a new
 * registration runs on a later tick at the earliest. An action's exception is logged and the
 * remaining actions still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace Recap.Services
{
    public class EventDistributor
    {
        private readonly AsyncScheduler _scheduler;
        private ILogger _log;
        
        /// <summary>
        /// A LinkedList lets high-priority entries go to the front; order within a list is the
        /// order of calls within a tick.
        /// </summary>
        private LinkedList<Reference> _events_1s = new LinkedList<Reference>();
        private LinkedList<Reference> _events_5s = new LinkedList<Reference>();
        private LinkedList<Reference> _events_15s = new LinkedList<Reference>();
        private LinkedList<Reference> _events_30s = new LinkedList<Reference>();
        private LinkedList<Reference> _events_60s = new LinkedList<Reference>();
        
        /// <summary>
        /// Pending changes are applied later because the lists may be mid-enumeration in
        /// ProcessEvent, where changing them would make the foreach throw.
        /// </summary>
        private List<Reference> _toBeRemoved = new List<Reference>();
        private List<Reference> _toBeAdded = new List<Reference>();

        public EventDistributor(ILogger log)
        {
            _log = log;

            // Runs ProcessEvent one second after construction and then about once a second. A tick
            // lasting a full second is logged as a warning, while other exceptions are logged as
            // errors.
            _scheduler = new AsyncScheduler(TimeSpan.FromSeconds(1), ProcessEvent, e =>
            {
                if (e is LongRunningTaskException)
                {
                    _log?.Warning("EventDistributor ran for longer than expected");
                }
                else
                {
                    _log?.Error(e, "Exception from EventDistributor refresh event");
                }
            });
        }

        private void ProcessEvent()
        {
            // One timestamp per tick, so every bucket in a tick tests the same second.
            DateTime now = DateTime.Now;

            foreach (Reference reference in _events_1s)
            {
                try
                {
                    reference.Action();
                }
                catch (Exception e)
                {
                    _log?.Error(e, "Exception during {Module} refresh event", reference.Module);
                }
            }

            // Buckets key on the clock second, not a tick count: a 5s action runs on ticks at
            // seconds 0, 5, 10 and so on.
            if (now.Second % 5 == 0)
            {
                foreach (Reference reference in _events_5s)
                {
                    try
                    {
                        reference.Action();
                    }
                    catch (Exception e)
                    {
                        _log?.Error(e, "Exception during {Module} refresh event", reference.Module);
                    }
                }
            }

            if (now.Second % 15 == 0)
            {
                foreach (Reference reference in _events_15s)
                {
                    try
                    {
                        reference.Action();
                    }
                    catch (Exception e)
                    {
                        _log?.Error(e, "Exception during {Module} refresh event", reference.Module);
                    }
                }
            }

            if (now.Second % 30 == 0)
            {
                foreach (Reference reference in _events_30s)
                {
                    try
                    {
                        reference.Action();
                    }
                    catch (Exception e)
                    {
                        _log?.Error(e, "Exception during {Module} refresh event", reference.Module);
                    }
                }
            }

            // True only at second 0, so 60s actions run at most once a minute, on the same tick as
            // every other bucket.
            if (now.Second % 60 == 0)
            {
                foreach (Reference reference in _events_60s)
                {
                    try
                    {
                        reference.Action();
                    }
                    catch (Exception e)
                    {
                        _log?.Error(e, "Exception during {Module} refresh event", reference.Module);
                    }
                }
            }

            if (_toBeRemoved.Any())
            {
                // The queue is swapped for a new list before applying, so a Remove made while this
                // batch is applied lands in the next batch instead of the one being enumerated.
                var removalList = _toBeRemoved;
                _toBeRemoved = new List<Reference>();

                foreach (var reference in removalList)
                {
                    switch (reference.Frequency)
                    {
                        case EventDistributorFrequency._1s:
                            // LinkedList.Remove finds the entry through Reference.Equals, which
                            // compares Ids; a reference not in the list is ignored.
                            _events_1s.Remove(reference);
                            break;
                        case EventDistributorFrequency._5s:
                            _events_5s.Remove(reference);
                            break;
                        case EventDistributorFrequency._15s:
                            _events_15s.Remove(reference);
                            break;
                        case EventDistributorFrequency._30s:
                            _events_30s.Remove(reference);
                            break;
                        case EventDistributorFrequency._60s:
                            _events_60s.Remove(reference);
                            break;
                    }
                }

            }

            if (_toBeAdded.Any())
            {
                var additionList = _toBeAdded;
                _toBeAdded = new List<Reference>();

                foreach (var reference in additionList)
                {
                    switch (reference.Frequency)
                    {
                        case EventDistributorFrequency._1s:
                            // High-priority entries go to the front and run before the others in
                            // their bucket; among several, the last one added runs first.
                            if (reference.IsHighPriority)
                                _events_1s.AddFirst(reference);
                            else
                                _events_1s.AddLast(reference);
                            break;
                        case EventDistributorFrequency._5s:
                            if (reference.IsHighPriority)
                                _events_5s.AddFirst(reference);
                            else
                                _events_5s.AddLast(reference);
                            break;
                        case EventDistributorFrequency._15s:
                            if (reference.IsHighPriority)
                                _events_15s.AddFirst(reference);
                            else
                                _events_15s.AddLast(reference);
                            break;
                        case EventDistributorFrequency._30s:
                            if (reference.IsHighPriority)
                                _events_30s.AddFirst(reference);
                            else
                                _events_30s.AddLast(reference);
                            break;
                        case EventDistributorFrequency._60s:
                            if (reference.IsHighPriority)
                                _events_60s.AddFirst(reference);
                            else
                                _events_60s.AddLast(reference);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The returned Reference is the handle later passed to Remove and ChangeFrequency.
        /// </summary>
        public Reference Register(string module, EventDistributorFrequency frequency, Action action, bool highPriority = false)
        {
            var reference = new Reference
            {
                Module = module,
                Action = action,
                Frequency = frequency,
                IsHighPriority = highPriority
            };

            _toBeAdded.Add(reference);

            return reference;
        }

        public void Remove(Reference reference)
        {
            // Removals are applied before additions, so one still waiting to be added is dropped
            // from that queue.
            _toBeAdded.Remove(reference);
            _toBeRemoved.Add(reference);
        }

        public Reference ChangeFrequency(Reference reference, EventDistributorFrequency frequency)
        {
            Remove(reference);
            // Returns a new Reference with a new Id, so the caller must keep it; the old one no
            // longer names the registration. Priority isn't carried over, and the new entry is
            // always normal priority.
            return Register(reference.Module, frequency, reference.Action, false);
        }


        public class Reference : IEquatable<Reference>
        {
            /// <summary>
            /// Equality rests only on this Id, assigned once per instance, so two References are
            /// equal only when they are the same object.
            /// </summary>
            public readonly Guid Id = Guid.NewGuid();
            public string Module;
            public EventDistributorFrequency Frequency;
            public Action Action;
            public bool IsHighPriority;

            public bool Equals(Reference other)
            {
                if (other == null)
                {
                    return false;
                }

                return Id.Equals(other.Id);
            }
        }
    }
}
