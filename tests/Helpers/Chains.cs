/*
 * Builds option quotes, a stock quote and whole chains in memory for the tests, all on the
 * underlying XYZ. chain calls option for a call and a put at each strike of each expiry, so n
 * strikes and m expiries give 2·n·m quotes. They are ordered by expiry as given, then by strike as
 * given, with the call before the put.
 */
using System;
using System.Collections.Generic;
using NetQuotes;

namespace Calnedex.Tests.Helpers
{
    /// <summary>
    /// Small option chains built in code for the tests.
    /// </summary>
    public static class Chains
    {
        public static OptionQuote option(SecurityType type, double strike, DateTime expiry, double bid, double ask)
        {
            // daysToExpire truncates the day difference from today. last is the bid-ask midpoint.
            // The symbol joins XYZ, the yyMMdd expiry, C or P, and the strike, so each type,
            // strike and expiry gets its own symbol.
            return new OptionQuote
            {
                type = type,
                strike = strike,
                expirationDate = expiry,
                daysToExpire = (int)(expiry - DateTime.Today).TotalDays,
                bid = bid,
                ask = ask,
                last = (bid + ask) / 2,
                optionLots = 100,
                symbol = "XYZ" + expiry.ToString("yyMMdd") + (type == SecurityType.Call ? "C" : "P") + strike,
                underlyingSymbol = "XYZ",
            };
        }

        public static Quote stock(double price)
        {
            // The bid and ask sit 0.05 on either side of the price.
            return new Quote { type = SecurityType.Stock, symbol = "XYZ", bid = price - 0.05, ask = price + 0.05, last = price };
        }

        /// <summary>
        /// Calls and puts at each strike for each expiry, priced from their intrinsic value at
        /// the stock price plus time value.
        /// </summary>
        public static List<OptionQuote> chain(double stockPrice, double[] strikes, params DateTime[] expiries)
        {
            List<OptionQuote> result = new List<OptionQuote>();
            foreach (DateTime expiry in expiries)
            {
                // Time value grows by 0.01 per day to expiry: 40 days gives 1.4, so a call at
                // strike 95 on stock 100 is 5 + 1.4 = 6.4, quoted 6.3 / 6.5.
                double timeValue = 1 + (expiry - DateTime.Today).TotalDays / 100;
                foreach (double strike in strikes)
                {
                    double call = Math.Max(stockPrice - strike, 0) + timeValue;
                    double put = Math.Max(strike - stockPrice, 0) + timeValue;
                    result.Add(option(SecurityType.Call, strike, expiry, call - 0.1, call + 0.1));
                    result.Add(option(SecurityType.Put, strike, expiry, put - 0.1, put + 0.1));
                }
            }
            return result;
        }
    }
}
