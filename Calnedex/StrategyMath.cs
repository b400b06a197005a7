/*
 * Builds profit-and-loss curves for a strategy by pricing each leg with Black-Scholes at a future
 * time. calcBlackScholesLine gets a price grid from getSamplePoints that lands exactly on option
 * strikes. It prices every leg at every grid price through sampleItem, sums the legs and pairs
 * each price with its total. calcBlackScholesPoint does the same for a single price. In an
 * unlocked strategy each leg deducts its own entry cost at the current bid or ask. In a locked one
 * those costs are left out, and initalValue is subtracted from the total instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using FinanceMath;
using NetQuotes;

namespace Calnedex
{
    public static class StrategyMath
    {
        public static PointCollection calcBlackScholesLine(StrategyItemsCollection strategy, double minStrike, double maxSrike, double daysFromNow, double volatilityPrecent)
        {
            PointCollection points = new PointCollection();

            List<double> sampleStockPrice = getSamplePoints(strategy, minStrike, maxSrike);
            double[] strategyPnL = new double[sampleStockPrice.Count];

            // When strategy is null, no points are added and an empty collection is returned.
            if (strategy != null)
            {
                foreach (StrategyItem si in strategy)
                {
                    double[] samplesPnL = sampleItem(si, daysFromNow, volatilityPrecent, sampleStockPrice, !strategy.IsLocked);
                    if (samplesPnL != null)
                    {
                        for (int i = 0; i < sampleStockPrice.Count; i++)
                        {
                            strategyPnL[i] += samplesPnL[i];
                        }
                    }
                }

                if (strategy.IsLocked)
                {
                    for (int i = 0; i < sampleStockPrice.Count; i++)
                    {
                        strategyPnL[i] -= strategy.initalValue;
                    }
                }

                for (int i = 0; i < sampleStockPrice.Count; i++)
                {
                    points.Add(new System.Windows.Point(sampleStockPrice[i], strategyPnL[i]));
                }
            }

            return points;
        }

        public static double calcBlackScholesPoint(StrategyItemsCollection strategy, double daysFromNow, double volatilityPrecent, double stockPrice)
        {
            List<double> sampleStockPrice = new List<double>() { stockPrice };
            double strategyPnL = 0;

            foreach (StrategyItem si in strategy)
            {
                double[] samplesPnL = sampleItem(si, daysFromNow, volatilityPrecent, sampleStockPrice, !strategy.IsLocked);
                strategyPnL += samplesPnL[0];
            }

            if (strategy.IsLocked)
            {
                strategyPnL -= strategy.initalValue;
            }

            if (double.IsInfinity(strategyPnL))
            {
                // An infinite total is clamped to the largest finite magnitude of the same sign;
                // double.MinValue is the most negative finite double.
                strategyPnL = (strategyPnL > 0) ? double.MaxValue : double.MinValue;
            }
            return strategyPnL;
        }

        /// <summary>
        /// Returns one leg's P&amp;L at each sample price. For an option, the remaining time is
        /// max(daysToExpire - daysFromNow, 0) / 365 years, the rate is zero, and the volatility is
        /// volatilityPrecent percent of the quote's IV. So with an IV of 30, a volatilityPrecent of
        /// 100 gives 0.30 and 120 gives 0.36. Any other leg gets daysToExpiration -1, which selects
        /// the linear stock branch.
        /// </summary>
        static double[] sampleItem(StrategyItem item, double daysFromNow, double volatilityPrecent, List<double> stockPricesSamples, bool IncludeCost)
        {
                double daysToExpiration;
                double cost = 0;
                OptionMath om = new OptionMath();
                OptionMath.PricingParameters pp = null;

                if (item.quote is OptionQuote && item.quote.isOption)
                {
                    OptionQuote q = ((OptionQuote)item.quote);
                    daysToExpiration = (daysFromNow < q.daysToExpire)? q.daysToExpire - daysFromNow : 0;
                    if (IncludeCost)
                    {
                        // A purchase (positive amount) pays the ask and a sale receives the bid;
                        // multiplying by optionLots makes cost cover a whole contract.
                        cost = (item.amount > 0) ? q.optionLots * q.ask : q.optionLots * q.bid;
                    }
                    else
                    {
                        cost = 0;
                    }
                    pp = om.setupPricingParamethers(q.type,q.strike, daysToExpiration / 365.0, 0, volatilityPrecent / 100.0 * q.impliedVolatility / 100.0);
                }
                else
                {
                    daysToExpiration = -1;
                    if (IncludeCost)
                    {
                        cost = (item.amount > 0) ? item.quote.ask : item.quote.bid;
                    }
                    else
                    {
                        cost = 0;
                    }
                }

                double[] result = new double[stockPricesSamples.Count];

                if (daysToExpiration >= 0)
                {
                    for (int i = 0; i < stockPricesSamples.Count; i++)
                    {

                        // Example: amount 2, optionLots 100 and ask 1.5 give a cost of 150; a
                        // model price of 2 then yields 100*2*2 - 2*150 = 100.
                        result[i] = item.quote.optionLots * item.amount * om.calcBlackScholes(stockPricesSamples[i], pp) - (item.amount * cost);
                    }
                }
                else
                {
                    for (int i = 0; i < stockPricesSamples.Count; i++)
                    {
                        // Linear P&L: a long 100 bought at 50 shows 100*(55-50) = 500 at a price
                        // of 55.
                        result[i] = item.amount * (stockPricesSamples[i] - cost);
                    }
                }
                return result;
            
        }

        /// <summary>
        /// Builds prices about one hundredth of the range apart, from max(minStrike, 0) up to but
        /// not including maxSrike. Distinct option strikes are inserted exactly, so the kinks at
        /// strikes are sampled. An empty or reversed range returns an empty list.
        /// </summary>
        static List<double> getSamplePoints(System.Collections.ObjectModel.ObservableCollection<StrategyItem> strategy, double minStrike, double maxSrike)
        {
            List<double> samples = new List<double>();

            List<double> strikes = new List<double>();
            if(strategy != null)
            {
               for (int i =0; i < strategy.Count; i++)
               {
                   if(strategy[i].IsOption)
                   {
                       OptionQuote q = (OptionQuote)strategy[i].quote;
                       strikes.Add(q.strike);
                   }
               }
            }

            strikes.Sort();

            double leftMost = minStrike;
            double rightMost = maxSrike;

            if (leftMost < 0)
            {
                leftMost = 0;
            }

            
            List<double> strikesSelected = new List<double>();

            // Keeps one copy of each strike from the sorted list and drops those below leftMost;
            // the highest strike is added afterwards regardless of leftMost.
            for (int i = 1; i < strikes.Count; i++)
            {
                if (strikes[i] != strikes[i - 1])
                {
                    if (strikes[i - 1] >= leftMost)
                    {
                        strikesSelected.Add(strikes[i - 1]);
                    }
                }
            }
            if (strikes.Count > 0)
            {
                strikesSelected.Add(strikes[strikes.Count - 1]);
            }

            int strikeSeleectedI = 0;
            double nextStrike;

            if (strikesSelected.Count > 0)
            {
                nextStrike = strikesSelected[0];
            }
            else
            {
                // -1 turns snapping off, because x is never below 0.
                nextStrike = -1;
            }
            double stepSize = (rightMost-leftMost)/100;

            double x = leftMost;
            while (x < rightMost)
            {
                samples.Add(x);
                // When the next strike falls inside the coming step, x jumps onto it and later
                // steps continue from there. For example, a range of 0..100 gives a step of 1, and
                // a strike of 50.5 makes the samples run 49, 50, 50.5, 51.5, 52.5.
                if (x <= nextStrike && x + stepSize >= nextStrike)
                {
                    x = nextStrike;
                    if (strikesSelected.Count - 1 > strikeSeleectedI)
                    {
                        nextStrike = strikesSelected[++strikeSeleectedI];
                    }
                    else
                    {
                        nextStrike = -1;
                    }
                }
                else
                {
                    x += stepSize;
                }
            }

            return samples;
        }
    }
}
