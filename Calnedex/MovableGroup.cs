using System;
using System.Collections.Generic;
using NetQuotes;

namespace Calnedex
{
    /// <summary>
    /// Moves a set of option legs together through the quotes of the loaded chain: along strikes
    /// (the legs dragged on the chart) or along expiries (the toolbox's move-dates box).
    /// </summary>
    public class MovableGroup
    {
        private List<OptionQuote> options;

        #region strikes
        /// <summary>
        /// The selected legs, a group for each strike.
        /// </summary>
        private List<SameStrikeStrategyItems> groups = new List<SameStrikeStrategyItems>();

        /// <summary>
        /// The group of the last-clicked leg, which follows the mouse.
        /// </summary>
        private SameStrikeStrategyItems leadingGroup;

        /// <summary>
        /// Where the leading group can go; empty when no option leg is selected.
        /// </summary>
        public List<double> allowedStrikes = new List<double>();
        #endregion strikes

        #region dates
        /// <summary>
        /// The chain's expiries, ascending.
        /// </summary>
        private List<DateTime> chainDates;

        /// <summary>
        /// A group for each leg, its timeIndex the place of its expiry in chainDates when
        /// calcDateGroups ran.
        /// </summary>
        private List<SameStrikeStrategyItems> dateGroups;

        private int originalIndex;

        /// <summary>
        /// The earliest expiry among the legs.
        /// </summary>
        public DateTime originalDate;

        /// <summary>
        /// The expiries to which all the legs can be shifted together, ascending.
        /// </summary>
        public List<DateTime> allowedDates = new List<DateTime>();
        #endregion dates

        public MovableGroup()
        {
        }

        public MovableGroup(List<OptionQuote> options, List<StrategyItem> selected, List<StrategyItem> lastClicked)
        {
            this.options = options;
            groups = groupByStrike(selected);
            if (groups.Count == 0)
            {
                return;
            }

            // The last-clicked legs may be several shapes under the mouse: the group nearest
            // their strikes leads.
            List<SameStrikeStrategyItems> clicked = groupByStrike(lastClicked);
            double leadingStrike = (clicked.Count > 0) ? clicked.getAvarageStrike() : groups.getAvarageStrike();
            leadingGroup = groups.getClosestToStrikeGroup(leadingStrike);
            allowedStrikes = leadingGroup.allowedStrikes;
        }

        private List<SameStrikeStrategyItems> groupByStrike(List<StrategyItem> legs)
        {
            List<SameStrikeStrategyItems> result = new List<SameStrikeStrategyItems>();
            List<double> strikes = new List<double>();
            List<StrategyItem> optionLegs = legs.FindAll(leg => leg.IsOption);
            foreach (StrategyItem leg in optionLegs)
            {
                if (!strikes.Contains(leg.optionQuote.strike))
                {
                    strikes.Add(leg.optionQuote.strike);
                    SameStrikeStrategyItems group = new SameStrikeStrategyItems(optionLegs.getItemsByStrike(leg.optionQuote.strike));
                    group.updateOverlappingStrikes(options);
                    result.Add(group);
                }
            }
            return result;
        }

        /// <summary>
        /// The leading group moves to its allowed strike nearest x; every other group moves by the
        /// same distance, each to its nearest allowed strike in that direction.
        /// </summary>
        public void moveGroup(double x)
        {
            if (leadingGroup == null)
            {
                return;
            }

            double newStrike = leadingGroup.snapToClosestAllowedStrike(x);
            double distance = newStrike - leadingGroup.strike;
            if (newStrike == -1 || distance == 0)
            {
                return;
            }

            leadingGroup.moveGroupToStrike(options, newStrike);
            foreach (SameStrikeStrategyItems group in groups)
            {
                if (group != leadingGroup)
                {
                    double target = (distance > 0) ? group.snapToClosestOrAboveAllowedStrike(group.strike + distance)
                                                   : group.snapToClosestOrBelowAllowedStrike(group.strike + distance);
                    if (target != -1)
                    {
                        group.moveGroupToStrike(options, target);
                    }
                }
            }
        }

        /// <summary>
        /// Records where the legs stand, and the expiries to which they can be shifted together.
        /// </summary>
        public void calcDateGroups(List<OptionQuote> options, List<StrategyItem> items)
        {
            this.options = options;
            chainDates = options.getOptionsDates().getDateTime();
            dateGroups = new List<SameStrikeStrategyItems>();
            allowedDates = new List<DateTime>();

            List<StrategyItem> legs = items.getOnlyToOpenOptionStrategyItems();
            if (legs.Count == 0)
            {
                return;
            }

            originalDate = DateTime.MaxValue;
            foreach (StrategyItem leg in legs)
            {
                dateGroups.Add(new SameStrikeStrategyItems(new List<StrategyItem>() { leg }) { timeIndex = chainDates.IndexOf(leg.optionQuote.expirationDate) });
                if (leg.optionQuote.expirationDate < originalDate)
                {
                    originalDate = leg.optionQuote.expirationDate;
                }
            }
            originalIndex = chainDates.IndexOf(originalDate);

            for (int i = 0; i < chainDates.Count; i++)
            {
                if (i == originalIndex || canShift(i - originalIndex))
                {
                    allowedDates.Add(chainDates[i]);
                }
            }
            if (!allowedDates.Contains(originalDate))
            {
                allowedDates.Insert(0, originalDate);
            }
        }

        /// <summary>
        /// Shifts every leg so that the earliest lands on date, counted from where the legs stood
        /// when calcDateGroups ran.
        /// </summary>
        public void moveGroupTime(DateTime date)
        {
            if (dateGroups == null || !allowedDates.Contains(date))
            {
                return;
            }

            int shift = chainDates.IndexOf(date) - originalIndex;
            foreach (SameStrikeStrategyItems group in dateGroups)
            {
                OptionQuote quote = quoteAtShift(group, shift);
                if (quote != null)
                {
                    group.items[0].quote = quote;
                }
            }
        }

        private bool canShift(int shift)
        {
            foreach (SameStrikeStrategyItems group in dateGroups)
            {
                if (quoteAtShift(group, shift) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The chain's only quote for the leg's strike and type, shift expiries from where it stood;
        /// null where there is none.
        /// </summary>
        private OptionQuote quoteAtShift(SameStrikeStrategyItems group, int shift)
        {
            int index = group.timeIndex + shift;
            if (group.timeIndex < 0 || index < 0 || index >= chainDates.Count)
            {
                return null;
            }
            OptionQuote leg = group.items[0].optionQuote;
            List<OptionQuote> found = options.selectOptionByStrike(group.strike).selectOptionsByType(leg.type).selectOptionByDate(chainDates[index]);
            return (found.Count == 1) ? found[0] : null;
        }
    }
}
