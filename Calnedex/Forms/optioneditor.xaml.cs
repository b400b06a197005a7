/*
 * Provides a popup editor that lets the user pick an expiration date and a size for one strategy
 * position, changing that position's quote or amount when a check box is clicked. Setting si
 * builds the date list (only for option positions) and the amount list, and marks the entry that
 * matches the position's current value. The click handlers change si and then rerun the matching
 * update method, which moves the selection flags. SelectNotify raises PropertyChanged for
 * isSelected so that bound check boxes follow those flags.
 */
namespace Calnedex.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using NetQuotes;
    using GeneralHelpers;

    /// <summary>
    /// Interaction logic for OptionEditor.xaml
    /// </summary>
    public partial class OptionEditor : Form
    {
        /// <summary>
        /// Backing field for si; while it is null, the editor has built no lists.
        /// </summary>
        private StrategyItem si_ = null;
        public List<DatesItems> dates
        {
            get { return dates_; }
            set
            {
                dates_ = value;
                // Each set rebinds ItemsSource to this property, so the control shows the new list
                // even though dates raises no change notification; amount gets the same effect by
                // assigning ItemsSource directly.
                Binding myBinding = new Binding("dates");
                myBinding.Source = this;
                DatesItemsControl.SetBinding(ItemsControl.ItemsSourceProperty, myBinding);
            }
        }
        public List<AmountItems> amount
        {
            get { return amount_; }
            set
            {
                amount_ = value;
                AmountsItemsControl.ItemsSource = amount_;
            }
        }
        public List<OptionQuote> options { get; set; }
        public StrategyItem si
        {
            get { return si_; }
            set
            {
                si_ = value;
                if (si != null)
                {
                    if (si.IsOption) //option
                    {
                        // The options are narrowed to the position's strike and type, and their
                        // expiration dates are then collected, so every date offered belongs to a
                        // contract with the same strike and type.
                        List<KeyValuePair<DateTime, int>> optionDates = options.selectOptionByStrike(si.optionQuote.strike).selectOptionsByType(si.type).getOptionsDates();
                        List<DatesItems> ditems = new List<DatesItems>();
                        for (int i = 0; i < optionDates.Count; i++)
                        {
                            // Only the date equal to the current expiration is marked; if no date
                            // matches, nothing is selected.
                            if (optionDates[i].Key != si.optionQuote.expirationDate)
                            {
                                ditems.Add(new DatesItems() { date = optionDates[i], isSelected = false });
                            }
                            else
                            {
                                ditems.Add(new DatesItems() { date = optionDates[i], isSelected = true });
                            }
                        }
                        dates = ditems;
                    }
                    //amounts
                    //make from 1-10
                    // make from 1-10 * lotsize

                    List<AmountItems> aitems = new List<AmountItems>();
                    // Option positions offer sizes 1 to 10; other positions offer ten multiples of
                    // optionLots, for example 100, 200, up to 1000 when optionLots is 100.
                    int multiplier = 1;
                    if (!si.IsOption)
                        multiplier =(int) si.quote.optionLots;
                    for (int i = multiplier; i <= 10*multiplier; i += multiplier)
                    {
                        // The comparison uses Math.Abs because the sign of amountSingle gives the
                        // direction, not the size. A current size that is not one of the ten steps
                        // leaves nothing selected.
                        if (i != Math.Abs(si.amountSingle))
                        {
                            aitems.Add(new AmountItems() { amount = i, isSelected = false });
                        }
                        else
                        {
                            aitems.Add(new AmountItems() { amount = i, isSelected = true });
                        }
                    }
                    amount = aitems;
                }
            }
        }
        private List<DatesItems> dates_;
        private List<AmountItems> amount_;

        public OptionEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns true when the pointer is over the "myHeader" element of either list, but returns
        /// false as soon as either template lacks that element, even if the other one is hit.
        /// </summary>
        public override bool IsMouseOverHeader()
        {
            FrameworkElement frame = (FrameworkElement)DatesItemsControl.Template.FindName("myHeader", DatesItemsControl);
            if (frame == null)
                return false;
            object hit = frame.InputHitTest(Mouse.GetPosition(frame));
            FrameworkElement frame2 = (FrameworkElement)AmountsItemsControl.Template.FindName("myHeader", AmountsItemsControl);
            if (frame2 == null)
                return false;
            object hit2 = frame2.InputHitTest(Mouse.GetPosition(frame2));
            return hit != null || hit2 != null;
        }

        private void CheckBoxDates_Click(object sender, RoutedEventArgs e)
        {
            CheckBox me = sender as CheckBox;
            // Content is a TextBlock whose text the "{0:d} ({1})" format produces, e.g. a short
            // date then " (42)", in the culture of the box's Language (not CurrentCulture), so the
            // date is parsed back in that culture. Splitting on spaces needs a short date format
            // with no space in it.
            string dd = ((TextBlock)me.Content).Text;
            string[] strA = dd.Split(' ');
            DateTime dt = DateTime.Parse(strA[0], me.Language.GetEquivalentCulture());
            //dates have the same strike
            List<OptionQuote> matches = options.selectOptionByStrike(si.optionQuote.strike).selectOptionsByType(si.optionQuote.type).selectOptionByDate(dt);
            // The quote is replaced only on a single match; with zero or several matches it stays
            // the same, and updateDateSelection then marks the old date again.
            if (matches.Count == 1)
            {
                si.quote = matches[0];
            }

            updateDateSelection();
        }

        private void CheckBoxAmount_Click(object sender, RoutedEventArgs e)
        {
            CheckBox me = sender as CheckBox;
            // Content holds the int size. The new amount keeps the sign of amountSingle, so -3
            // followed by a click on 5 gives -5, and an amountSingle of 0 gives 0.
            int val = (int)me.Content;
            si.amount = val * Math.Sign(si.amountSingle);
            updateAmountSelection();
        }

        /// <summary>
        /// Sets every flag again from si, which clears the state a click toggled whenever si did
        /// not actually change.
        /// </summary>
        private void updateDateSelection()
        {
            foreach (DatesItems di in dates)
            {
                if (di.date.Key == si.optionQuote.expirationDate)
                {
                    di.isSelected = true;
                }
                else
                {
                    di.isSelected = false;
                }
            }
        }

        private void updateAmountSelection()
        {
            foreach (AmountItems ai in amount)
            {
                if (ai.amount == Math.Abs(si.amountSingle))
                {
                    ai.isSelected = true;
                }
                else
                {
                    ai.isSelected = false;
                }
            }
        }
    }

    /// <summary>
    /// Raises PropertyChanged on every set of isSelected, even when the value is the same.
    /// </summary>
    public class SelectNotify : INotifyPropertyChanged
    {
        private bool isSelected_;

        public bool isSelected
        {
            get { return isSelected_; }
            set
            {
                isSelected_ = value;
                OnPropertyChanged("isSelected");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            // The check skips raising the event when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                    new PropertyChangedEventArgs(property));
            };
        }
    }
}
