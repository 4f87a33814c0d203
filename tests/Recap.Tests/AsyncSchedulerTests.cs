/*
 * Tests AsyncScheduler against real time, with no start call before the runs are awaited. Each
 * test builds a scheduler with a 20 ms period, or with an hour that is then changed. It waits up
 * to the ten-second margin for a minimum count of runs or handled exceptions, then stops the
 * scheduler. Counts are asserted as lower bounds because thread timing varies between machines.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Recap.Services;
using Xunit;

namespace Recap.Tests
{
    public class AsyncSchedulerTests
    {
        /// <summary>
        /// Ten seconds is hundreds of 20 ms periods, so a timeout means the scheduler stalled and
        /// not that the machine was slow.
        /// </summary>
        private static readonly TimeSpan Margin = TimeSpan.FromSeconds(10);

        [Fact]
        public void RunsOnItsPeriod()
        {
            var runs = 0;
            var scheduler = new AsyncScheduler(TimeSpan.FromMilliseconds(20), () => Interlocked.Increment(ref runs));

            Assert.True(SpinWait.SpinUntil(() => runs >= 3, Margin));
            scheduler.Stop();
        }

        [Fact]
        public void AnExceptionReachesTheHandlerAndTheLoopGoesOn()
        {
            var handled = new ConcurrentQueue<Exception>();
            // The action throws on every run, so at least three handled exceptions also show that
            // the loop kept going after the first one.
            var scheduler = new AsyncScheduler(TimeSpan.FromMilliseconds(20), () => throw new InvalidOperationException("boom"),
                e => handled.Enqueue(e));

            Assert.True(SpinWait.SpinUntil(() => handled.Count >= 3, Margin));
            scheduler.Stop();
            Assert.All(handled, e => Assert.IsType<InvalidOperationException>(e));
        }

        [Fact]
        public void ARunLongerThanThePeriodReachesTheHandler()
        {
            var handled = new ConcurrentQueue<Exception>();
            // Each run sleeps 60 ms, three times the 20 ms period, so every run overruns.
            var scheduler = new AsyncScheduler(TimeSpan.FromMilliseconds(20), () => Thread.Sleep(60), e => handled.Enqueue(e));

            Assert.True(SpinWait.SpinUntil(() => handled.Count >= 1, Margin));
            scheduler.Stop();
            // Only the first handled exception is checked, and it must be a
            // LongRunningTaskException.
            Assert.IsType<LongRunningTaskException>(handled.ToArray()[0]);
        }

        [Fact]
        public void StopEndsTheRuns()
        {
            var runs = 0;
            var scheduler = new AsyncScheduler(TimeSpan.FromMilliseconds(20), () => Interlocked.Increment(ref runs));
            Assert.True(SpinWait.SpinUntil(() => runs >= 1, Margin));

            scheduler.Stop();
            var runsAtStop = runs;
            // Half a second is 25 periods, so a scheduler still running would add far more than
            // one run.
            Thread.Sleep(500);

            // A run under way when Stop came may still finish.
            Assert.InRange(runs, runsAtStop, runsAtStop + 1);
        }

        [Fact]
        public async Task SetRunFrequencyAsync_GoesOnAtTheNewPeriod()
        {
            var runs = 0;
            // At this period the first run would come only after an hour.
            var scheduler = new AsyncScheduler(TimeSpan.FromHours(1), () => Interlocked.Increment(ref runs));

            await scheduler.SetRunFrequencyAsync(TimeSpan.FromMilliseconds(20));

            Assert.True(SpinWait.SpinUntil(() => runs >= 3, Margin));
            scheduler.Stop();
        }
    }
}
