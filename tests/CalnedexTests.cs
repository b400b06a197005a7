/*
 * Checks strategy pricing, commissions, chain updates, strategy generation, payoff and volatility
 * math, binary cloning and the upgrade check against quotes built by the Chains helpers, with
 * expected figures worked out by hand. In those figures an option contract is 100 times its quoted
 * price. StaticGlobals.commissions is shared state, so each test starts and ends with it cleared.
 * The upgrade test works on files in a temporary folder and waits on its events with time limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GeneralHelpers;
using NetQuotes;
using FinanceMath;
using Xunit;
using Calnedex.Tests.Helpers;

namespace Calnedex.Tests
{
    public class CalnedexTests : IDisposable
    {
        /// <summary>
        /// Sixty days ahead, so the legs are not expired whenever the tests run.
        /// </summary>
        static readonly DateTime expiry = DateTime.Today.AddDays(60);

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so this pair
        /// clears commissions around every test.
        /// </summary>
        public CalnedexTests()
        {
            StaticGlobals.commissions = null;
        }

        public void Dispose()
        {
            StaticGlobals.commissions = null;
        }

        /// <summary>
        /// Group 1 holds the option costs; group 0, set in one test, is what the stock leg is
        /// charged.
        /// </summary>
        static Commissions commissions(double optionTransaction, double optionPerContract)
        {
            Commissions c = new Commissions();
            c[1].transactionCost = optionTransaction;
            c[1].perContractCost = optionPerContract;
            return c;
        }

        [Fact]
        public void StrategyItemOpeningAndClosingPricesForLongAndShortLegs()
        {
            OptionQuote call = Chains.option(SecurityType.Call, 100, expiry, 1.40, 1.50);
            StrategyItem longLeg = new StrategyItem(call, 2);
            StrategyItem shortLeg = new StrategyItem(call, -1);
            StrategyItem stock = new StrategyItem(Chains.stock(100), 50);

            // Opening a long buys at the ask, 2 × 1.50 × 100 = 300, and closing it sells at the
            // bid, 2 × 1.40 × 100 = 280; a short is the reverse: -1 × 1.40 × 100 = -140 to open
            // and -150 to close.
            Assert.Equal(300, longLeg.itemPriceNotOwned, 9);
            Assert.Equal(280, longLeg.itemPriceOwned, 9);
            Assert.Equal(-140, shortLeg.itemPriceNotOwned, 9);
            Assert.Equal(-150, shortLeg.itemPriceOwned, 9);
            // The figure takes 100.05 as the ask of Chains.stock(100), times 50 shares.
            Assert.Equal(50 * 100.05, stock.itemPriceNotOwned, 9);

            Assert.Equal(300, longLeg.itemPrice, 9);
            // Marking the leg owned switches itemPrice from the opening price to the closing one,
            // and the position to ToClose.
            longLeg.IsOwned = true;
            Assert.Equal(280, longLeg.itemPrice, 9);
            Assert.Equal("ToClose", longLeg.position);
        }

        [Fact]
        public void StrategyValuesWithCommissionsAndTheLockedPurchaseValue()
        {
            StaticGlobals.commissions = commissions(5, 1);
            OptionQuote call = Chains.option(SecurityType.Call, 100, expiry, 1.40, 1.50);
            StrategyItemsCollection strategy = new StrategyItemsCollection();
            strategy.Add(new StrategyItem(call, 2));

            // 307 is 300 for the calls plus 5 for the transaction and 1 for each of 2 contracts;
            // the current 273 is 280 at the bid less the same 7, so the change is -34.
            Assert.Equal(307, strategy.initalValue, 9);
            Assert.Equal(273, strategy.currentValue, 9);
            Assert.Equal(-34, strategy.valueChange, 9);

            strategy.CloseStrategy();
            Assert.True(strategy.IsLocked);
            // Once the strategy is locked, the purchase value stays at 307 while the current value
            // follows the new quote: 2 × 2.40 × 100 − 7 = 473.
            strategy[0].quote = Chains.option(SecurityType.Call, 100, expiry, 2.40, 2.50);
            Assert.Equal(307, strategy.initalValue, 9);
            Assert.Equal(473, strategy.currentValue, 9);

            // Reopening prices the purchase from the new ask: 2 × 2.50 × 100 + 7 = 507.
            strategy.OpenStrategy();
            Assert.False(strategy.IsLocked);
            Assert.Equal(507, strategy.initalValue, 9);
        }

        [Fact]
        public void UpdateItemsTakesTheChainOnlyWhenItHasEveryLeg()
        {
            List<OptionQuote> chain = Chains.chain(100, new double[] { 95, 100, 105 }, expiry);
            StrategyItemsCollection strategy = new StrategyItemsCollection();
            strategy.Add(new StrategyItem(Chains.option(SecurityType.Call, 100, expiry, 9, 9.5), 1));
            strategy.Add(new StrategyItem(Chains.option(SecurityType.Put, 95, expiry, 9, 9.5), -1));
            strategy.Add(new StrategyItem(Chains.stock(90), 100));

            // Every leg is found (the strike 100 call, the strike 95 put and the stock), so no leg
            // is returned and each takes its quote from the new data.
            List<StrategyItem> bad = strategy.updateItems(new MergedQuotes(Chains.stock(101), chain, 100));

            Assert.Empty(bad);
            // Same, not Equal: the leg holds the chain's own object.
            Assert.Same(chain.selectOptionByStrike(100).selectOptionsByType(SecurityType.Call)[0], strategy[0].quote);
            Assert.Equal(101, strategy[2].quote.last);

            strategy.Add(new StrategyItem(Chains.option(SecurityType.Call, 120, expiry, 1, 1.1), 1));
            Quote before = strategy[0].quote;
            // The 120 call is not in the chain, so updateItems returns only that leg and changes
            // no leg at all: leg 0 keeps its quote and the stock stays at 101.
            bad = strategy.updateItems(new MergedQuotes(Chains.stock(102), Chains.chain(102, new double[] { 95, 100, 105 }, expiry), 100));

            Assert.Equal(new List<StrategyItem> { strategy[3] }, bad);
            Assert.Same(before, strategy[0].quote);
            Assert.Equal(101, strategy[2].quote.last);
        }

        [Fact]
        public void StrategyRoundTripsThroughSerializer()
        {
            StrategyItemsCollection strategy = new StrategyItemsCollection() { name = "spread", symbol = "XYZ" };
            strategy.Add(new StrategyItem(Chains.option(SecurityType.Call, 100, expiry, 1.4, 1.5), 2));
            strategy.Add(new StrategyItem(Chains.option(SecurityType.Call, 110, expiry, 0.4, 0.5), -2));
            strategy.CloseStrategy();

            // A binary round trip keeps the name, symbol, lock, purchase value, amounts and the
            // ownership set by CloseStrategy.
            StrategyItemsCollection copy = Serializer.Clone(strategy);

            Assert.Equal("spread", copy.name);
            Assert.Equal("XYZ", copy.symbol);
            Assert.True(copy.IsLocked);
            Assert.Equal(strategy.initalValue, copy.initalValue, 9);
            Assert.Equal(2, copy.Count);
            Assert.Equal(-2, copy[1].amount);
            Assert.Equal(110, copy[1].optionQuote.strike);
            Assert.True(copy[1].IsOwned);

            // Built with 2.5 and multiplier 1.5, the item's amount reads 3.75, and both a binary
            // clone and Copy keep it.
            StrategyItem fractional = new StrategyItem(Chains.option(SecurityType.Put, 95, expiry, 1, 1.1), 2.5, 1.5);
            foreach (StrategyItem item in new[] { Serializer.Clone(fractional), fractional.Copy() })
            {
                Assert.Equal(3.75, item.amount, 9);
                Assert.Equal(1.5, item.multiplier);
            }
        }

        [Fact]
        public void CommissionsPerGroupAndSavedThenLoaded()
        {
            Commissions c = commissions(5, 1);
            c[0].transactionCost = 10;
            c[0].perContractCost = 0.01;
            StrategyItemsCollection strategy = new StrategyItemsCollection();
            strategy.Add(new StrategyItem(Chains.option(SecurityType.Call, 100, expiry, 1, 1.1), 3));
            strategy.Add(new StrategyItem(Chains.option(SecurityType.Put, 100, expiry, 1, 1.1), -2));

            // The option group charges its 5 once plus 1 a contract for 3 + 2 contracts, giving
            // 10; the 200 short shares then add group 0's 10 + 200 × 0.01 = 12, giving 22.
            Assert.Equal(10, c.getCommission(strategy), 9);
            strategy.Add(new StrategyItem(Chains.stock(100), -200));
            Assert.Equal(22, c.getCommission(strategy), 9);

            string home = Path.Combine(Path.GetTempPath(), "calnedex" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            // XDG_DATA_HOME points at a fresh temp folder during the save and load; finally
            // restores it and deletes the file and the folder.
            string oldHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            string file = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + StaticGlobals.CommissionConfigFile;
            try
            {
                c.save();
                Commissions loaded = Commissions.load();
                Assert.NotSame(c, loaded);
                Assert.Equal(10, loaded[0].transactionCost);
                Assert.Equal(0.01, loaded[0].perContractCost);
                Assert.Equal(5, loaded[1].transactionCost);
                Assert.Equal("Options", loaded[1].name);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldHome);
                File.Delete(file);
                Directory.Delete(home, true);
            }
        }

        [Fact]
        public void StrategiesBuildABullCallSpreadThenTheNextVariant()
        {
            Strategies strategies = new Strategies();
            StrategyType bull = strategies[0];
            MergedQuotes quotes = new MergedQuotes(Chains.stock(101), Chains.chain(101, new double[] { 90, 95, 100, 105, 110 }, expiry), 100);

            // With the stock at 101, the bull spread buys the 100 call and sells the next strike
            // up, 105.
            List<StrategyItem> spread = strategies.getStrategy(quotes, bull, expiry);

            Assert.Equal(2, spread.Count);
            Assert.Equal(SecurityType.Call, spread[0].type);
            Assert.Equal(100, spread[0].optionQuote.strike);
            Assert.Equal(1, spread[0].amount);
            Assert.Equal(105, spread[1].optionQuote.strike);
            Assert.Equal(-1, spread[1].amount);

            StrategyItemsCollection items = new StrategyItemsCollection();
            spread.ForEach(items.Add);
            // getNextValidStrategy changes items in place, here to the put variant at the same two
            // strikes.
            strategies.getNextValidStrategy(quotes, bull, expiry, items);

            Assert.Equal(2, items.Count);
            Assert.All(items, i => Assert.Equal(SecurityType.Put, i.type));
            Assert.Equal(100, items[0].optionQuote.strike);
            Assert.Equal(105, items[1].optionQuote.strike);

            // The calls can't be re-priced at 105, so the puts, the next variant, are re-priced
            // where they stand.
            List<OptionQuote> noCall105 = Chains.chain(101, new double[] { 90, 95, 100, 105, 110 }, expiry);
            noCall105.RemoveAll(q => q.type == SecurityType.Call && q.strike == 105);
            quotes = new MergedQuotes(Chains.stock(101), noCall105, 100);
            strategies.getNextValidStrategy(quotes, bull, expiry, items);

            Assert.All(items, i => Assert.Equal(SecurityType.Put, i.type));
            Assert.Equal(new[] { 100.0, 105.0 }, new[] { items[0].optionQuote.strike, items[1].optionQuote.strike });
            Assert.Same(noCall105.selectOptionByStrike(105).selectOptionsByType(SecurityType.Put)[0], items[1].quote);
        }

        [Fact]
        public void StrategiesFirstLegBelowEveryStrikeOfItsTypeTakesTheLowest()
        {
            Strategies strategies = new Strategies();
            StrategyType bull = strategies[0];
            // Selects the variant that the asserts show is built from puts.
            bull.activeStrategy = 1;
            List<OptionQuote> chain = Chains.chain(90, new double[] { 90, 95, 100, 105 }, expiry);
            chain.RemoveAll(q => q.type == SecurityType.Put && q.strike < 100);

            // With the stock at 90 and no put below 100 left, the first leg takes the lowest put,
            // 100, and the second leg the next one, 105.
            List<StrategyItem> spread = strategies.getStrategy(new MergedQuotes(Chains.stock(90), chain, 100), bull, expiry);

            Assert.All(spread, i => Assert.Equal(SecurityType.Put, i.type));
            Assert.Equal(new[] { 100.0, 105.0 }, new[] { spread[0].optionQuote.strike, spread[1].optionQuote.strike });
        }

        [Fact]
        public void PayoffCurveAtExpiryIsThePayoff()
        {
            StrategyItemsCollection strategy = new StrategyItemsCollection();
            strategy.Add(new StrategyItem(Chains.option(SecurityType.Call, 100, expiry, 4.8, 5), 1));
            strategy.Add(new StrategyItem(Chains.option(SecurityType.Call, 110, expiry, 2, 2.2), -1));

            double days = (expiry - DateTime.Today).TotalDays;
            // The long 100 call costs its 5 ask, 500, and the short 110 call brings its 2 bid,
            // 200; at 120 the calls are worth 2000 and -1000, giving 700.
            Assert.Equal(2000 - 500 - 1000 + 200, StrategyMath.calcBlackScholesPoint(strategy, days, 100, 120), 6);
            // Five days past expiry the curve is still the payoff: at 105 only the long call is
            // worth anything, 500, giving 200.
            Assert.Equal(500 - 500 + 200, StrategyMath.calcBlackScholesPoint(strategy, days + 5, 100, 105), 6);
            // Below both strikes only the net cost remains, -300.
            Assert.Equal(-500 + 200, StrategyMath.calcBlackScholesPoint(strategy, days, 100, 90), 6);
        }

        [Fact]
        public void VolatilitySurfaceFillsAMissingVolatilityFromItsNeighboursAndTheGreeks()
        {
            OptionMath math = new OptionMath();
            DateTime date = DateTime.Today.AddDays(73);
            double time = 73 / 365.0;
            List<OptionQuote> chain = new List<OptionQuote>();
            // Each quote is priced by calcBlackScholes from its own volatility, so calcSurface
            // should recover them; 20 and 30 percent are asserted.
            foreach (var leg in new[] { Tuple.Create(SecurityType.Put, 90.0, 0.22), Tuple.Create(SecurityType.Call, 100.0, 0.20), Tuple.Create(SecurityType.Call, 110.0, 0.30) })
            {
                double price = math.calcBlackScholes(100, math.setupPricingParamethers(leg.Item1, leg.Item2, time, 0, leg.Item3));
                chain.Add(Chains.option(leg.Item1, leg.Item2, date, price, price));
            }
            // It has no prices at all, so its volatility can only come from neighbouring strikes.
            OptionQuote missing = Chains.option(SecurityType.Call, 105, date, double.NaN, double.NaN);
            missing.last = double.NaN;
            chain.Add(missing);

            StrategyMathCalculation calculation = new StrategyMathCalculation();
            calculation.calcSurface(chain, 100);
            calculation.calcGreeks(chain, 100);

            Assert.Equal(20, chain[1].impliedVolatility, 3);
            Assert.Equal(30, chain[2].impliedVolatility, 3);
            // 25 is the straight line at 105 between 20 at strike 100 and 30 at 110: 20 + 5/10 ×
            // 10. Its bid and last are set to 0.
            Assert.Equal(25, missing.impliedVolatility, 3);
            Assert.Equal(0, missing.bid);
            Assert.Equal(0, missing.last);
            // The expected greeks use volatility 0.25, with delta and gamma times 100, theta times
            // 100 per day over 365, and vega as it is.
            Assert.Equal(100 * math.Delta(SecurityType.Call, 100, 105, 0, 0, 0.25, time), missing.delta, 3);
            Assert.Equal(100 * math.Gamma(100, 105, 0, 0, 0.25, time), missing.gamma, 3);
            Assert.Equal(100 * math.Theta(SecurityType.Call, 100, 105, 0, 0, 0.25, time) / 365, missing.theta, 3);
            Assert.Equal(math.Vega(100, 105, 0, 0, 0.25, time), missing.vega, 3);
        }

        [Fact]
        public void NewVersionUpgradeFromAVersionFileOnDisk()
        {
            string folder = Path.Combine(Path.GetTempPath(), "upgrade" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string installer = Path.Combine(folder, "setup.msi");
            File.WriteAllText(installer, "installer bytes");
            string newer = Path.Combine(folder, "newer.xml");
            string older = Path.Combine(folder, "older.xml");
            string entry = "<OptionStrategyBuilder><version>{0}</version><url>" + new Uri(installer).AbsoluteUri + "</url></OptionStrategyBuilder>";
            File.WriteAllText(newer, string.Format(entry, "9.1.0.0"));
            File.WriteAllText(older, string.Format(entry, "0.9.0.0"));
            try
            {
                NewVersionUpgrade oldUpgrade = new NewVersionUpgrade(older, older);
                bool oldRaised = false;
                oldUpgrade.newInstallFileAvailbaleEvent += (s, e) => oldRaised = true;
                oldUpgrade.checkNewVersion();

                // The first path does not exist, yet the version is still read from the second.
                NewVersionUpgrade upgrade = new NewVersionUpgrade(Path.Combine(folder, "missing.xml"), newer);
                string version = null;
                ManualResetEvent available = new ManualResetEvent(false);
                upgrade.newInstallFileAvailbaleEvent += (s, e) => { version = e.version; available.Set(); };
                upgrade.checkNewVersion();
                // Both events arrive asynchronously, so the test waits up to 10 and 20 seconds for
                // them.
                Assert.True(available.WaitOne(10000));
                Assert.Equal("9.1.0.0", version);

                newInstallFileDownloadedEventArg downloaded = null;
                ManualResetEvent done = new ManualResetEvent(false);
                upgrade.newInstallFileDownloadedEvent += (s, e) => { downloaded = e; done.Set(); };
                upgrade.downloadNewVersion();
                Assert.True(done.WaitOne(20000));
                // An empty error means success; the downloaded file is read back and then removed.
                Assert.Equal("", downloaded.error);
                Assert.Equal("installer bytes", File.ReadAllText(downloaded.filename));
                File.Delete(downloaded.filename);
                Assert.False(oldRaised);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
