/*
 * Checks OptionMath's Black-Scholes prices, implied volatility and greeks against reference
 * values, put-call parity, finite differences and the limits at zero time or zero volatility. The
 * price helper builds parameters with setupPricingParamethers, adds the dividend rate and prices
 * at a stock level, and every other test measures against it. xUnit makes a new instance per test,
 * so math is not carried from one test to the next.
 */
using System;
using FinanceMath;
using NetQuotes;
using Xunit;

namespace Calnedex.Tests
{
    public class FinanceMathTests
    {
        OptionMath math = new OptionMath();

        /// <summary>
        /// setupPricingParamethers takes neither the dividend rate nor the stock price, so q is set
        /// on the returned parameters afterwards and S is passed to calcBlackScholes.
        /// </summary>
        double price(SecurityType type, double S, double K, double r, double q, double vol, double time)
        {
            OptionMath.PricingParameters pp = math.setupPricingParamethers(type, K, time, r, vol);
            pp.dividendRate = q;
            return math.calcBlackScholes(S, pp);
        }

        [Fact]
        public void TextbookCallAndPut()
        {
            // At S = K = 100, r = 5%, vol = 20% and one year, the expected prices are checked to
            // four decimals; their difference, 4.8771, equals 100 − 100e^−0.05 by parity.
            Assert.Equal(10.4506, price(SecurityType.Call, 100, 100, 0.05, 0, 0.2, 1), 4);
            Assert.Equal(5.5735, price(SecurityType.Put, 100, 100, 0.05, 0, 0.2, 1), 4);
        }

        [Fact]
        public void PutCallParityWithADividendRate()
        {
            double S = 95, K = 105, r = 0.04, q = 0.03, T = 0.75;
            double call = price(SecurityType.Call, S, K, r, q, 0.3, T);
            double put = price(SecurityType.Put, S, K, r, q, 0.3, T);

            // With a continuous dividend, C − P = S·e^(−qT) − K·e^(−rT) whatever the volatility,
            // so 0.3 only has to be the same in both prices.
            Assert.Equal(S * Math.Exp(-q * T) - K * Math.Exp(-r * T), call - put, 6);
        }

        [Fact]
        public void ImpliedVolatilityRecoversTheVolatilityOfAPrice()
        {
            double call = price(SecurityType.Call, 100, 110, 0.02, 0, 0.35, 0.5);
            double put = price(SecurityType.Put, 100, 90, 0.02, 0, 0.18, 0.25);

            // Unlike price, this method takes the strike before the stock price and the time
            // before the rate, so 110 is the strike and 100 the stock price; the volatility used
            // to make each price must come back to five decimals.
            Assert.Equal(0.35, math.blackScholesImpliedVolatility(SecurityType.Call, 110, 100, 0.5, 0.02, call, 0.1), 5);
            Assert.Equal(0.18, math.blackScholesImpliedVolatility(SecurityType.Put, 90, 100, 0.25, 0.02, put, 0.1), 5);
        }

        [Fact]
        public void NoVolatilityMeetsAPriceBelowIntrinsicOrWithNoTime()
        {
            // The call has strike 90 and stock 100, so its intrinsic value is 10 and 9.5 is below
            // it; the put has strike 110, also intrinsic 10, so 9.9 is below it; the third case
            // has zero time. Each one expects 0.
            Assert.Equal(0, math.blackScholesImpliedVolatility(SecurityType.Call, 90, 100, 0.5, 0, 9.5, 0.1));
            Assert.Equal(0, math.blackScholesImpliedVolatility(SecurityType.Put, 110, 100, 0.5, 0, 9.9, 0.1));
            Assert.Equal(0, math.blackScholesImpliedVolatility(SecurityType.Call, 100, 100, 0, 0, 3, 0.1));
        }

        [Fact]
        public void TimeZeroOrNoVolatilityGivesTheIntrinsicValue()
        {
            // At T = 0 the price is the intrinsic value: 112 − 100 = 12 for the call, 0 for the
            // put, and 100 − 93 = 7.
            Assert.Equal(12, price(SecurityType.Call, 112, 100, 0.05, 0, 0.3, 0));
            Assert.Equal(0, price(SecurityType.Put, 112, 100, 0.05, 0, 0.3, 0));
            Assert.Equal(7, price(SecurityType.Put, 93, 100, 0, 0, 0.3, 0));
            // A put on a zero stock price is worth the discounted strike, 100e^−0.05 ≈ 95.12; with
            // zero volatility the call is 112 − 95.12 ≈ 16.88.
            Assert.Equal(100 * Math.Exp(-0.05), price(SecurityType.Put, 0, 100, 0.05, 0, 0.3, 1), 9);
            Assert.Equal(112 - 100 * Math.Exp(-0.05), price(SecurityType.Call, 112, 100, 0.05, 0, 0, 1), 9);

            // The greeks take the same argument order as price. At expiry the in-the-money call
            // has delta 1 and the out-of-the-money put 0, and gamma is 0; vega at zero volatility
            // is 0, and theta at zero volatility must be a number, not NaN.
            Assert.Equal(1, math.Delta(SecurityType.Call, 112, 100, 0, 0, 0.3, 0));
            Assert.Equal(0, math.Delta(SecurityType.Put, 112, 100, 0, 0, 0.3, 0));
            Assert.Equal(0, math.Gamma(112, 100, 0, 0, 0.3, 0));
            Assert.Equal(0, math.Vega(112, 100, 0, 0, 0, 1));
            Assert.False(double.IsNaN(math.Theta(SecurityType.Put, 93, 100, 0.05, 0, 0, 1)));
        }

        [Fact]
        public void GreeksAgreeWithFiniteDifferences()
        {
            // These are central differences with step h = 1e-3. Theta is minus the time
            // derivative, because time to expiry shrinks as time passes. Gamma divides by h² =
            // 1e-6, which magnifies rounding, so it is checked to only two decimals.
            double S = 100, K = 95, r = 0.03, vol = 0.25, T = 0.5, h = 1e-3;
            foreach (SecurityType type in new[] { SecurityType.Call, SecurityType.Put })
            {
                double up = price(type, S + h, K, r, 0, vol, T);
                double mid = price(type, S, K, r, 0, vol, T);
                double down = price(type, S - h, K, r, 0, vol, T);

                Assert.Equal((up - down) / (2 * h), math.Delta(type, S, K, r, 0, vol, T), 4);
                Assert.Equal((up - 2 * mid + down) / (h * h), math.Gamma(S, K, r, 0, vol, T), 2);
                Assert.Equal((price(type, S, K, r, 0, vol + h, T) - price(type, S, K, r, 0, vol - h, T)) / (2 * h),
                             math.Vega(S, K, r, 0, vol, T), 3);
                Assert.Equal(-(price(type, S, K, r, 0, vol, T + h) - price(type, S, K, r, 0, vol, T - h)) / (2 * h),
                             math.Theta(type, S, K, r, 0, vol, T), 3);
            }
        }
    }
}
