/*
 * Tests EventDistributor with its real one-second ticks. Each action logs its name into a shared
 * queue, and each test waits until a chosen name has run enough times. It then asserts either the
 * order of the first entries or the counts. The cases are registering from inside a running
 * action, removing an action from inside or before a tick, an action that throws, priority within
 * a bucket, and ChangeFrequency. xUnit builds a new class instance for each test, so every test
 * has its own distributor and queue.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Recap.Services;
using Xunit;

namespace Recap.Tests
{
    /// <summary>
    /// The distributor ticks once a second, so each test waits for ticks with a wide margin and
    /// asserts order and counts.
    /// </summary>
    public class EventDistributorTests
    {
        private static readonly TimeSpan Margin = TimeSpan.FromSeconds(20);
        private readonly EventDistributor _distributor = new EventDistributor(null);
        private readonly ConcurrentQueue<string> _runs = new ConcurrentQueue<string>();

        /// <summary>
        /// Registers an action that only logs its name, at 1 s unless a frequency is given. The
        /// reference it returns is what Remove and ChangeFrequency take.
        /// </summary>
        private EventDistributor.Reference Register(string name, bool highPriority = false, EventDistributorFrequency frequency = EventDistributorFrequency._1s)
        {
            return _distributor.Register(name, frequency, () => _runs.Enqueue(name), highPriority);
        }

        private int Count(string name)
        {
            return _runs.Count(r => r == name);
        }

        private void WaitFor(string name, int count)
        {
            Assert.True(SpinWait.SpinUntil(() => Count(name) >= count, Margin));
        }

        [Fact]
        public void ARegisteredActionRunsFromTheNextTickOn()
        {
            var isRegistered = false;
            _distributor.Register("first", EventDistributorFrequency._1s, () =>
            {
                _runs.Enqueue("first");
                // The flag registers "second" only on the first run of "first", not on every tick.
                if (!isRegistered)
                {
                    isRegistered = true;
                    Register("second");
                }
            });

            WaitFor("second", 2);

            // "second" was registered during the first tick, so it joins only in the next one.
            Assert.Equal(new[] {"first", "first", "second", "first", "second"}, _runs.Take(5));
        }

        [Fact]
        public void RemoveStopsTheAction()
        {
            EventDistributor.Reference reference = null;
            reference = _distributor.Register("removed", EventDistributorFrequency._1s, () =>
            {
                _runs.Enqueue("removed");
                // The action removes itself on its first run, so "removed" must end with exactly
                // one run.
                _distributor.Remove(reference);
            });
            // Removed before the tick that would add it.
            _distributor.Remove(Register("removedAtOnce"));
            Register("ticks");

            // Four ticks give "removed" and "removedAtOnce" time to show any run they should not
            // have.
            WaitFor("ticks", 4);

            Assert.Equal(1, Count("removed"));
            Assert.Equal(0, Count("removedAtOnce"));
        }

        [Fact]
        public void AThrowingActionDoesNotStopTheOthers()
        {
            _distributor.Register("throws", EventDistributorFrequency._1s, () =>
            {
                _runs.Enqueue("throws");
                throw new InvalidOperationException("boom");
            });
            Register("after");

            WaitFor("after", 2);

            // "throws" ran again on a later tick, so its exception neither stopped the others nor
            // removed it.
            Assert.True(Count("throws") >= 2);
        }

        [Fact]
        public void AHighPriorityActionRunsFirstInItsBucket()
        {
            Register("normal");
            Register("high", highPriority: true);

            WaitFor("normal", 2);

            // "high" was registered after "normal" yet runs ahead of it on every tick.
            Assert.Equal(new[] {"high", "normal", "high", "normal"}, _runs.Take(4));
        }

        [Fact]
        public void ChangeFrequencyReturnsANewNormalPriorityReferenceAndTheOldOneStops()
        {
            var original = Register("moved", highPriority: true);
            EventDistributor.Reference moved = null;
            _distributor.Register("ticks", EventDistributorFrequency._1s, () =>
            {
                _runs.Enqueue("ticks");
                if (moved == null && Count("moved") > 0)
                {
                    // The move happens inside a tick, once "moved" has run at 1 s. The guard keeps
                    // it to a single ChangeFrequency call.
                    moved = _distributor.ChangeFrequency(original, EventDistributorFrequency._60s);
                }
            });

            WaitFor("moved", 1);
            WaitFor("ticks", 5);

            // The returned reference is not equal to the old one. It also drops high priority,
            // takes the new frequency and keeps the same action.
            Assert.False(moved.Equals(original));
            Assert.False(moved.IsHighPriority);
            Assert.Equal(EventDistributorFrequency._60s, moved.Frequency);
            Assert.Equal(original.Action, moved.Action);
            // The 60 second bucket runs at most once in these few seconds; the 1 second one
            // would run at every tick.
            Assert.InRange(Count("moved"), 1, 2);
        }
    }
}
