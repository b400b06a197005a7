/*
 * Holds one stock quote together with its option quotes and a lot size. Setting the server name
 * passes the value on to the stock and each option, so all of them point at the same server.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.ComponentModel;

namespace NetQuotes
{
    public class MergedQuotes:INotifyPropertyChanged
    {
        public bool NeedGreek { get; set; }
        public List<OptionQuote> options;
        public Quote stock;
        private string serverName_;
        public string serverName
        {
            get
            {
                return serverName_;
            }
            set
            {
                serverName_ = value;
                // Both options and stock must be non-null here, or the setter throws.
                foreach (OptionQuote option in options)
                {
                    option.serverName = value;
                }
                stock.serverName = value;
            }


        }
        public double lot;

        public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(string property)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged!=null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
         }

        public MergedQuotes(Quote stock, List<OptionQuote> options, double lot)
        {
            // The caller's list is stored, not copied, so later changes to it show here.
            this.options = options;
            this.stock = stock;
            this.lot = lot;
        }

    }
}
