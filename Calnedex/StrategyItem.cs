/*
 * Wraps one quote with a signed position size and a multiplier, and turns them into prices and
 * display strings for a strategy grid. Setting the quote, the multiplier or the owned flag runs
 * OnAllQuoteRelatedPropertiesChange. That method rebuilds the cached bid, ask, price and option
 * Greek strings, then raises PropertyChanged for each of them, so bindings and the owning
 * collection refresh together. Prices depend on the owned flag: opening a long buys at the ask and
 * closing it sells at the bid, and short amounts take the other side. Custom serialization stores
 * only the quote, the raw amount, the multiplier and the owned flag.
 */
using System;
using System.ComponentModel;
using System.Windows;
using NetQuotes;
using ControlsExtensions;
using System.Windows.Controls;
using System.Timers;
using System.Runtime.Serialization;

namespace Calnedex
{
    [Serializable]
    public class StrategyItem : INotifyPropertyChanged, ISerializable
    {

        private Quote quote_;
        private double amount_;
        private bool IsSelected_ = false;
        private bool IsOwned_ = false;
        /// <summary>
        /// Holds the owned flag as it was before the last IsOwned assignment, so undoOwned can step
        /// back; only one level is kept.
        /// </summary>
        private bool IsOwnedbackup = false;
        private string strike_;
        private string bid_;
        private string ask_;
        private string price_;
        private string days_;
        private string expdate_;
        private string volatility_;
        private string delta_;
        private string gamma_;
        private string vega_;
        private string theta_;
        private string symbol_;
        private double multiplier_ = 1;

        public bool IsSelected
        {
            get { return IsSelected_; }
            set
            {
                bool changed = IsSelected_ != value;
                IsSelected_ = value;
                if(changed) OnPropertyChanged("IsSelected");
            }
        }

        public bool IsOption {
          get {
            return (quote.type == SecurityType.Call || quote.type == SecurityType.Put);
          }
        }

        public bool IsOwned {
          get { return IsOwned_; }
          set
          {
            // The backup is taken on every assignment, even an unchanged one, so assigning the
            // same value twice makes undoOwned a no-op.
            IsOwnedbackup = IsOwned_;
            IsOwned_ = value;
            OnPropertyChanged("IsOwned");
            OnAllQuoteRelatedPropertiesChange();
          }
        }

        public object AutoStrategyTag { get; set; }

        public double itemPrice
        {
            get
            {
                double ret = IsOwned ? itemPriceOwned
                                     : itemPriceNotOwned;

                return ret;
            }
        }

        /// <summary>
        /// Cost of opening the position: a buy (positive amount) pays the ask, and a sale uses the
        /// bid. For example, amount 2 at ask 1.50 with optionLots 100 gives 1.50*2*100 = 300, and
        /// amount -2 at bid 1.40 gives -280. The amount already includes the multiplier.
        /// </summary>
        public double itemPriceNotOwned
        {
            get
            {
                double q;
                q = amount > 0 ? quote.ask
                               : quote.bid;

                // Only calls and puts are scaled by the contract lot size; other securities count
                // one unit each.
                double multi = IsOption? quote.optionLots: 1;

                return q * amount * multi;
            }
        }


        /// <summary>
        /// Value of closing the position, the mirror of itemPriceNotOwned: a long is sold at the
        /// bid and a short is bought back at the ask.
        /// </summary>
        public double itemPriceOwned
        {
            get
            {
              double q;
              q = amount > 0 ? quote.bid
                             : quote.ask;

              double multi = IsOption? quote.optionLots: 1;

              return q * amount * multi;
            }
        }

        public string position
        {
            get
            {
              if(IsOwned) return "ToClose";
              else return "ToOpen";
            }
        }


        /// <summary>
        /// Null when the quote is not an OptionQuote.
        /// </summary>
        public OptionQuote optionQuote
        {
            get { return quote as OptionQuote; }
        }


        public string price
        {
            get { return price_; }
            set { price_ = value; }
        }


        public string bid
        {
            get { return bid_ ; }
            set { bid_ = value; }
        }


        public string ask
        {
            get { return ask_; }
            set { ask_ = value; }
        }

        public SecurityType type
        {
            get { return quote_.type; }
            set {  }
        }


        public string strike
        {
            get { return strike_; }
            set { strike_ = value; }
        }

        public string expdate
        {
            get { return expdate_; }
            set { expdate_ = value; }
        }

        public string days
        {
            get { return days_; }
            set { days_ = value; }
        }

        public string volatility
        {
            get { return volatility_; }
            set { volatility_ = value; }
        }


        public string delta
        {
            get { return delta_; }
            set { delta_ = value; }
        }

        public string gamma
        {
            get { return gamma_; }
            set { gamma_ = value; }
        }

        public string vega
        {
            get { return vega_; }
            set { vega_ = value; }
        }

        public string theta
        {
            get { return theta_; }
            set { theta_ = value; }
        }

        public string symbol
        {
            get { return symbol_; }
            set { symbol_ = value; }
        }

        public Quote quote
        {
            get { return quote_; }
            set
            {
                quote_ = value;
                OnAllQuoteRelatedPropertiesChange();
            }
        }

