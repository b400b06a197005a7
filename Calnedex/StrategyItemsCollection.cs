/*
 * Holds the legs of one strategy and keeps aggregate figures in step with them. Every added item
 * is subscribed to, and any item property change or collection change recomputes the total strings
 * (Greeks, bid, ask, price) and the strategy value. The strategy value compares the cost of
 * opening the legs (initalValue) with what closing them would bring (currentValue), both adjusted
 * by commissions. Locking the strategy marks each item owned and freezes initalValue. updateItems
 * swaps in fresh quotes only when every option leg finds exactly one match, and custom
 * serialization restores the settings through the public setters.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Collections.Generic;

using NetQuotes;

namespace Calnedex
{
  [Serializable]
  public class StrategyItemsCollection : SerialableCollection<StrategyItem>,INotifyPropertyChanged, ISerializable, IEditableObject
  {

    private string updateStateRemarks_ = "";
    private string name_ = "";
    public List<StrategyItem> badItems;
    private string symbol_ = "";
    private string cultureStringName_;
    private double barValue_ = 1;
    private double barMaximum_ = 100;
    private double optionLots_;
    private double multiplier_ = 1;
    /// <summary>
    /// Double.MinValue marks a value not yet computed; valueChange and valueReturn pass the marker
    /// through.
    /// </summary>
    private double initalValue_ = Double.MinValue;
    private double currentValue_ = Double.MinValue;
    private string lastupdated_;
    private bool IsLocked_ = false;
    private UpdateState updateState_ = UpdateState.Sleep;
    private DateTime updatedDate_;
    public string savedName;

    public string name
    {
      get
      {
        return name_;
      }
      set
      {
        name_ = value;
        OnPropertyChanged("name");
      }
    }

    public string symbol
    {
      get
      {
        return symbol_;
      }
      set
      {
        symbol_ = value;
        OnPropertyChanged("symbol");
      }
    }

    public double optionLots
    {
      get { return optionLots_; }
      set
      {
        optionLots_ = value;
        OnPropertyChanged("optionLots");
        OnPropertyChanged("valueChange");
        OnPropertyChanged("valueReturn");
      }
    }

    /// <summary>
    /// Assigning Double.MinValue is ignored, so once set, the initial value cannot return to the
    /// unset marker.
    /// </summary>
    public double initalValue
    {
      get { return initalValue_; }
      set
      {
        if(value != double.MinValue)
        {
          initalValue_ = value;
          OnPropertyChanged("initalValue");
          OnPropertyChanged("valueChange");
          OnPropertyChanged("valueReturn");
        }
      }
    }

    public double currentValue
    {
      get { return currentValue_; }
      set
      {
        currentValue_ = value;
        OnPropertyChanged("currentValue");
        OnPropertyChanged("valueChange");
        OnPropertyChanged("valueReturn");
      }
    }
    
    
    public double valueChange
    {
      get { return initalValue == double.MinValue || currentValue == double.MinValue? double.MinValue : currentValue - initalValue; }
    }

    public double valueReturn
    {
      // Percent change measured against the absolute initial value. An unset initial value of
      // MinValue has an absolute value of MaxValue and returns MinValue instead of dividing.
      // Example: initial 200 and current 250 give 100*50/200 = 25; a credit strategy with initial
      // -200 and current -150 also gives 25.
      get
      {
        if(Math.Abs(initalValue) == double.MaxValue) return double.MinValue;
        return 100*valueChange / Math.Abs(initalValue);
      }
    }   

    public string lastupdated
    {
      get { return lastupdated_; }
      set
      {
        lastupdated_ = value;
        OnPropertyChanged("lastupdated");
      }
    }

    public bool IsLocked 
    {
      get { return IsLocked_; }
      set
      {
        // The flag is stored before the loop so that item change callbacks, which call
        // updateStrategyValue, already see the new state; when locking, they leave initalValue
        // alone.
        IsLocked_ = value;
        foreach(var val in this) { val.IsOwned = value; }
        OnPropertyChanged("IsLocked");
      }
    }

    /// <summary>
    /// Reads the shared commissions table; assigning only triggers a recomputation of the strategy
    /// value.
    /// </summary>
    public Commissions commissions
    {
      get
      {
        return StaticGlobals.commissions;
      }

      set
      {
        updateStrategyValue();
      }
    }

    public double barValue
    {
      get { return barValue_; }
      set
      {
        barValue_ = value;
        OnPropertyChanged("barValue");
      }
    }

    public double barMaximum
    {
      get { return barMaximum_; }
      set
      {
        barMaximum_ = value;
        OnPropertyChanged("barMaximum");
      }
    }

    public UpdateState updateState
    {
      get { return updateState_; }
      set
      {
        updateState_ = value;        
        OnPropertyChanged("updateState");
      }
    }

    public string updateStateRemarks
    {
      get { return updateStateRemarks_; }
      set
      {
        updateStateRemarks_ = value;
        OnPropertyChanged("updateStateRemarks");
      }
    }

    public Quote stockQuote { get; set; }

    public DateTime updatedDate
    {
      get { return updatedDate_;}
      set
      {
        updatedDate_ = value;
        // The text is derived once against the current clock and is not refreshed later. Under a
        // day it reads as HH:MM:SS, so 3 h 5 min 9 s gives "03:05:09 ago".
        var t = DateTime.Now - updatedDate;
        var days = t.Days;
        if(days > 0)
        {
          if(days == 1) this.lastupdated = "a days ago";
          else this.lastupdated = days + " days ago";
          
        }
        else
        {
          this.lastupdated = t.Hours.ToString("D2") + ":" + t.Minutes.ToString("D2") + ":" + t.Seconds.ToString("D2") + " ago";
        }
      }
    }

    public enum UpdateState
    {
      Sleep,
      InProgess,
      Ok,
      Bad
    }


    public double multiplier
    {
      get { return multiplier_; }
      set
      {
        multiplier_ = value;
        // Each item's multiplier setter rebuilds its strings and fires its notifications, which in
        // turn recompute the totals here.
        foreach(StrategyItem i in this) i.multiplier = multiplier_;
        OnPropertyChanged("multiplier");
      }
    }

    /// <summary>
    /// Returns the server name shared by all items, or an empty string when there are no items or
    /// their names differ.
    /// </summary>
    public String serverName
    {
      get
      {
        String ret = "";
        if(this.Count > 0)
        {
          ret = this[0].quote.serverName;
          foreach(StrategyItem i in this)
          {
            if(ret != i.quote.serverName) return "";
          }
        }
        return ret;
      }
    }

    public string cultureStringName
    {
      get { return cultureStringName_; }
      set
      {
        cultureStringName_ = value;
        OnPropertyChanged("cultureStringName");
        updateStrategyValue();
      }
    }

    public StrategyItemsCollection()
    {
    }

    /// <summary>
    /// Unlocking clears the owned flag on each item, then recomputing takes initalValue again from
    /// current opening prices.
    /// </summary>
    public void OpenStrategy()
    {
      IsLocked = false;
      updateStrategyValue();
      OnPropertyChanged("initalValue");
    }

    /// <summary>
    /// The value is recomputed while still unlocked, so initalValue captures the opening cost;
    /// locking afterwards freezes it and marks the items owned.
    /// </summary>
    public void CloseStrategy()
    {
      updateStrategyValue();
      IsLocked = true;
    }


    /// <summary>
    /// Sums closing values into currentValue and opening costs into initalValue over all items,
    /// whatever each item's own flag. Commissions are subtracted from the first and added to the
    /// second. Example: one long call with amount 1, bid 1.00, ask 1.20, lots 100 and commission 5
    /// gives initial 120+5 = 125 and current 100-5 = 95, so valueChange is -30 and valueReturn is
    /// -24.
    /// </summary>
    public void updateStrategyValue()
    {

      double aInitialValue = 0;
      double cCurrentValue = 0;

      foreach(StrategyItem i in this)
      {
        cCurrentValue += i.itemPriceOwned;
        aInitialValue += i.itemPriceNotOwned;
      }

      double costs = 0;
      if(commissions!= null) costs = commissions.getCommission(this);

      currentValue = cCurrentValue - costs;
      if(!IsLocked) initalValue = aInitialValue + costs;
    }

    private void undoAllOwned()
    {
      foreach(StrategyItem i in this) { i.undoOwned(); }
    }

    public List<StrategyItem> updateItems(MergedQuotes quotes)
    {
      // return list of StrategyItems where the quotes couldnt be updated

      var itemsNotUpdated = new List<StrategyItem>();

      // Each option leg is matched to the incoming quotes by strike, expiration date and type, and
      // stock legs map to the stock quote. Quotes are applied only when every option leg matched,
      // so old and new prices are never mixed; otherwise no item changes.
      var itemsForQuotesUpdate = new Dictionary<StrategyItem, Quote>();

      foreach(var i in this)
      {
        if(i.IsOption)
        {
          var f = quotes.options.selectOptionByStrike(i.optionQuote.strike).selectOptionByDate(i.optionQuote.expirationDate).selectOptionsByType(i.optionQuote.type);

          // Zero matches and several matches both count as a failure.
          if(f.Count == 1) 
          {
            itemsForQuotesUpdate.Add(i, f[0]);
          }
          else
          {
            itemsNotUpdated.Add(i);
          }
        }
        else
        {
          itemsForQuotesUpdate.Add(i, quotes.stock);
        }
      }

      if(itemsNotUpdated.Count == 0)
      {
        foreach(var i in this)
        { 
          Quote q;
          // Each quote assignment fires item notifications, so totals are recomputed once per leg
          // before the final value update.
          if(itemsForQuotesUpdate.TryGetValue(i, out q)) i.quote = q;
        }
        updateStrategyValue();
      }

      //else the strategyview will have to update the items and then reexecute updateitems again
      return itemsNotUpdated;
    }

    #region visible

    public string TotalDelta
    {
      get { return TotalDelta_; }
      set
      {
        TotalDelta_ = value;
        OnPropertyChanged("TotalDelta");
      }
    }


    public string TotalGamma
    {
      get { return TotalGamma_; }
      set
      {
        TotalGamma_ = value;
        OnPropertyChanged("TotalGamma");
      }
    }

    public string TotalVega
    {
      get { return TotalVega_; }
      set
      {
        TotalVega_ = value;
        OnPropertyChanged("TotalVega");
      }
    }

    public string TotalTheta
    {
      get { return TotalTheta_; }
      set
      {
        TotalTheta_ = value;
        OnPropertyChanged("TotalTheta");
      }
    }

    public string TotalBid
    {
      get { return TotalBid_; }
      set
      {
        TotalBid_ = value;
        OnPropertyChanged("TotalBid");
      }
    }

    public string TotalAsk
    {
      get { return TotalAsk_; }
      set
      {
        TotalAsk_ = value;
        OnPropertyChanged("TotalAsk");
      }
    }

    public string TotalPrice
    {
      get { return TotalPrice_; }
      set
      {
        TotalPrice_ = value;
        OnPropertyChanged("TotalPrice");
      }
    }
    #endregion

    #region serializers
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {

        #region detach/attach handlers to change events

        // A Reset notification carries no OldItems, so the handlers of cleared items could not be
        // detached here; such notifications throw instead.
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            throw new Exception();
        }

        //need to know when a business object changes

        if (e.NewItems != null)
        {
            foreach (StrategyItem item in e.NewItems)
            {
                item.PropertyChanged += OnStrategyItemChanged;
            }
        }

        if (e.OldItems != null)
        {
            foreach (StrategyItem item in e.OldItems)
            {
                item.PropertyChanged -= OnStrategyItemChanged;
            }
        }

        #endregion

        // Totals and value are recomputed before the base raises CollectionChanged, so listeners
        // see figures that already include the change.
        updateTotals();
        updateStrategyValue();

        base.OnCollectionChanged(e);
    }

    /// <summary>
    /// Scratch accumulators for updateTotals, reset at the start of each run.
    /// </summary>
    double delta = 0;
    double gamma = 0;
    double vega = 0;
    double theta = 0;

    double bid = 0;
    double ask = 0;
    double price = 0;

    string TotalDelta_;
    string TotalGamma_;
    string TotalVega_;
    string TotalTheta_;
    string TotalBid_;
    string TotalAsk_;
    string TotalPrice_;

    void OnStrategyItemChanged(object sender, PropertyChangedEventArgs e)
    {
        updateTotals();
        updateStrategyValue();
    }

    /// <summary>
    /// Greeks are summed as the per-contract value times the amount, while option bid and ask are
    /// also scaled by the lot size. Example: calls with amounts 2 and -1 and deltas 0.5 and 0.3
    /// give a total delta of 2*0.5 - 0.3 = 0.70.
    /// </summary>
    void updateTotals()
    {
        delta = gamma = vega = theta = 0;
        ask = bid = price = 0;

        foreach(StrategyItem i in this)
        {
            if(i.IsOption)
            {
                delta += i.optionQuote.delta * i.amount;
                gamma += i.optionQuote.gamma * i.amount;
                vega += i.optionQuote.vega * i.amount;
                theta += i.optionQuote.theta * i.amount;
                ask += i.quote.ask * i.amount * i.optionQuote.optionLots;
                bid += i.quote.bid * i.amount * i.optionQuote.optionLots;
            }
            else
            {
                ask += i.quote.ask * i.amount;
                bid += i.quote.bid * i.amount;
            }
            // Adds each item's itemPrice, which depends on that item's owned flag.
            price += i.itemPrice;
        }


        TotalDelta = delta.ToString("f2");
        TotalGamma = gamma.ToString("f2");
        TotalVega = vega.ToString("f2");
        TotalTheta = theta.ToString("f2");
        TotalAsk = ask.ToString("f2");
        TotalBid = bid.ToString("f2");
        TotalPrice = price.ToString("f2");
    }
    #endregion

    #region iserialize

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("name", name);
      info.AddValue("symbol", symbol);
      info.AddValue("optionLots", optionLots);
      info.AddValue("multiplier", multiplier);
      info.AddValue("stockQuote", stockQuote);
      info.AddValue("updatedDate", updatedDate);
      info.AddValue("initalValue", initalValue);
      info.AddValue("currentValue", currentValue);
      info.AddValue("IsLocked", IsLocked);
      info.AddValue("cultureStringName", cultureStringName);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Settings are restored after the base constructor runs, so the multiplier and IsLocked
    /// setters reach any items it restored. IsLocked is set before cultureStringName, whose setter
    /// recomputes the value, so a locked strategy keeps its saved initalValue.
    /// </summary>
    public StrategyItemsCollection(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      name = info.GetString("name");
      symbol = info.GetString("symbol");
      optionLots = info.GetDouble("optionLots");
      multiplier = info.GetDouble("multiplier");
      stockQuote = (Quote)info.GetValue("stockQuote", typeof(Quote));
      updatedDate = info.GetDateTime("updatedDate");
      initalValue = info.GetDouble("initalValue");
      currentValue = info.GetDouble("currentValue");
      IsLocked = info.GetBoolean("IsLocked");
      cultureStringName = info.GetString("cultureStringName");
      updateStrategyValue();
    }
    #endregion

    #region INotifyPropertyChanged Member
    /// <summary>
    /// Subscribers are kept out of serialization.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    void OnPropertyChanged(string property)
    {
      if(PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property));
    }
    #endregion


    #region IEditableObject
    /// <summary>
    /// Only the name takes part in editing: CancelEdit restores the name saved here, and EndEdit
    /// keeps the current one.
    /// </summary>
    public void BeginEdit()
    {
        savedName = name;
    }

    public void CancelEdit()
    {
        name = savedName;
    }

    public void EndEdit()
    {
    }

    #endregion
  }
}
