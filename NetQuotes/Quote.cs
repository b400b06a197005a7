/*
 * Holds the quote records for stocks and options, and list helpers that take apart an option
 * chain. Quote and OptionQuote write and read their fields through ISerializable under fixed
 * string keys. OptionQuote adds its own keys and hands the shared ones to Quote, so the key names
 * in each GetObjectData must match those read in the matching constructor. The extension methods
 * filter a List<OptionQuote> by strike, expiration date or type, collect distinct strikes or
 * dates, and order results with the private comparers at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;

namespace NetQuotes
{
    /// <summary>
    /// Members take the default values Call=0, Put=1, Stock=2. Those integers are what gets
    /// serialized under "type", so reordering members changes how stored data reads back.
    /// </summary>
    public enum SecurityType { Call, Put, Stock};

    [Serializable]
    public class Quote : ISerializable
    {
        //gui helper wrapper
        public SecurityType type;

        //stuff from server
        public string serverName;
        public string symbol;
        public string readableSymbol;
        public double bid; public double ask;
        public double last; public double open;
        public double close; public double change;
        public double low; public double high;
        public double volume;
        public double optionLots;
        public double theoreticalValue;
        public int bidSize; public int askSize;
        public string cultureString;

        /// <summary>
        /// True for Call or Put and false for Stock. getOptionsDates relies on it to skip entries
        /// that are not options.
        /// </summary>
        public bool isOption
        {
            get{ return type == SecurityType.Call || type == SecurityType.Put; }
        }

        public Quote()
            : base()
        {

        }

        /// <summary>
        /// Deserialization constructor, the read side of GetObjectData below. SerializationInfo
        /// getters throw SerializationException when a key is absent, so every key read here must
        /// have been written.
        /// </summary>
        public Quote(SerializationInfo info, StreamingContext ctxt)
            : base()
        {
            serverName = info.GetString("serverName");
            // The stored int is cast back without a range check, so an unknown number becomes an
            // unnamed SecurityType value.
            type = (SecurityType)info.GetInt32("type");
            symbol = info.GetString("symbol");
            readableSymbol = info.GetString("readableSymbol");
            bid = info.GetDouble("bid"); ask = info.GetDouble("ask");
            last = info.GetDouble("last"); open = info.GetDouble("open");
            close = info.GetDouble("close"); change = info.GetDouble("change");
            low = info.GetDouble("low"); high = info.GetDouble("high");
            volume = info.GetDouble("volume");
            optionLots = info.GetDouble("optionLots");
            cultureString = info.GetString("cultureString");
        }

        /// <summary>
        /// Virtual so OptionQuote can add its own keys and then call this for the shared ones. Each
        /// key may be added only once per SerializationInfo.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("serverName", serverName);
            info.AddValue("type", (int)type);
            info.AddValue("symbol", symbol);
            info.AddValue("readableSymbol", readableSymbol);
            info.AddValue("bid", bid); info.AddValue("ask", ask);
            info.AddValue("last", last); info.AddValue("open", open);
            info.AddValue("close", close); info.AddValue("change", change);
            info.AddValue("low", low); info.AddValue("high", high);
            info.AddValue("volume", volume);
            info.AddValue("optionLots", optionLots);
            info.AddValue("cultureString", cultureString);
        }
    }

    [Serializable]
    public class OptionQuote : Quote, ISerializable
    {
        public string underlyingSymbol;
        public double strike;

        public int daysToExpire;
        public DateTime expirationDate;

        //NMS open interest
        public int openInterest;

        //other data needed for BS calculations
        public double impliedVolatility=double.NaN;
        /// <summary>
        /// Greeks and model inputs start as NaN rather than 0. A value never set can then be told
        /// apart from a computed zero with double.IsNaN, since NaN is not equal even to itself.
        /// </summary>
        public double delta=double.NaN; public double gamma=double.NaN;
        public double vega=double.NaN; public double theta=double.NaN;
        public double rho=double.NaN;
        public double time=double.NaN; public double interestRate=double.NaN;
        public double dividendRate=double.NaN;

        public OptionQuote()
            : base()
        {

        }

        /// <summary>
        /// The base constructor runs first and reads the shared Quote keys. This body then reads
        /// the option-only keys that the override below writes.
        /// </summary>
        public OptionQuote(SerializationInfo info, StreamingContext ctxt)
            : base(info, ctxt)
        {
            underlyingSymbol = info.GetString("underlyingSymbol");
            strike = info.GetDouble("strike");
            daysToExpire = info.GetInt32("daysToExpire");
            expirationDate = info.GetDateTime("expirationDate");
            openInterest = info.GetInt32("openInterest");

            impliedVolatility = info.GetDouble("impliedVolatility");
            delta = info.GetDouble("delta");
            gamma = info.GetDouble("gamma");
            vega = info.GetDouble("vega");
            theta = info.GetDouble("theta");
            rho = info.GetDouble("rho");
            time = info.GetDouble("time");
            interestRate = info.GetDouble("interestRate");
            dividendRate = info.GetDouble("dividendRate");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("underlyingSymbol", underlyingSymbol);
            info.AddValue("strike", strike);
            info.AddValue("daysToExpire", daysToExpire);
            info.AddValue("expirationDate", expirationDate);
            info.AddValue("openInterest", openInterest);

            info.AddValue("impliedVolatility", impliedVolatility);
            info.AddValue("delta", delta);
            info.AddValue("gamma", gamma);
            info.AddValue("vega", vega);
            info.AddValue("theta", theta);
            info.AddValue("rho", rho);
            info.AddValue("time", time);
            info.AddValue("interestRate", interestRate);
            info.AddValue("dividendRate", dividendRate);

            // Adds the Quote keys to the same info after the option keys. The two key sets share
            // no names, so no AddValue here throws for a duplicate.
            base.GetObjectData(info, ctxt);
        }
    }

    //option chain selector extensions
    public static class QuoteExtentsions
    {
        //get option strikes
        public static List<double> getOptionsStrikes(this List<OptionQuote> input)
        {
            // Collects each distinct strike once, using exact double equality, and then sorts
            // ascending. For strikes 50, 45, 50 the result is [45, 50]. Contains is a linear scan,
            // so the cost grows with the square of the chain size.
            List<double> result = new List<double>();

            foreach (OptionQuote oq in input)
            {
                if (!result.Contains(oq.strike))
                {
                    result.Add(oq.strike);
                }
            }

            result.Sort();
            return result;
        }

        //gets option strikes from a list of allowed strikes
        public static List<double> getOptionsStrikes(this List<OptionQuote> input, List<double> allowedStrikes)
        {
            // Keeps strikes that appear in allowedStrikes, with no repeats. Unlike the overload
            // above, this one never sorts: results follow first appearance in input. Input strikes
            // 55, 50 with allowed [50, 55] give [55, 50].
            List<double> result = new List<double>();

            foreach (OptionQuote oq in input)
            {
                if (allowedStrikes.Contains(oq.strike) && !result.Contains(oq.strike))
                {
                    result.Add(oq.strike);
                }
            }

            return result;
        }

        //option by strike
        public static List<OptionQuote> selectOptionByStrike(this List<OptionQuote> input, double strike)
        {
            List<OptionQuote> result = new List<OptionQuote>();

            foreach (OptionQuote oq in input)
            {
                // Exact double comparison, so a strike like 22.5 must match bit for bit.
                if (oq.strike == strike)
                {
                    result.Add(oq);
                }
            }

            // List.Sort is not stable, so options sharing one expiration date may come out in any
            // order relative to each other.
            result.Sort(SortOptionDate);

            return result;
        }

        //option by date
        public static List<OptionQuote> selectOptionByDate(this List<OptionQuote> input, DateTime date)
        {
            List<OptionQuote> result = new List<OptionQuote>();

            foreach (OptionQuote oq in input)
            {
                // DateTime equality compares only ticks, so the time of day must match too, and
                // Kind is ignored.
                if (oq.expirationDate == date)
                {
                    result.Add(oq);
                }
            }

            result.Sort(SortOptionStrike);

            return result;
        }

        /// <summary>
        /// Returns every entry whose type equals the argument, sorted by strike. Passing Stock
        /// returns only entries marked Stock.
        /// </summary>
        public static List<OptionQuote> selectOptionsByType(this List<OptionQuote> input, SecurityType type)
        {
            List<OptionQuote> result = new List<OptionQuote>();

            foreach (OptionQuote oq in input)
            {
                if (oq.type == type)
                {
                    result.Add(oq);
                }
            }

            result.Sort(SortOptionStrike);

            return result;
        }

        /// <summary>
        /// Builds one (expirationDate, daysToExpire) pair per distinct date among option entries.
        /// If two options share a date but disagree on daysToExpire, the first one seen wins. For
        /// dates D2, D1, D2 the result is [(D1, …), (D2, first D2 days)].
        /// </summary>
        public static List<KeyValuePair<DateTime, int>> getOptionsDates(this List<OptionQuote> input)
        {
            List<KeyValuePair<DateTime, int>> result = new List<KeyValuePair<DateTime, int>>();

            foreach (OptionQuote oq in input)
            {
                if (oq.isOption)
                {
                    bool found = false;

                    foreach (KeyValuePair<DateTime, int> date in result)
                    {
                        if (oq.expirationDate == date.Key)
                        {
                            found=true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        result.Add(new KeyValuePair<DateTime, int>(oq.expirationDate, oq.daysToExpire));
                    }
                }
            }

            // Sorted by date only; the day count plays no part in the order.
            result.Sort(SortExpirationDate);

            return result;
        }

        /// <summary>
        /// Drops the day counts and keeps the input order, so the output of getOptionsDates stays
        /// in ascending date order.
        /// </summary>
        public static List<DateTime> getDateTime(this List<KeyValuePair<DateTime, int>> dates)
        {
            List<DateTime> result = new List<DateTime>();

            foreach (KeyValuePair<DateTime, int> date in dates)
            {
                result.Add(date.Key);
            }

            return result;
        }

        private static int SortOptionStrike(OptionQuote q1, OptionQuote q2)
        {
            // double.CompareTo orders NaN before every number, so any NaN strike sorts first
            // rather than breaking the sort.
            return q1.strike.CompareTo(q2.strike);
        }

        private static int SortOptionDate(OptionQuote q1, OptionQuote q2)
        {
            return q1.expirationDate.CompareTo(q2.expirationDate);
        }

        private static int SortExpirationDate(KeyValuePair<DateTime, int> d1, KeyValuePair<DateTime, int> d2)
        {
            return d1.Key.CompareTo(d2.Key);
        }
    }
}
