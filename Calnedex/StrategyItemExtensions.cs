/*
 * Extension methods on collections of StrategyItem. Most of them filter a strategy's items into a
 * new collection by ownership, option or stock type, selection, quote presence or strike, keeping
 * input order and leaving the input unchanged. AreAllSameSymbol checks whether every item refers
 * to one underlying symbol. The last two helpers clear or detect the AutoStrategyTag on items.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NetQuotes;
using System.Collections.ObjectModel;

namespace Calnedex
{
    public static class StrategyItemExtensions
    {

        /// <summary>
        /// Builds a new list of the items whose IsOwned is false, in input order; an empty input
        /// gives an empty list.
        /// </summary>
        public static List<StrategyItem> getNonOwnedItems(this ICollection<StrategyItem> items)
        {
            List<StrategyItem> nonOwned = new List<StrategyItem>();
            foreach (StrategyItem item in items)
            {
                if (!item.IsOwned)
                {
                    nonOwned.Add(item);
                }
            }
            return nonOwned;
        }
        /// <summary>
        /// An item is kept only when both conditions hold: it is an option and it is not owned, so
        /// owned options and all non-option items are left out.
        /// </summary>
        public static List<StrategyItem> getOnlyToOpenOptionStrategyItems(this ICollection<StrategyItem> items)
        {
            List<StrategyItem> nonOwned = new List<StrategyItem>();
            foreach (StrategyItem item in items)
            {
                if (item.IsOption && (!item.IsOwned))
                {
                    nonOwned.Add(item);
                }
            }
            return nonOwned;
        }
        public static List<StrategyItem> getOnlyToOpenStrategyItems(this ICollection<StrategyItem> items)
        {
            List<StrategyItem> nonOwned = new List<StrategyItem>();
            foreach (StrategyItem item in items)
            {
                if (!item.IsOwned)
                {
                    nonOwned.Add(item);
                }
            }
            return nonOwned;
        }
        /// <summary>
        /// Requires both IsSelected and IsOption, so a selected stock item is not included.
        /// </summary>
        public static List<StrategyItem> getOnlySelectedOptionStrategyItems(this ICollection<StrategyItem> items)
        {
            List<StrategyItem> selected = new List<StrategyItem>();
            foreach (StrategyItem item in items)
            {
                if (item.IsSelected && item.IsOption)
                {
                    selected.Add(item);
                }
            }
            return selected;
        }
        /// <summary>
        /// Selects by the type field alone, comparing it with SecurityType.Stock.
        /// </summary>
        public static List<StrategyItem> getStockItems(this ICollection<StrategyItem> items)
        {
            List<StrategyItem> stock = new List<StrategyItem>();
            foreach (StrategyItem item in items)
            {
                if (item.type == SecurityType.Stock)
                {
                    stock.Add(item);
                }
            }
            return stock;
        }
        /// <summary>
        /// Items with a null optionQuote are skipped, so the returned list can be shorter than the
        /// input.
        /// </summary>
        public static List<OptionQuote> getQuotes(this ICollection<StrategyItem> items)
        {
            List<OptionQuote> quotes = new List<OptionQuote>();
            foreach (StrategyItem item in items)
            {
                if (item.optionQuote != null)
                {
                    quotes.Add(item.optionQuote);
                }
            }
            return quotes;
        }
        public static ObservableCollection<StrategyItem> getItemsByStrike(this ICollection<StrategyItem> items, double strike)
        {
            ObservableCollection<StrategyItem> sameStrike = new ObservableCollection<StrategyItem>();
            foreach (StrategyItem item in items)
            {
                // Reads optionQuote on every item, so each item here must carry one; strikes match
                // by exact double equality, e.g. 100.0 matches only 100.0.
                if (item.optionQuote.strike == strike)
                {
                    sameStrike.Add(item);
                }
            }
            return sameStrike;
        }

        /// <summary>
        /// Returns the shared symbol when all items agree, "" for an empty list, and null as soon
        /// as one differs; options compare by underlying symbol and stocks by their own symbol, so
        /// an XYZ option with an XYZ stock yields "XYZ".
        /// </summary>
        public static string AreAllSameSymbol(this IList<StrategyItem> items)
        {
            if (items.Count == 0)
            {
                return "";
            }

            String symbol;
            // The reference symbol is taken from the first item by the same option-or-stock rule
            // the loop applies.
            if (items[0].quote.isOption)
            {
                symbol = items[0].optionQuote.underlyingSymbol;
            }
            else
            {
                symbol = items[0].quote.symbol;
            }
            
            foreach (StrategyItem item in items)
            {
                if (item.quote.isOption)
                {
                    if (item.optionQuote.underlyingSymbol != symbol)
                    {
                        return null;
                    }
                }
                else
                    if (item.quote.symbol != symbol)
                    {
                        return null;
                    }
            }
            return symbol;
        }





        /// <summary>
        /// Changes each item in place by setting its AutoStrategyTag to null.
        /// </summary>
        public static void clearAutoStrategy(this ICollection<StrategyItem> items)
        {
            foreach (StrategyItem item in items)
            {
                item.AutoStrategyTag = null;
            }
        }

        /// <summary>
        /// Stops at the first item with a non-null tag; an empty collection returns false.
        /// </summary>
        public static bool IsAutoStrategyInCollection(this ICollection<StrategyItem> items)
        {
            foreach (StrategyItem item in items)
            {
                if (item.AutoStrategyTag != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
