/*
 * Tests strategy logic on generated option chains and a fixture quote server. MovableGroup shifts
 * a spread's strikes or a calendar spread's expiries. StrategiesManager saves, lists and removes
 * strategy files in a temporary folder. UpdateClass refreshes a strategy's quotes, and the tests
 * wait for its UpdatedEvent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NetFinanceData.Servers;
using NetQuotes;
using Xunit;
using Calnedex.Tests.Helpers;

namespace Calnedex.Tests
{
    public class StrategyLogicTests : IClassFixture<QuoteServerFixture>
    {
        /// <summary>
        /// Expiries are 30 days apart and fixed relative to today.
        /// </summary>
        static readonly DateTime first = DateTime.Today.AddDays(30);
        static readonly DateTime second = DateTime.Today.AddDays(60);
        static readonly DateTime third = DateTime.Today.AddDays(90);

        QuoteServerFixture quotes;

        public StrategyLogicTests(QuoteServerFixture quotes)
        {
            this.quotes = quotes;
            // xUnit builds a new instance per test, so every test starts with commissions cleared.
            StaticGlobals.commissions = null;
        }

        static OptionQuote find(List<OptionQuote> chain, SecurityType type, double strike, DateTime date)
        {
            // Filters by strike, type and date, then takes the first match.
            return chain.selectOptionByStrike(strike).selectOptionsByType(type).selectOptionByDate(date)[0];
        }

        [Fact]
        public void MovableGroupMovesASpreadUpOneStrike()
        {
            List<OptionQuote> chain = Chains.chain(100, new double[] { 90, 95, 100, 105, 110 }, first, second);
            StrategyItem buy = new StrategyItem(find(chain, SecurityType.Call, 95, first), 1);
            StrategyItem sell = new StrategyItem(find(chain, SecurityType.Call, 100, first), -1);

            // The third list holds the leg a move is measured on; allowedStrikes here is all five
            // chain strikes.
            MovableGroup group = new MovableGroup(chain, new List<StrategyItem> { buy, sell }, new List<StrategyItem> { sell });
            Assert.Equal(new List<double> { 90, 95, 100, 105, 110 }, group.allowedStrikes);

            // 104 snaps the sell leg to the nearest strike 105 (+5), and the buy leg shifts by the
            // same +5, from 95 to 100.
            group.moveGroup(104);

            Assert.Same(find(chain, SecurityType.Call, 105, first), sell.quote);
            Assert.Same(find(chain, SecurityType.Call, 100, first), buy.quote);

            Assert.Empty(new MovableGroup(chain, new List<StrategyItem>(), new List<StrategyItem>()).allowedStrikes);
        }

        [Fact]
        public void MovableGroupLegWithNoQuoteAtTheNewStrikeStays()
        {
            List<OptionQuote> chain = Chains.chain(100, new double[] { 95, 100, 105 }, first);
            chain.AddRange(Chains.chain(100, new double[] { 95, 100 }, second));
            StrategyItem near = new StrategyItem(find(chain, SecurityType.Put, 95, first), 1);
            StrategyItem far = new StrategyItem(find(chain, SecurityType.Put, 100, second), -1);

            MovableGroup group = new MovableGroup(chain, new List<StrategyItem> { near, far }, new List<StrategyItem> { near });
            // 100.4 rounds to 100, so near moves from 95 to 100; far would need a 105 put at the
            // second expiry, which is absent, so it keeps its quote.
            group.moveGroup(100.4);

            Assert.Same(find(chain, SecurityType.Put, 100, first), near.quote);
            Assert.Same(find(chain, SecurityType.Put, 100, second), far.quote);
        }

        [Fact]
        public void MovableGroupShiftsACalendarSpreadAlongExpiriesAndBack()
        {
            DateTime fourth = DateTime.Today.AddDays(120);
            List<OptionQuote> chain = Chains.chain(100, new double[] { 95, 100 }, first, second, third, fourth);
            // This leaves the third-expiry call nowhere to shift one expiry later.
            chain.Remove(find(chain, SecurityType.Call, 100, fourth));
            StrategyItem sell = new StrategyItem(find(chain, SecurityType.Call, 100, first), -1);
            StrategyItem buy = new StrategyItem(find(chain, SecurityType.Call, 100, third), 1);
            // IsOwned keeps this leg out of the moves below.
            StrategyItem owned = new StrategyItem(find(chain, SecurityType.Put, 95, first), 1) { IsOwned = true };

            MovableGroup group = new MovableGroup();
            // The group has no legs before calcDateGroups, so nothing moves.
            group.moveGroupTime(second);
            Assert.Same(find(chain, SecurityType.Call, 100, first), sell.quote);

            // Moving to second needs buy at fourth, which is missing, so only the starting expiry
            // first is allowed.
            group.calcDateGroups(chain, new List<StrategyItem> { sell, buy, owned });

            Assert.Equal(first, group.originalDate);
            Assert.Equal(new List<DateTime> { first }, group.allowedDates);

            chain.Add(Chains.option(SecurityType.Call, 100, fourth, 3, 3.2));
            // Third stays disallowed because buy would need an expiry after fourth.
            group.calcDateGroups(chain, new List<StrategyItem> { sell, buy, owned });
            Assert.Equal(new List<DateTime> { first, second }, group.allowedDates);

            group.moveGroupTime(third);
            Assert.Same(find(chain, SecurityType.Call, 100, first), sell.quote);

            // One expiry later, sell goes to second and buy to fourth, while the owned put stays.
            group.moveGroupTime(second);
            Assert.Same(find(chain, SecurityType.Call, 100, second), sell.quote);
            Assert.Same(find(chain, SecurityType.Call, 100, fourth), buy.quote);
            Assert.Same(find(chain, SecurityType.Put, 95, first), owned.quote);

            // Returning to originalDate restores the starting quotes.
            group.moveGroupTime(group.originalDate);
            Assert.Same(find(chain, SecurityType.Call, 100, first), sell.quote);
            Assert.Same(find(chain, SecurityType.Call, 100, third), buy.quote);
        }

        [Fact]
        public void StrategiesManagerSavesListsAndRemovesStrategyFiles()
        {
            string saved = StaticGlobals.protfolio_folder;
            // A unique temporary folder isolates this test; finally deletes it and restores the
            // setting even if an assert fails.
            StaticGlobals.protfolio_folder = Path.Combine(Path.GetTempPath(), "portfolio" + Guid.NewGuid().ToString("N"));
            try
            {
                Assert.Empty(StrategiesManager.getStrategyRecords());

                StrategyItemsCollection strategy = new StrategyItemsCollection() { name = "calls", symbol = "XYZ" };
                strategy.Add(new StrategyItem(Chains.option(SecurityType.Call, 100, first, 1, 1.2), 2));
                StrategiesManager.saveStrategyFile(strategy);
                strategy.name = "other";
                // A new name writes a second file rather than replacing the first.
                StrategiesManager.saveStrategyFile(strategy);
                // Unreadable content under the strategy extension is skipped, as the two-record
                // assert shows.
                File.WriteAllText(Path.Combine(StaticGlobals.protfolio_folder, "broken.strategy"), "not a strategy");

                var records = StrategiesManager.getStrategyRecords();
                // Record order is not asserted, so names are sorted first.
                Assert.Equal(new[] { "calls", "other" }, records.Select(r => r.name).OrderBy(n => n, StringComparer.Ordinal));
                Assert.All(records, r => Assert.Equal(r.name, r.savedName));
                // Both files hold the same two-contract call, so either may come first.
                Assert.Equal(2, records[0][0].amount);

                StrategiesManager.removeStrategyFile("calls");
                records = StrategiesManager.getStrategyRecords();
                Assert.Single(records);
                Assert.Equal("other", records[0].name);
            }
            finally
            {
                if (Directory.Exists(StaticGlobals.protfolio_folder))
                {
                    Directory.Delete(StaticGlobals.protfolio_folder, true);
                }
                StaticGlobals.protfolio_folder = saved;
            }
        }

        [Fact]
        public void GetServerByNameGivesTheSameServerEachTime()
        {
            StrategiesManager manager = new StrategiesManager();

            // Lookups by the same name return the same instance; another name returns another.
            Server server = manager.getServerByName("Israel Server");

            Assert.Same(server, manager.getServerByName("Israel Server"));
            Assert.Equal("Israel Server", server.name);
            Assert.Equal("he-IL", server.serverCulture.Name);
            Assert.NotSame(server, manager.getServerByName("US Server"));
        }

        static UpdatedEventArgs update(Server server, StrategyItemsCollection strategy, List<ProgressArgs> progress)
        {
            UpdatedEventArgs updated = null;
            // The helper blocks on this event, set by UpdatedEvent, for up to 20 seconds and fails
            // if it never fires.
            ManualResetEvent done = new ManualResetEvent(false);
            using (UpdateClass updateClass = new UpdateClass(server, strategy))
            {
                updateClass.UpdatedEvent += (s, e) => { updated = e; done.Set(); };
                // Progress must come with the UpdateClass as sender; the reports are collected for
                // the caller.
                updateClass.ProgressEvent += (s, e) => { Assert.Same(updateClass, s); progress.Add(e); };
                Assert.Same(strategy, updateClass.items[0]);
                updateClass.execute();
                Assert.True(done.WaitOne(20000));
            }
            return updated;
        }

        [Fact]
        public void UpdateClassUpdatesAStrategyFromTheServersChain()
        {
            // The fixture serves an UPD chain at the second expiry from quotes.address, which the
            // Server queries.
            quotes.writeSymbol("UPD", 50, new double[] { 45, 50, 55 }, second);
            Server server = new Server("US Server", quotes.address, new CultureInfo("en-US"));
            StrategyItemsCollection strategy = new StrategyItemsCollection() { symbol = "UPD" };
            strategy.Add(new StrategyItem(Chains.option(SecurityType.Call, 50, second, 1, 1.2), 1));
            strategy.Add(new StrategyItem(Chains.option(SecurityType.Put, 45, second, 0.5, 0.6), -1));
            List<ProgressArgs> progress = new List<ProgressArgs>();

            UpdatedEventArgs updated = update(server, strategy, progress);

            // Success means an empty error, no bad items, and prices from the served chain (2.1
            // ask, 1.9 bid) replacing those the legs were built with.
            Assert.Equal("", updated.optionChainEventArgs.error);
            Assert.Empty(strategy.badItems);
            Assert.Equal(2.1, strategy[0].quote.ask, 9);
            Assert.Equal("US Server", strategy[0].quote.serverName);
            Assert.Equal(1.9, strategy[1].quote.bid, 9);
            // Implied volatility is computed during the update.
            Assert.True(strategy[1].optionQuote.impliedVolatility > 0);
            Assert.NotEmpty(progress);

            // An unknown symbol is named in the error, badItems becomes null and the earlier
            // prices remain.
            strategy.symbol = "NOPE";
            updated = update(server, strategy, progress);

            Assert.Contains("NOPE", updated.optionChainEventArgs.error);
            Assert.Null(strategy.badItems);
            Assert.Equal(2.1, strategy[0].quote.ask, 9);
        }
    }
}
