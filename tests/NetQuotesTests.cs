/*
 * Checks the chain query extensions on lists of option quotes, a binary round trip of an
 * OptionQuote through Serializer, and how the MergedQuotes serverName setter spreads the name. The
 * quotes come from the Chains helpers, with the near and far expiries 30 and 90 days from today.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GeneralHelpers;
using NetQuotes;
using Xunit;
using Calnedex.Tests.Helpers;

namespace Calnedex.Tests
{
    public class NetQuotesTests
    {
        static readonly DateTime near = DateTime.Today.AddDays(30);
        static readonly DateTime far = DateTime.Today.AddDays(90);

        [Fact]
        public void ChainStrikesDatesAndSelections()
        {
            // Strikes and expiries are given out of order, so the checks below show that the
            // strike and date lists come back sorted ascending.
            List<OptionQuote> chain = Chains.chain(100, new double[] { 110, 90, 100 }, far, near);

            Assert.Equal(new List<double> { 90, 100, 110 }, chain.getOptionsStrikes());
            // With a filter list, 120 is not in the chain and is dropped, and the result keeps the
            // chain's order, 110 then 90, instead of sorting.
            Assert.Equal(new List<double> { 110, 90 }, chain.getOptionsStrikes(new List<double> { 90, 110, 120 }));

            // Each pair holds an expiry and its days to expiry, which is 30 for near.
            List<KeyValuePair<DateTime, int>> dates = chain.getOptionsDates();
            Assert.Equal(new List<DateTime> { near, far }, dates.getDateTime());
            Assert.Equal(30, dates[0].Value);

            // Strike 100 matches a call and a put at each of the two expiries, so four quotes. The
            // first is near and the last far, even though far was built first.
            List<OptionQuote> at100 = chain.selectOptionByStrike(100);
            Assert.Equal(4, at100.Count);
            Assert.Equal(near, at100[0].expirationDate);
            Assert.Equal(far, at100[3].expirationDate);

            List<OptionQuote> nearPuts = chain.selectOptionByDate(near).selectOptionsByType(SecurityType.Put);
            Assert.Equal(new List<double> { 90, 100, 110 }, nearPuts.getOptionsStrikes());
            Assert.All(nearPuts, q => Assert.Equal(SecurityType.Put, q.type));
            // The chain holds no stock quotes, so the stock selection is empty.
            Assert.Empty(chain.selectOptionsByType(SecurityType.Stock));
        }

        [Fact]
        public void OptionQuoteKeepsItsFieldsThroughSerializer()
        {
            OptionQuote quote = Chains.option(SecurityType.Put, 95, far, 2.5, 2.7);
            quote.serverName = "US Server";
            quote.cultureString = "en-US";
            quote.openInterest = 1234;
            quote.impliedVolatility = 0.31;
            quote.delta = -0.4;
            // Each field gets a value other than its default, including a fractional lot of 10.5,
            // so each one can be checked after the round trip; gamma is left unset and must come
            // back as NaN.
            quote.optionLots = 10.5;

            string path = Path.GetTempFileName();
            Serializer.Serialize(SerializeMode.Binary, quote, path);
            OptionQuote read = null;
            Serializer.Deserialize(ref read, path);
            File.Delete(path);

            Assert.Equal(SecurityType.Put, read.type);
            Assert.Equal(95, read.strike);
            Assert.Equal(far, read.expirationDate);
            Assert.Equal(2.5, read.bid);
            Assert.Equal(2.7, read.ask);
            Assert.Equal(10.5, read.optionLots);
            Assert.Equal(1234, read.openInterest);
            Assert.Equal(0.31, read.impliedVolatility);
            Assert.Equal(-0.4, read.delta);
            Assert.True(double.IsNaN(read.gamma));
            Assert.Equal("US Server", read.serverName);
            Assert.Equal("en-US", read.cultureString);
            Assert.Equal(quote.symbol, read.symbol);
            Assert.Equal("XYZ", read.underlyingSymbol);
        }

        [Fact]
        public void MergedQuotesServerNameReachesEveryQuote()
        {
            List<OptionQuote> chain = Chains.chain(100, new double[] { 100 }, near);
            MergedQuotes merged = new MergedQuotes(Chains.stock(100), chain, 100);
            // This quote is added to the list after the MergedQuotes is built, and it is still
            // expected among merged.options with the new name.
            chain.Add(Chains.option(SecurityType.Call, 105, near, 1, 1.2));

            merged.serverName = "India Server";

            Assert.Equal("India Server", merged.serverName);
            Assert.Equal("India Server", merged.stock.serverName);
            Assert.All(merged.options, q => Assert.Equal("India Server", q.serverName));
        }
    }
}
