/*
 * Checks the general helpers: deep copies and file round trips through Serializer, a thread pool
 * that runs and aborts work items, a one-to-one dictionary read both ways, and rounding of lengths
 * to device pixels through the static Crisp.dpiFactor. Every wait is bounded, so a broken helper
 * fails the test rather than hanging it. The Crisp test restores the static factor afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GeneralHelpers;
using NetQuotes;
using Xunit;
using Calnedex.Tests.Helpers;

namespace Calnedex.Tests
{
    public class GeneralHelpersTests
    {
        [Fact]
        public void CloneKeepsValuesAndSharesNoObject()
        {
            // Two strikes at one expiry give four quotes, a call and a put at each strike.
            List<OptionQuote> chain = Chains.chain(100, new double[] { 95, 105 }, DateTime.Today.AddDays(40));

            List<OptionQuote> copy = Serializer.Clone(chain);
            // Cloning through an object reference must still produce an OptionQuote, so the copy
            // keeps the runtime type.
            object untyped = Serializer.Clone((object)chain[0]);

            // NotSame on the list and on each element shows a deep copy, and the equal strike,
            // type and ask show that the values carried over.
            Assert.NotSame(chain, copy);
            Assert.Equal(chain.Count, copy.Count);
            for (int i = 0; i < chain.Count; i++)
            {
                Assert.NotSame(chain[i], copy[i]);
                Assert.Equal(chain[i].strike, copy[i].strike);
                Assert.Equal(chain[i].type, copy[i].type);
                Assert.Equal(chain[i].ask, copy[i].ask);
            }
            Assert.IsType<OptionQuote>(untyped);
            Assert.NotSame(chain[0], untyped);
        }

        [Fact]
        public void DeserializeLeavesTheObjectWhenTheFileCannotBeRead()
        {
            OptionQuote quote = Chains.option(SecurityType.Call, 50, DateTime.Today, 1, 2);
            OptionQuote kept = quote;
            // GetTempFileName creates the file. Text that is not serialized data makes the first
            // Deserialize fail on the content, and deleting the file makes the second fail on a
            // missing file. In both cases the ref argument must still hold the original object.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "not a serialized object");

            Serializer.Deserialize(ref quote, path);
            Assert.Same(kept, quote);

            File.Delete(path);
            Serializer.Deserialize(ref quote, path);
            Assert.Same(kept, quote);
        }

        [Fact]
        public void ThreadPoolExRunsItemsAndAbortsThem()
        {
            ThreadPoolEx pool = new ThreadPoolEx();
            ManualResetEvent done = new ManualResetEvent(false);
            object seen = null;
            // The state argument must reach the delegate. WaitOne returns false after 5 s, which
            // fails the assert.
            pool.QueueUserWorkItem(state => { seen = state; done.Set(); }, "first");
            Assert.True(done.WaitOne(5000));
            Assert.Equal("first", seen);

            ManualResetEvent started = new ManualResetEvent(false);
            string aborted = null;
            // The item sleeps for 30 s, so it is still running when runningThreads and threads are
            // read; started confirms that it began first.
            pool.QueueUserWorkItem(state =>
            {
                try
                {
                    started.Set();
                    Thread.Sleep(30000);
                }
                catch (Exception ex)
                {
                    aborted = ex.Message;
                }
            }, "second");
            Assert.True(started.WaitOne(5000));
            Assert.Equal(1, pool.runningThreads);
            // The keys of threads are work items. The only one listed must carry the state
            // "second", so the finished first item is no longer listed.
            foreach (ThreadPoolEx.WorkItem item in pool.threads.Keys)
            {
                Assert.Equal("second", item.State);
            }

            // abortAll is expected to break the sleep with a thread abort, whose message the catch
            // stores. The loop polls for up to 100 × 50 ms = 5 s for the running count to reach
            // zero.
            pool.abortAll();
            for (int i = 0; i < 100 && pool.runningThreads != 0; i++)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(0, pool.runningThreads);
            Assert.Equal("Thread was being aborted.", aborted);
        }

        [Fact]
        public void BiDictionaryBothWaysAndAfterRemoveByFirst()
        {
            BiDictionaryOneToOne<string, int> map = new BiDictionaryOneToOne<string, int>();
            map.Add("a", 1);
            map.Add("b", 2);
            int second;
            string first;

            Assert.True(map.TryGetByFirst("b", out second));
            Assert.Equal(2, second);
            Assert.True(map.TryGetBySecond(1, out first));
            Assert.Equal("a", first);

            // Removing by the first key must drop the pair in both directions, so "a" and 1 are
            // both gone while b↔2 stays.
            map.RemoveByFirst("a");
            Assert.False(map.TryGetByFirst("a", out second));
            Assert.False(map.TryGetBySecond(1, out first));
            Assert.True(map.TryGetBySecond(2, out first));
        }

        [Fact]
        public void RoundToDpiSnapsToDevicePixelsAndSettles()
        {
            // dpiFactor is static and shared, so the finally block restores it even when an assert
            // fails.
            double saved = Crisp.dpiFactor;
            try
            {
                // With a factor of 1 the values round to whole units: 17.6 becomes 18 and 20 stays
                // 20.
                Crisp.dpiFactor = 1;
                Assert.Equal(18, Crisp.roundToDpi(17.6));
                Assert.Equal(20, Crisp.roundToDpi(20));

                // 2.5 is 3.125 steps of 0.8, and the expected 2.4 is 3 × 0.8. Rounding the result
                // again, or 2.4 itself, must return the same value, so repeated snapping does not
                // drift.
                Crisp.dpiFactor = 0.8;
                double once = Crisp.roundToDpi(2.5);
                Assert.Equal(2.4, once, 9);
                Assert.Equal(once, Crisp.roundToDpi(once));
                Assert.Equal(2.4, Crisp.roundToDpi(2.4));
            }
            finally
            {
                Crisp.dpiFactor = saved;
            }
        }
    }
}
