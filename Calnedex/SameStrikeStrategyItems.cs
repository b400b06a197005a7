/*
 * Groups strategy items that share one strike and moves them between strikes as a unit.
 * updateOverlappingStrikes has to run before any snap method, because it is what fills
 * allowedStrikes. It seeds the list from the first item's expiration and type, then passes the
 * running list into the lookup for each later item. The snap methods pick a target strike from
 * that list, and moveGroupToStrike swaps each item's quote to the option at that strike. The
 * extension methods average, search and intersect strikes across several groups.
 */
using System.Collections.Generic;
using NetQuotes;

namespace Calnedex
{
    class SameStrikeStrategyItems
    {
        public IList<StrategyItem> items;

        public int timeIndex = 0;

        /// <summary>
        /// Stays null until updateOverlappingStrikes runs, so a snap method called earlier fails on
        /// the null list.
        /// </summary>
        public List<double> allowedStrikes { get; private set; }

        public double strike { get; private set; }

        public SameStrikeStrategyItems(IList<StrategyItem> items)
        {
            this.items = items;

            // The constructor needs at least one item, and the group's strike is copied from the
            // first one.
            strike = items[0].optionQuote.strike;
        }

        public double snapToClosestAllowedStrike(double strike)
        {
            // Returns -1 when allowedStrikes is empty. The strict < keeps the earlier strike on
            // ties. With {95,100,105} and 102, 100 wins because its distance is 2 against 3.
            double bestStrike = -1;
            double bestStrikeDelta = double.MaxValue;
            foreach (double availableStrike in allowedStrikes)
            {
                double delta = System.Math.Abs(availableStrike - strike);
                if (delta < bestStrikeDelta)
                {
                    bestStrikeDelta = delta;
                    bestStrike = availableStrike;
                }
            }
            return bestStrike;
        }

        /// <summary>
        /// Only strikes at or above the target count. With {95,100,105}, 102 gives 105, and 110
        /// gives -1 because nothing qualifies.
        /// </summary>
        public double snapToClosestOrAboveAllowedStrike(double strike)
        {
            double bestStrike = -1;
            double bestStrikeDelta = double.MaxValue;
            foreach (double availableStrike in allowedStrikes)
            {
                var delta = availableStrike - strike;
                if (delta < bestStrikeDelta && delta >= 0)
                {
                    bestStrikeDelta = delta;
                    bestStrike = availableStrike;
                }
            }
            return bestStrike;
        }

        public double snapToClosestOrBelowAllowedStrike(double strike)
        {
            double bestStrike = -1;
            double bestStrikeDelta = double.MaxValue;
            foreach (double availableStrike in allowedStrikes)
            {
                var delta = availableStrike - strike;
                // Mirrors the method above with delta negated, so the stored distance stays
                // non-negative for strikes at or below the target.
                if (-delta < bestStrikeDelta && delta <= 0)
                {
                    bestStrikeDelta = -delta;
                    bestStrike = availableStrike;
                }
            }
            return bestStrike;
        }

        public void updateOverlappingStrikes(List<OptionQuote> options)
        {
            if (items.Count == 0)
            {
                allowedStrikes = new List<double>();
                return;
            }

            // After the loop, allowedStrikes holds whatever the last item's lookup returned from
            // the running list s.
            var s = options.selectOptionByDate(items[0].optionQuote.expirationDate).selectOptionsByType(items[0].optionQuote.type).getOptionsStrikes();

            for (int i = 1; i < items.Count; i++)
            {
                var item = items[i];

                var itemStrikes = options.selectOptionByDate(item.optionQuote.expirationDate).selectOptionsByType(item.optionQuote.type).getOptionsStrikes(s);

                s = itemStrikes;
            }

            allowedStrikes = s;
        }

        public void moveGroupToStrike(List<OptionQuote> options, double newStrike)
        {
            // Uses exact double equality, so only an identical strike skips the move.
            if (strike == newStrike)
            {
                return;
            }

            var os = options.selectOptionByStrike(newStrike);
            // The group strike is updated even when some items find no match at newStrike; those
            // items keep their previous quote.
            strike = newStrike;

            foreach (var item in items)
            {
                var o = os.selectOptionsByType(item.optionQuote.type).selectOptionByDate(item.optionQuote.expirationDate);
                // The quote is replaced only when exactly one option matches type, expiration and
                // strike; zero or several matches leave it untouched.
                if (o.Count == 1)
                {
                    item.quote = o[0];
                }
            }
        }

        public List<System.DateTime> getGroupDates()
        {
            List<System.DateTime> dates = new List<System.DateTime>();

            foreach (var item in items)
            {
                // Non-option items add no date. The result holds each expiration once, in
                // ascending order.
                if (item.IsOption)
                {
                    var d = item.optionQuote.expirationDate;

                    if (!dates.Contains(d))
                    {
                        dates.Add(d);
                    }
                }
            }

            dates.Sort();

            return dates;
        }
    }

    static class SameStrikeStrategyItemsExtensions
    {
        public static double getAvarageStrike(this List<SameStrikeStrategyItems> g)
        {
            double avarageStrike = 0;

            foreach (var item in g)
            {
                avarageStrike += item.strike;
            }

            // An empty list makes this 0/0, which yields NaN for doubles rather than throwing.
            avarageStrike /= g.Count;

            return avarageStrike;
        }

        /// <summary>
        /// Returns null for an empty list. On equal distances the earlier group in the list wins.
        /// </summary>
        public static SameStrikeStrategyItems getClosestToStrikeGroup(this List<SameStrikeStrategyItems> g, double strike)
        {
            SameStrikeStrategyItems bestGroup = null;
            double bestStrikeDelta = double.MaxValue;

            foreach (var ssi in g)
            {
                var delta = System.Math.Abs(strike - ssi.strike);
                if (delta < bestStrikeDelta)
                {
                    bestStrikeDelta = delta;
                    bestGroup = ssi;
                }
            }

            return bestGroup;
        }

        public static List<double> getOnlyOverlapping(this List<double> a, List<double> b)
        {
            List<double> joint = new List<double>();

            // The output follows b's order and keeps any duplicates b holds.
            for (int i = 0; i < b.Count; i++)
            {
                if (a.Contains(b[i]))
                {
                    joint.Add(b[i]);
                }
            }

            return joint;
        }
    }
}
