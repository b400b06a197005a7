using System;
using NetQuotes;

namespace FinanceMath
{
    /// <summary>
    /// Black-Scholes pricing, implied volatility and greeks of European options. Rates and
    /// volatility are decimals (0.25), time is in years.
    /// </summary>
    public class OptionMath
    {
        /// <summary>
        /// What a price needs besides the stock price.
        /// </summary>
        public class PricingParameters
        {
            public SecurityType type;
            public double strike;
            public double time;
            public double interestRate;
            public double dividendRate;
            public double volatility;
        }

        public PricingParameters setupPricingParamethers(SecurityType type, double strike, double time, double interestRate, double volatility)
        {
            return new PricingParameters() { type = type, strike = strike, time = time, interestRate = interestRate, volatility = volatility };
        }

        /// <summary>
        /// The option's value per share. With no time or no volatility left it is the intrinsic
        /// value, discounted by the rates.
        /// </summary>
        public double calcBlackScholes(double stockPrice, PricingParameters pp)
        {
            if (pp.type == SecurityType.Stock)
            {
                return stockPrice;
            }

            Terms t = new Terms(pp.type, stockPrice, pp.strike, pp.interestRate, pp.dividendRate, pp.volatility, pp.time);
            if (pp.type == SecurityType.Call)
            {
                return Math.Max(t.discountedStock * N(t.d1) - t.discountedStrike * N(t.d2), 0);
            }
            return Math.Max(t.discountedStrike * N(-t.d2) - t.discountedStock * N(-t.d1), 0);
        }

        /// <summary>
        /// The volatility at which the option's price is optionPrice, searched from the guess. Gives
        /// 0 where no volatility meets the price.
        /// </summary>
        public double blackScholesImpliedVolatility(SecurityType type, double strike, double stockPrice, double time, double interestRate, double optionPrice, double guess)
        {
            PricingParameters pp = setupPricingParamethers(type, strike, time, interestRate, 0);
            double lowest = calcBlackScholes(stockPrice, pp);
            double highest = (type == SecurityType.Call) ? stockPrice : strike * Math.Exp(-interestRate * time);
            if (time <= 0 || stockPrice <= 0 || optionPrice <= lowest || optionPrice >= highest)
            {
                return 0;
            }

            double lo = 0;
            double hi = double.PositiveInfinity;
            double vol = (guess > 0) ? guess : 0.1;

            for (int i = 0; i < 200; i++)
            {
                pp.volatility = vol;
                double diff = calcBlackScholes(stockPrice, pp) - optionPrice;
                if (Math.Abs(diff) < 1e-10)
                {
                    break;
                }
                if (diff > 0)
                {
                    hi = vol;
                }
                else
                {
                    lo = vol;
                }

                double vega = Vega(stockPrice, strike, interestRate, 0, vol, time);
                double next = (vega > 1e-12) ? vol - diff / vega : double.NaN;
                if (double.IsNaN(next) || next <= lo || next >= hi)
                {
                    // Newton left the bracket: halve it, or widen it while no upper end is known.
                    next = double.IsInfinity(hi) ? vol * 2 : (lo + hi) / 2;
                }
                if (Math.Abs(next - vol) < 1e-12)
                {
                    break;
                }
                vol = next;
            }
            return vol;
        }

        public double Delta(SecurityType type, double S, double K, double interestRate, double dividendRate, double volatility, double time)
        {
            Terms t = new Terms(type, S, K, interestRate, dividendRate, volatility, time);
            double dividendDiscount = Math.Exp(-dividendRate * Math.Max(time, 0));
            return (type == SecurityType.Call) ? dividendDiscount * N(t.d1) : dividendDiscount * (N(t.d1) - 1);
        }

        public double Gamma(double S, double K, double interestRate, double dividendRate, double volatility, double time)
        {
            Terms t = new Terms(SecurityType.Call, S, K, interestRate, dividendRate, volatility, time);
            return t.degenerate ? 0 : t.discountedStock * n(t.d1) / (S * S * t.volSqrtTime);
        }