        /// <summary>
        /// Reads the raw amount times the multiplier; setting stores the raw value, so setting 2
        /// with multiplier 3 reads back 6. Setting raises only the amount notification and does not
        /// rebuild the cached price strings.
        /// </summary>
        public double amount
        {
            get { return amount_*multiplier_; }
            set
            {
                 amount_ = value;
                 OnPropertyChanged("amount");
            }
        }

        /// <summary>
        /// Raw amount before the multiplier; Copy and serialization use it so the multiplier is not
        /// applied twice.
        /// </summary>
        public double amountSingle
        {
            get { return amount_; }
        }

        public double multiplier
        {
            get { return multiplier_; }
            set
            {
              multiplier_ = value;
              OnPropertyChanged("amount");
              OnAllQuoteRelatedPropertiesChange();
            }
        }

        public SecurityType securityType
        {
            get { return quote.type; }
        }

        public DateTime originalDate {get;set;}

        /// <summary>
        /// The amount is set before the quote because the quote setter's refresh reads amount
        /// through itemPrice.
        /// </summary>
        public StrategyItem(Quote quote, int amount)
        {
            this.amount = amount;
            this.quote = quote;
        }

        /// <summary>
        /// The multiplier setter rebuilds strings that dereference the quote, so the quote must be
        /// assigned first.
        /// </summary>
        public StrategyItem(Quote quote, double amount, double multiplier)
        {
            this.amount = amount ;
            this.quote = quote;
            this.multiplier = multiplier;
        }

        /// <summary>
        /// The copy shares the same Quote instance; with a raw amount of 2 and multiplier 3 it gets
        /// 2 and 3, not 6 and 3.
        /// </summary>
        public StrategyItem Copy()
        {
            return new StrategyItem(quote, amountSingle, multiplier);
        }

        /// <summary>
        /// Throws NullReferenceException if the quote is not an OptionQuote.
        /// </summary>
        public void saveOptionDate()
        {
          originalDate = optionQuote.expirationDate;
        }

        /// <summary>
        /// This assignment itself overwrites the backup, so two calls in a row toggle between the
        /// two values.
        /// </summary>
        public void undoOwned()
        {
          IsOwned = IsOwnedbackup;
        }

        /// <summary>
        /// Requires a non-null quote. Bid and ask are shown per unit times the multiplier, while
        /// price uses the full itemPrice, which includes amount and lots.
        /// </summary>
        private void OnAllQuoteRelatedPropertiesChange()
        {

          bid = (multiplier * quote.bid).ToString("f2");
          ask = (multiplier * quote.ask).ToString("f2");
          price = itemPrice.ToString("f2") + "    ";

          OptionQuote o;

          // Greeks show the sign of the amount times the multiplier times the per-contract value,
          // so size beyond the sign is not reflected: amount -3, multiplier 1 and delta 0.40 give
          // -0.40. For non-option quotes the option strings keep their previous values.
          if(quote.isOption)
          {
            o = (OptionQuote)quote;
            delta = (Math.Sign(amount) * multiplier * o.delta).ToString("f2");
            strike = o.strike.ToString();
            days = o.daysToExpire.ToString();
            expdate = o.expirationDate.ToShortDateString();
            volatility = o.impliedVolatility.ToString("f1");
            delta = (Math.Sign(amount) * multiplier * o.delta).ToString("f2");
            gamma = (Math.Sign(amount) * multiplier * o.gamma).ToString("f2");
            vega = (Math.Sign(amount) * multiplier * o.vega).ToString("f2");
            theta = (Math.Sign(amount) * multiplier * o.theta).ToString("f2");
          }

          symbol = quote.readableSymbol;

          OnPropertyChanged("quote");
          OnPropertyChanged("price");
          OnPropertyChanged("bid");
          OnPropertyChanged("ask");
          OnPropertyChanged("type");
          OnPropertyChanged("strike");
          OnPropertyChanged("days");
          OnPropertyChanged("expdate");
          OnPropertyChanged("volatility");
          OnPropertyChanged("delta");
          OnPropertyChanged("gamma");
          OnPropertyChanged("vega");
          OnPropertyChanged("theta");
          OnPropertyChanged("symbol");
          OnPropertyChanged("position");
        }

        #region ISerializable Members

        /// <summary>
        /// Restoring goes through the public setters, each of which rebuilds the strings. The quote
        /// comes first because the multiplier and IsOwned setters need it. IsOwned comes last,
        /// which leaves the backup false.
        /// </summary>
        public StrategyItem (SerializationInfo info, StreamingContext ctxt)
        {
          quote = (Quote)info.GetValue("quote", typeof(Quote));
          amount = info.GetDouble("amount");
          multiplier = info.GetDouble("multiplier");
          IsOwned = (bool)info.GetValue("IsOwned", typeof(bool));
        }

        /// <summary>
        /// amountSingle is stored rather than amount, so reloading through the amount setter does
        /// not multiply twice.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
          info.AddValue("quote", quote);
          info.AddValue("amount", amountSingle);
          info.AddValue("multiplier", multiplier);
          info.AddValue("IsOwned", IsOwned);
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

    }
}
