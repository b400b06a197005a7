/*
 * Estimates an implied-volatility surface for a chain of option quotes and writes the results back
 * onto the OptionQuote objects. calcSurface first derives each option's IV from its market price
 * and logs one expiration's calls and puts to the debugger. Then, for each expiration, it keeps
 * out-of-the-money IVs as reliable and replaces the others by linear interpolation across the
 * reliable strikes. correctPrices runs last because the IV step detects missing prices by NaN bid,
 * ask and last, which correctPrices overwrites. calcGreeks runs separately and reads the IV stored
 * as a percentage.
 */
using System;
using System.Collections.Generic;
using NetQuotes;
using FinanceMath;
using System.Diagnostics;
using System.Collections;
using System.Windows.Threading;

namespace Calnedex
{
    /// <summary>
    /// This is a class that calculates the IV suface
    /// </summary>
    public class StrategyMathCalculation
    {
        /// <summary>
        /// Shared by every interpoliatePairs call; it matches StrikeVolatility elements against a
        /// double strike.
        /// </summary>
        private IComparer myComparer = new StrikeComparer();
        OptionMath math = new OptionMath();

        /// <summary>
        /// This calculates the surface
        /// </summary>
        /// <param name="quotes">The list of the Quotes</param>
        /// <param name="S">The underlying price</param>
        public void calcSurface(List<OptionQuote> quotes, double S)
        {
            calcImpliedNaive(quotes, S);
            displayOptions(quotes.selectOptionByDate(DateTime.Parse("jul 29 2010")).selectOptionsByType(SecurityType.Call));
            displayOptions(quotes.selectOptionByDate(DateTime.Parse("jul 29 2010")).selectOptionsByType(SecurityType.Put));
            
            List<KeyValuePair<DateTime,int>> dates = quotes.getOptionsDates();

            for(int i = 0; i < dates.Count; i++)
            {
                // Pairs come from this expiration only, so interpolation never mixes maturities.
                List<StrikeVolatility> reliablePairs = getReliablePairs(quotes, S, dates[i].Key);
                StrikeVolatility[] reliablePairsArray = reliablePairs.ToArray();
                List<OptionQuote> options = quotes.selectOptionByDate(dates[i].Key);

                for (int j = 0; j < options.Count; j++)
                {
                    OptionQuote oq = options[j];
                    // Only unreliable options, meaning in the money or with no IV, are
                    // overwritten; reliable ones keep their own estimate.
                    if (!isReliableVolatility(oq, S))
                    {
                        oq.impliedVolatility = interpoliatePairs(reliablePairsArray, oq.strike);
                    }
                }
            }

            correctPrices(quotes);
        }