        /// <summary>
        /// Per 1.00 of volatility.
        /// </summary>
        public double Vega(double S, double K, double interestRate, double dividendRate, double volatility, double time)
        {
            Terms t = new Terms(SecurityType.Call, S, K, interestRate, dividendRate, volatility, time);
            return t.degenerate ? 0 : t.discountedStock * n(t.d1) * Math.Sqrt(time);
        }

        /// <summary>
        /// Per year.
        /// </summary>
        public double Theta(SecurityType type, double S, double K, double interestRate, double dividendRate, double volatility, double time)
        {
            Terms t = new Terms(type, S, K, interestRate, dividendRate, volatility, time);
            double decay = t.degenerate ? 0 : -t.discountedStock * n(t.d1) * volatility / (2 * Math.Sqrt(time));
            if (type == SecurityType.Call)
            {
                return decay - interestRate * t.discountedStrike * N(t.d2) + dividendRate * t.discountedStock * N(t.d1);
            }
            return decay + interestRate * t.discountedStrike * N(-t.d2) - dividendRate * t.discountedStock * N(-t.d1);
        }

        public double Rho(SecurityType type, double S, double K, double interestRate, double dividendRate, double volatility, double time)
        {
            Terms t = new Terms(type, S, K, interestRate, dividendRate, volatility, time);
            double years = Math.Max(time, 0);
            return (type == SecurityType.Call) ? years * t.discountedStrike * N(t.d2) : -years * t.discountedStrike * N(-t.d2);
        }

        /// <summary>
        /// d1, d2 and the discounted stock and strike. With no time, volatility or stock price left
        /// the option's outcome is known: d1 and d2 are then plus or minus infinity (0 at the money),
        /// so N gives 1 or 0.
        /// </summary>
        private struct Terms
        {
            public double d1;
            public double d2;
            public double discountedStock;
            public double discountedStrike;
            public double volSqrtTime;
            public bool degenerate;

            public Terms(SecurityType type, double S, double K, double interestRate, double dividendRate, double volatility, double time)
            {
                double years = Math.Max(time, 0);
                discountedStock = S * Math.Exp(-dividendRate * years);
                discountedStrike = K * Math.Exp(-interestRate * years);
                volSqrtTime = volatility * Math.Sqrt(years);
                degenerate = years <= 0 || volatility <= 0 || S <= 0 || K <= 0;

                if (degenerate)
                {
                    d1 = (discountedStock > discountedStrike) ? double.PositiveInfinity :
                         (discountedStock < discountedStrike) ? double.NegativeInfinity : 0;
                    d2 = d1;
                }
                else
                {
                    d1 = (Math.Log(S / K) + (interestRate - dividendRate + volatility * volatility / 2) * years) / volSqrtTime;
                    d2 = d1 - volSqrtTime;
                }
            }
        }

        /// <summary>
        /// The standard normal density.
        /// </summary>
        private static double n(double x)
        {
            return Math.Exp(-x * x / 2) / Math.Sqrt(2 * Math.PI);
        }

        /// <summary>
        /// The standard normal cumulative distribution.
        /// </summary>
        private static double N(double x)
        {
            if (double.IsPositiveInfinity(x))
            {
                return 1;
            }
            if (double.IsNegativeInfinity(x))
            {
                return 0;
            }
            return 0.5 * erfc(-x / Math.Sqrt(2));
        }

        /// <summary>
        /// The complementary error function, by its Chebyshev fit (relative error under 1.2e-7).
        /// </summary>
        private static double erfc(double x)
        {
            double z = Math.Abs(x);
            double t = 1 / (1 + 0.5 * z);
            double r = t * Math.Exp(-z * z - 1.26551223 + t * (1.00002368 + t * (0.37409196 + t * (0.09678418 +
                       t * (-0.18628806 + t * (0.27886807 + t * (-1.13520398 + t * (1.48851587 +
                       t * (-0.82215223 + t * 0.17087277)))))))));
            return x >= 0 ? r : 2 - r;
        }
    }
}
