/*
 * Holds a fixed catalog of option strategies and builds concrete legs for them from market quotes.
 * Strategies is a list of StrategyType groups, and each group is a list of Strategy variants whose
 * legs are StrikeDateTypeAmount templates. getStrategy builds the first leg near a chosen strike
 * and places each later leg relative to the one before it, tagging every StrategyItem with its leg
 * index. updateStrategy uses those tags to move the same strikes and dates onto another variant of
 * the group. Each group's activeStrategy acts as the cursor: every switch attempt and every
 * complete build advances it, so repeated calls cycle through the variants.
 */
using NetQuotes;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using GeneralHelpers;

namespace Calnedex
{
  public class Strategies : List<StrategyType>
  {

    /// <summary>
    /// Builds the menu in display order. A StrategyType made with only an empty name has no
    /// variants and no path data, and it stands between groups. Within a group, the order of the
    /// Add calls is the order in which the variants are cycled. Mirrored groups derive their path
    /// string from another group's string through PathHelper.
    /// </summary>
    public Strategies()
    {
      StrategyType sType;
      Strategy strat;

      // Bull Spreads
      sType = new StrategyType("Bull spread", "M3,13 L6,13 10,3 13,3");
      strat = new Strategy("Bull Spread Calls");
      // Strike steps 0 then 1 make getStrategy search the second leg Above the first leg's actual
      // strike. The amounts +1 and -1 are the signed quantities handed to each StrategyItem.
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 1, 0));
      sType.Add(strat);
      strat = new Strategy("Bull Spread Puts");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 1, 0));
      sType.Add(strat);
      Add(sType);

      // Bear Spreads
      sType = new StrategyType("Bear spread", PathHelper.mirrorY("M3,13 L6,13 10,3 13,3"));
      strat = new Strategy("Bear Spread Calls");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 1, 0));
      sType.Add(strat);
      strat = new Strategy("Bear Spread Puts");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 1, 0));
      sType.Add(strat);
      Add(sType);

      // Calendar Spreads
      sType = new StrategyType("Calendar spread", "M2.5169906,14.16707 C6.9004045,13.166559 6.3500001,1.900333 7.5000001,2.6336663 8.9165788,6.3671592 9.9225707,15.243394 12.983183,14.100403");
      strat = new Strategy("Calendar Calls");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 0, 0));
      // Both legs keep strike step 0, so the second leg is searched Equal to the first leg's
      // strike. Date 2 takes the expiration two places after startingDate in the option dates
      // list.
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 0, 2));
      sType.Add(strat);
      strat = new Strategy("Calendar Puts");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 0, 2));
      sType.Add(strat);
      Add(sType);


      // Reversed Calendar Spreads
      sType = new StrategyType("Reversed calendar spread", "M2.7669953,3.0997156 C7.1504092,2.0992049 7.5673959,12.499607 8.2341182,13.766008 9.6506968,17.4995 10.040246,3.9098947 13.100858,2.7669042");
      strat = new Strategy("RevCalendar Call");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 0, 2));
      sType.Add(strat);
      strat = new Strategy("RevCalendar Put");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 0, 2));
      sType.Add(strat);
      Add(sType);
      


      // Separator
      Add(new StrategyType(""));

      
      // Ratio Spreads
      sType = new StrategyType("Ratio Call Spread", "M1,8 L5,8 L8,2 L13,12");
      strat = new Strategy("Ratio Call");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -2, 1, 0));
      sType.Add(strat);
      Add(sType);
      // mirrorX negates every x, giving "M-1,8 L-5,8 L-8,2 L-13,12".
      sType = new StrategyType("Ratio Put Spread", PathHelper.mirrorX("M1,8 L5,8 L8,2 L13,12"));
      strat = new Strategy("Ratio Put");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -2, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 1, 0));
      sType.Add(strat);
      Add(sType);
      
      // Ratio Backspreads
      sType = new StrategyType("Ratio call backspread", PathHelper.mirrorY("M1,8 L5,8 L8,2 L13,12"));
      strat = new Strategy("Ratio Call Backspread");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 2, 1, 0));
      sType.Add(strat);
      Add(sType);

      // rotate negates both coordinates, which turns the shape half a turn about the origin.
      sType = new StrategyType("Ratio put backspread", PathHelper.rotate("M1,8 L5,8 L8,2 L13,12"));
      strat = new Strategy("Ratio Put Backspread");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 2, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 1, 0));
      sType.Add(strat);
      Add(sType);


      // Separator
      Add(new StrategyType(""));



      // long Strangle
      sType = new StrategyType("Long strangle", "M3,3 L6,13 10,13 13,3");
      strat = new Strategy("Long Strangle");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 1, 0));
      sType.Add(strat);
      Add(sType);

      // Short strangle
      sType = new StrategyType("Short strangle", PathHelper.mirrorY("M3,3 L6,13 10,13 13,3"));
      strat = new Strategy("Short Strangle");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 1, 0));
      sType.Add(strat);
      Add(sType);

      // Straddle
      sType = new StrategyType("Long straddle", "M3,3 L8,13 13,3");
      strat = new Strategy("Long Straddle");
      // Both legs share step 1, a difference of 0, so the put is searched Equal to the call's
      // strike on the same date.
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 1, 0));
      sType.Add(strat);
      Add(sType);

      // Straddle
      sType = new StrategyType("Short straddle", PathHelper.mirrorY("M3,3 L8,13 13,3"));
      strat = new Strategy("Short Straddle");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 1, 0));
      sType.Add(strat);
      Add(sType);


      // Separator
      Add(new StrategyType(""));

      // Butterfly
      sType = new StrategyType("Long butterfly", "M2,13 L5,13 9,5 13,13 16,13");
      strat = new Strategy("Long Call Butterfly");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -2, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 2, 0));
      sType.Add(strat);
      strat = new Strategy("Long Put Butterfly");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -2, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 2, 0));
      sType.Add(strat);
      Add(sType);

      // Butterfly
      sType = new StrategyType("Short Butterfly", PathHelper.mirrorY("M2,13 L5,13 9,5 13,13 16,13"));
      strat = new Strategy("Short Call Butterfly");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 2, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 2, 0));
      sType.Add(strat);
      strat = new Strategy("Short Put Butterfly");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 2, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 2, 0));
      sType.Add(strat);
      Add(sType);

      // Condor
      sType = new StrategyType("Long condor", "M3,12 L6,12 9,7 12,7 15,12 18,12");
      strat = new Strategy("Condor Calls");
      // Only the differences between consecutive steps are read, so starting at -1 instead of 0
      // changes nothing. Each leg lands on the next strike Above the previous one.
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, -1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 2, 0));
      sType.Add(strat);
      strat = new Strategy("Condor Puts");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, -1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 2, 0));
      sType.Add(strat);
      strat = new Strategy("Iron Condor");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, -1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 0, 0));
      // Each leg searches only options of its own type, so this put leg takes the next put strike
      // above the call leg's strike.
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 2, 0));
      sType.Add(strat);
      strat = new Strategy("Iron Condor Alt");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, -1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 2, 0));
      sType.Add(strat);
      Add(sType);

      // Condor
      sType = new StrategyType("Short condor", PathHelper.mirrorY("M3,12 L6,12 9,7 12,7 15,12 18,12"));
      strat = new Strategy("Short Call Condor");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, -1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 2, 0));
      sType.Add(strat);
      strat = new Strategy("Short Put Condor");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, -1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 2, 0));
      sType.Add(strat);
      strat = new Strategy("Short Iron Condor");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, -1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, 2, 0));
      sType.Add(strat);
      strat = new Strategy("Short Iron Condor Alt");
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, -1, -1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Put, 1, 0, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, 1, 1, 0));
      strat.Add(new StrikeDateTypeAmount(SecurityType.Call, -1, 2, 0));
      sType.Add(strat);
      Add(sType);
    }

    public void clearStrategyCounter()
    {
      foreach (StrategyType st in this)
      {
        st.activeStrategy = 0;
      }
    }

    /// <summary>
    /// Moves an already built strategy onto the active variant. Each leg keeps its strike and
    /// expiration, but takes type and amount from the variant leg whose index equals the item's int
    /// AutoStrategyTag; untagged items are left alone. The first pass only collects quotes, so no
    /// item changes unless every tagged leg finds exactly one option. Success or failure, the
    /// cursor advances by one and wraps to 0 after the last variant.
    /// </summary>
    public bool updateStrategy(MergedQuotes quotes, StrategyType strategies, IList<StrategyItem> currentStrategy)
    {
      List<Quote> quotes2 = new List<Quote>();
      List<double> amounts2 = new List<double>();

      foreach (StrategyItem si in currentStrategy)
      {
        if (si.AutoStrategyTag is int)
        {
          int optionNumber = (int)si.AutoStrategyTag;
          DateTime dateTime = si.optionQuote.expirationDate;
          double strike = si.optionQuote.strike;
          SecurityType type = strategies[strategies.activeStrategy][optionNumber].type;
          int amount = strategies[strategies.activeStrategy][optionNumber].amount;

          List<OptionQuote> options = quotes.options
            .selectOptionByStrike(strike)
            .selectOptionsByType(type)
            .selectOptionByDate(dateTime);

          if (options.Count == 1)
          {
            quotes2.Add(options[0]);
            amounts2.Add(amount);
          }
          else
          {
            strategies.activeStrategy++;
            return false;
          }
        }
      }

      int i = 0;
      foreach (StrategyItem si in currentStrategy)
      {
        if (si.AutoStrategyTag is int)
        {
          // quotes2 and amounts2 were filled in the same order in which this loop visits tagged
          // items, so i pairs each item with its own lookup.
          si.quote = quotes2[i];
          si.amount = amounts2[i];
          i++;
        }
      }
      strategies.activeStrategy++;
      return true;
    }

    /// <summary>
    /// Prefers switching variants over rebuilding. If no variant fits the current legs, the cursor
    /// is restored and a fresh strategy is built from startingDate. The collection is replaced only
    /// when that build succeeds.
    /// </summary>
    public void getNextValidStrategy(MergedQuotes quotes, StrategyType strategies, DateTime startingDate, StrategyItemsCollection strategyItems)
    {
      int startStrategy = strategies.activeStrategy;
      bool good = false;

      if (strategyItems.IsAutoStrategyInCollection())
      {
        int old = strategies.activeStrategy;
        good = updateStrategy(quotes, strategies, strategyItems);

        // Each variant is tried at most once. With two variants and the cursor at 0, the first
        // call tries 0 and moves to 1. On failure the loop tries 1 and wraps back to 0, which
        // equals old and ends the loop.
        for (; !good && strategies.activeStrategy != old; good = updateStrategy(quotes, strategies, strategyItems)) ;
        if (good)
        {
          return;
        }
      }

      strategies.activeStrategy = startStrategy;


      List<StrategyItem> items = getStrategy(quotes, strategies, startingDate);
      if (items != null)
      {
        while (strategyItems.Count != 0)
        {
          strategyItems.RemoveAt(0);
        }
        foreach (StrategyItem item in items)
        {
          strategyItems.Add(item);
        }
      }
    }

    /// <summary>
    /// How getItem picks a strike relative to a reference: the nearest one (ties go to the lower),
    /// the strictly next higher one, the nearest at or below, or exactly the reference.
    /// </summary>
    private enum SearchDirection
    {
      Closest,
      Above,
      Below,
      Equal
    }

    //sorts numbers by their distance from a given number
    private static class SortByAbs
    {
      private static double compareToNumber;
      /// <summary>
      /// Orders values by distance from the target: with target 47, [40, 45, 50] becomes [45, 50,
      /// 40]. The comparison reads the target from the static field set here. List.Sort is
      /// unstable, so strikes equally far away, such as 45 and 50 around 47.5, may come out in
      /// either order.
      /// </summary>
      public static void Sort(List<double> list, double compareToNumber_)
      {
        compareToNumber = compareToNumber_;
        list.Sort(CompareByAbs);
      }
      private static int CompareByAbs(double x, double y)
      {
        return Math.Abs(x - compareToNumber).CompareTo(Math.Abs(y - compareToNumber));
      }
    }

    /// <summary>
    /// Transforms strings such as "M3,13 L6,13 10,3 13,3", where each space-separated group is an
    /// x,y pair with an optional one-letter command in front. The output keeps that shape, so a
    /// transformed string can be transformed again.
    /// </summary>
    private static class PathHelper
    {
      class PathPoint
      {
        public char operation = ' ';
        public double x = 0;
        public double y = 0;
      }

      public static string rotate(string path)
      {
        List<PathPoint> list = splitPath(path);
        foreach (PathPoint pp in list)
        {
          pp.x = -pp.x;
          pp.y = -pp.y;
        }
        return createPath(list); ;
      }

      public static string mirrorX(string path)
      {
        List<PathPoint> list = splitPath(path);
        foreach (PathPoint pp in list)
        {
          pp.x = -pp.x;
        }
        return createPath(list);
      }

      public static string mirrorY(string path)
      {
        List<PathPoint> list = splitPath(path);
        foreach (PathPoint pp in list)
        {
          pp.y = -pp.y;
        }
        return createPath(list);
      }

      /// <summary>
      /// Each group needs a comma and a y value. A group that starts with a digit or a minus sign
      /// is a bare point; otherwise its first character is the command, so "L6,13" becomes 'L', 6
      /// and 13.
      /// </summary>
      private static List<PathPoint> splitPath(string path)
      {
        List<PathPoint> points = new List<PathPoint>();
        string[] groups = path.Split(' ');
        foreach (string group in groups)
        {
          PathPoint point = new PathPoint();
          string[] ss = group.Split(',');
          if (ss[0][0] >= '0' && ss[0][0] <= '9' || ss[0][0] == '-')
          {
            point.x = Double.Parse(ss[0]);
          }
          else
          {
            point.operation = ss[0][0];
            point.x = Double.Parse(ss[0].Substring(1, ss[0].Length - 1));
          }
          point.y = Double.Parse(ss[1]);
          points.Add(point);
        }
        return points;
      }

      private static string createPath(List<PathPoint> list)
      {
        string path = "";
        foreach (PathPoint pp in list)
        {
          if (pp.operation != ' ')
          {
            path = path + pp.operation;
          }
          path = path + pp.x.ToString() + ',' + pp.y.ToString() + ' ';
        }
        return path.Trim();
      }

    }



    /// <summary>
    /// Finds one leg. d.date shifts the expiration by that many places from startingDate in the
    /// dates list, and an offset that leaves the list gives null. If startingDate is not in the
    /// list, IndexOf gives -1, so offset 0 also gives null. The strike is then picked by sd among
    /// options of d.type on that date, and exactly one option must match the final strike, type and
    /// date.
    /// </summary>
    private StrategyItem getItem(MergedQuotes quotes, DateTime startingDate, StrikeDateTypeAmount d, double strike, SearchDirection sd)
    {
      List<double> strikes = new List<double>();

      List<DateTime> dates = QuoteExtentsions.getDateTime(quotes.options.getOptionsDates());

      int index = dates.IndexOf(startingDate);

      int dateIndex = index + d.date;

      if (dateIndex < 0 || dateIndex >= dates.Count)
      {
        return null;
      }

      DateTime dateTime = dates[dateIndex];

      strikes = quotes.options
        .selectOptionsByType(d.type)
        .selectOptionByDate(dateTime)
        .getOptionsStrikes();


      // List.BinarySearch expects ascending strikes and returns the complement of the insertion
      // index on a miss. With strikes 40, 45, 50 and target 47 it returns ~2.
      int strikeIndex = strikes.BinarySearch(strike);

      if (strikeIndex < 0 && sd == SearchDirection.Equal)
      {
        return null;
      }

      if (strikeIndex < 0)
      {
        // Converts the result to the nearest strike below. If the target lies below every strike,
        // this gives -1, and there is no lower strike.
        strikeIndex = ~strikeIndex - 1;
      }


      // A missing lower strike is far away like a missing higher one: Closest and Above take the
      // strike above, and Below yields no option.
      double sP = strikeIndex >= 0 ? strikes[strikeIndex] : -1.0E+10;
      double sN = -1.0E+10;

      // When there is no higher strike, sN keeps the far sentinel, so Above looks up the sentinel
      // rather than a listed strike, and Closest falls back to sP.
      if (strikeIndex < strikes.Count - 1)
      {
        sN = strikes[strikeIndex + 1];
      }

      double selectedStrike = -1;
      double strikeN = Math.Abs(strike - sN);
      double strikeP = Math.Abs(strike - sP);

      // With strikes 40, 45, 50 and target 47, sP is 45 and sN is 50, 2 and 3 away, so Closest and
      // Below take 45 and Above takes 50. On an exact hit sP equals the target, so Closest returns
      // the target and Above moves to the strictly next strike.
      if (sd == SearchDirection.Closest)
      {
        selectedStrike = strikeP > strikeN ? sN : sP;
      }
      else if (sd == SearchDirection.Above)
      {
        selectedStrike = sN;
      }
      else if (sd == SearchDirection.Below)
      {
        selectedStrike = sP;
      }
      else if (sd == SearchDirection.Equal)
      {
        selectedStrike = strike;
      }

      List<OptionQuote> options = quotes.options
        .selectOptionByStrike(selectedStrike)
        .selectOptionsByType(d.type)
        .selectOptionByDate(dateTime);

      if (options.Count == 1)
      {
        return new StrategyItem(options[0], d.amount);

      }
      return null;
    }

    /// <summary>
    /// Builds the active variant around firstOptionStrike. The first leg takes the Closest strike
    /// of its type. Each later leg is placed from the previous leg's actual strike: Above when its
    /// step is exactly one more, and Equal for any other difference, 0, 2 or negative alike. Each
    /// AutoStrategyTag is the leg index that updateStrategy reads. A missing leg returns null and
    /// leaves the cursor unmoved.
    /// </summary>
    public List<StrategyItem> getStrategy(MergedQuotes quotes, StrategyType strategies, DateTime startingDate, double firstOptionStrike)
    {
      if (quotes == null || quotes.options == null || quotes.stock == null)
      {
        return null;
      }

      List<StrategyItem> items = new List<StrategyItem>();

      //the first item
      StrategyItem item = getItem(quotes, startingDate, strategies[strategies.activeStrategy][0], firstOptionStrike, SearchDirection.Closest);
      
      if (item == null)
      {
        return null;
      }

      item.AutoStrategyTag = 0;
      items.Add(item);

      for (int i = 1; i < strategies[strategies.activeStrategy].Count; i++)
      {
        int strikesDiff = strategies[strategies.activeStrategy][i].strike - strategies[strategies.activeStrategy][i - 1].strike;

        SearchDirection sd = SearchDirection.Equal;
        if (strikesDiff == 1)
        {
          sd = SearchDirection.Above;
        }

        item = getItem(quotes, startingDate, strategies[strategies.activeStrategy][i], item.optionQuote.strike, sd);
        
        if (item == null)
        {
          return null;
        }
        item.AutoStrategyTag = i;

        items.Add(item);
      }
      strategies.activeStrategy++;
      return items;
    }

    /// <summary>
    /// Tries each strike listed for startingDate as the first-leg target, nearest to the stock's
    /// last price first, and returns the first complete build, or null. Every attempt uses the same
    /// variant, because failed builds leave the cursor in place.
    /// </summary>
    public List<StrategyItem> getStrategy(MergedQuotes quotes, StrategyType strategies, DateTime startingDate)
    {
      List<double> strikes = quotes.options
        .selectOptionByDate(startingDate)
        .getOptionsStrikes();

      SortByAbs.Sort(strikes, quotes.stock.last);

      foreach (double firstOptionStrike in strikes)
      {
        List<StrategyItem> its = getStrategy(quotes, strategies, startingDate, firstOptionStrike);

        if (its != null)
        {
          return its;
        }
      }
      return null;
    }

    /// <summary>
    /// Keeps only options that have a partner. An option stays when exactly two input quotes share
    /// its strike and expiration and their types differ, such as a call and a put at 50. A lone
    /// call, two calls, or three quotes at one strike and date drop it. The partners are searched
    /// in the input list, and the returned items are the Serializer.Clone results.
    /// </summary>
    public static List<OptionQuote> getPairedOptions(List<OptionQuote> quotes)
    {
      List<OptionQuote> notPaired = new List<OptionQuote>();
      List<OptionQuote> clonedQuotes = new List<OptionQuote>();
      foreach (OptionQuote quote in quotes)
      {
        clonedQuotes.Add(Serializer.Clone<OptionQuote>(quote));
      }
      foreach (OptionQuote option in clonedQuotes)
      {
        List<OptionQuote> sameStrikes = quotes
          .selectOptionByStrike(option.strike)
          .selectOptionByDate(option.expirationDate);
        if (sameStrikes.Count != 2)
        {
          notPaired.Add(option);
        }
        else if (sameStrikes[0].type == sameStrikes[1].type)
        {
          notPaired.Add(option);
        }
      }

      foreach (OptionQuote option in notPaired)
      {
        clonedQuotes.Remove(option);
      }
      return clonedQuotes;
    }
  }

  public class StrategyType : List<Strategy>
  {
    private int activeStrategy_=0;

    public string name { get; set; }
    /// <summary>
    /// Path string given to the group; separator entries made with the one-argument constructor
    /// leave it null.
    /// </summary>
    public string data { get; set; }

    /// <summary>
    /// Always reads Crisp.dpiFactor; the setter ignores whatever is assigned.
    /// </summary>
    public double separatorWidth
    {
      get
      {
        return Crisp.dpiFactor;
      }
      set
      {
      }
    }

    /// <summary>
    /// Index of the variant to use next. Any value at or past Count wraps to 0, so incrementing
    /// past the last variant returns to the first, and a group with no variants always reads 0.
    /// </summary>
    public int activeStrategy
    {
      get
      {
        return activeStrategy_;
      }
      set
      {
        activeStrategy_ = value;
        if (activeStrategy_ >= Count)
        {
          activeStrategy_ = 0;
        }
      }
    }
    
    public StrategyType(string name)
    {
      this.name = name;
    }

    public StrategyType(string name, string data)
    {
      this.name = name;
      this.data = data;
    }
  }

  

  public class Strategy : List<StrikeDateTypeAmount>
  {
    private string name;

    public Strategy(string name)
    {
      this.name = name;
    }
    
  }

  /// <summary>
  /// One leg template. strike is a relative step that is read only as its difference from the
  /// previous leg's step. date is an offset into the expiration list, counted from startingDate.
  /// amount is the signed quantity handed to the StrategyItem.
  /// </summary>
  public class StrikeDateTypeAmount
  {
    public int strike = 0;
    public int date = 0;
    public SecurityType type;
    public int amount = 0;

    /// <summary>
    /// The parameters come as type, amount, strike, date, which is not the order of the fields.
    /// </summary>
    public StrikeDateTypeAmount(SecurityType type, int amount, int strike, int date)
    {
      this.type = type;
      this.strike = strike;
      this.date = date;
      this.amount = amount;
    }
  }
}