        /// <summary>
        /// Prices each option at the bid/ask midpoint, or at last when either side is NaN. It
        /// solves for IV with a zero rate and the remaining days as years, treating negative days
        /// as 0. With no usable price the IV becomes 0, which calcSurface treats as unreliable. The
        /// result is stored as a percentage, so 0.25 becomes 25. Always returns true.
        /// </summary>
        public bool calcImpliedNaive(List<OptionQuote> quotes, double S)
        {
            foreach (Quote q in quotes)
            {
                if(q is OptionQuote)
                {
                    OptionQuote oq = (OptionQuote)q;
                
                    double avg = -1;

                    if (!double.IsNaN(oq.ask) && !double.IsNaN(oq.bid))
                    {
                        avg = (oq.ask + oq.bid) / 2;
                    }
                    else if (double.IsNaN(oq.ask) || double.IsNaN(oq.bid))
                    {
                        if (!double.IsNaN(oq.last))
                        {
                            avg = oq.last;
                        }
                    }

                    double tbl = 0;
                    
                    if (oq.daysToExpire > 0)
                    {
                        tbl = oq.daysToExpire;
                    }

                    if(avg != -1)
                    {
                        oq.impliedVolatility = 100.0 * math.blackScholesImpliedVolatility(oq.type, oq.strike, S, tbl / 365, 0.0, avg, 0.1);
                    }
                    else
                    {
                        oq.impliedVolatility = 0.0; // no price to use --> can't calaculte IV
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// If either side is NaN and last exists, bid and ask are both set to last, even a side
        /// that already had a value. Any remaining NaN side becomes 0, and a NaN last becomes their
        /// midpoint. For example, ask NaN, bid 1.2 and last NaN give ask 0, bid 1.2 and last 0.6.
        /// </summary>
        public void correctPrices(List<OptionQuote> quotes)
        {
            foreach (Quote q in quotes)
            {
                if (q is OptionQuote)
                {
                    OptionQuote oq = (OptionQuote)q;

                    if (double.IsNaN(oq.ask) || double.IsNaN(oq.bid))
                    {
                        if (!double.IsNaN(oq.last))
                        {
                            oq.ask = oq.last;
                            oq.bid = oq.last;
                        }
                    }

                    if(double.IsNaN(oq.ask))
                    {
                        oq.ask = 0;
                    }

                    if (double.IsNaN(oq.bid))
                    {
                        oq.bid = 0;
                    }

                    if (double.IsNaN(oq.last))
                    {
                        oq.last = (oq.ask + oq.bid) / 2;
                    }
                    

                }
            }
        }

        void displayOptions(List<OptionQuote> quotes)
        {
            List<OptionQuote> calls = quotes.selectOptionsByType(SecurityType.Call);
            List<OptionQuote> puts = quotes.selectOptionsByType(SecurityType.Put);

            foreach (OptionQuote o in calls)
            {
                string s = String.Format("{0} : {1}\n", o.readableSymbol, o.impliedVolatility);
                Debugger.Log(0, "Debug", s);
            }



            foreach (OptionQuote o in puts)
            {
                string s = String.Format("{0} : {1}\n", o.readableSymbol, o.impliedVolatility);
                Debugger.Log(0, "Debug", s);
            }

        }

        /// <summary>
        /// Uses zero rate and dividend, the IV converted from percent, and the remaining days / 365
        /// as years. Every Greek is multiplied by 100; theta is also divided by 365 and vega by
        /// 100. So a raw delta of 0.5 is stored as 50.
        /// </summary>
        public void calcGreeks(List<OptionQuote> quotes, double S)
        {
            foreach (Quote q in quotes)
            {
                if (q is OptionQuote)
                {
                    OptionQuote oq = (OptionQuote)q;

                    double dYears = oq.daysToExpire / 365.0;
                    
                    oq.delta = 100.0 * math.Delta(oq.type, S, oq.strike, 0.0, 0.0, oq.impliedVolatility / 100, dYears);
                    oq.gamma = 100.0 * math.Gamma(S, oq.strike, 0.0, 0.0, oq.impliedVolatility / 100, dYears);
                    oq.rho = 100.0 * math.Rho(oq.type, S, oq.strike, 0.0, 0.0, oq.impliedVolatility / 100.0, dYears);
                    oq.theta = 100.0 * math.Theta(oq.type, S, oq.strike, 0.0, 0.0, oq.impliedVolatility / 100, dYears) / 365;
                    oq.vega = 100.0 * math.Vega(S, oq.strike, 0.0, 0.0, oq.impliedVolatility / 100 , dYears) / 100;
                }
            }
        }

        /// <summary>
        /// Calls at or above S and puts at or below S count as reliable, but only with a positive
        /// IV. A put struck exactly at S passes here, yet getReliablePairs requires a strike below
        /// S, so it never becomes a reference point.
        /// </summary>
        bool isReliableVolatility(OptionQuote q, double s)
        {
            if ( q.type == SecurityType.Call && q.strike >= s && q.impliedVolatility > 0)
            {
                return true;
            }
            if (q.type == SecurityType.Put && q.strike <= s && q.impliedVolatility > 0)
            {
                return true;
            }

            return false;
        }
            
        /// <summary>
        /// Puts are added before calls, each group in the order selectOptionsByType returns.
        /// interpoliatePairs binary-searches this list, so it expects strikes in ascending order.
        /// </summary>
        List<StrikeVolatility> getReliablePairs(List<OptionQuote> quotes, double S, DateTime expDate)
        {
            List<StrikeVolatility> sv = new List<StrikeVolatility>();
            List<OptionQuote> qt = quotes.selectOptionByDate(expDate);
            List<OptionQuote> calls = qt.selectOptionsByType(SecurityType.Call);
            List<OptionQuote> puts = qt.selectOptionsByType(SecurityType.Put);

            for (int i = 0; i < puts.Count; i++)
            {
                OptionQuote oq = puts[i];
                if (oq.strike < S && oq.impliedVolatility > 0)
                {
                    sv.Add(new StrikeVolatility(oq.strike, oq.impliedVolatility));
                }
            }

            for (int i = 0; i < calls.Count; i++)
            {
                OptionQuote oq = calls[i];
                if (oq.strike >= S && oq.impliedVolatility > 0)
                {
                    sv.Add(new StrikeVolatility(oq.strike, oq.impliedVolatility));
                }
            }

            return sv;
        }

        /// <summary>
        /// Returns 0 when there are no pairs and the single volatility when there is one. Otherwise
        /// the binary-search insertion point picks the two neighbouring pairs, or the first two or
        /// last two outside the range, and the line through them gives the result, floored at 0.
        /// For example, pairs (90, 30) and (110, 20) give 25 at strike 100, 10 at 130, and 0 at 170
        /// instead of -10.
        /// </summary>
        double interpoliatePairs(StrikeVolatility[] sv, double strike)
        {
            if (sv.Length == 0)
            {
                return 0;
            }

            if (sv.Length == 1)
            {
                return sv[0].volatility;
            }

            int index = Array.BinarySearch(sv, 0, sv.Length, strike, myComparer);
            
            if (index >= 0)
            {
                return sv[index].volatility;
            }

            // ~index turns the negative BinarySearch result into the position of the first strike
            // above the target.
            index = ~index;

            if (index == 0)
            {
                index++;
            }
            else if (index == sv.Length)
            {
                index--;
            }
            
            double strike2 = sv[index - 1].strike;
            double strike1 = sv[index].strike;
            double vol2 = sv[index - 1].volatility;
            double vol1 = sv[index].volatility;

            double r = (vol2 - vol1) / (strike2 - strike1) * (strike - strike2) + vol2;

            if (r < 0)
            {
                r = 0;
            }

            return r;
        }
    }
}
