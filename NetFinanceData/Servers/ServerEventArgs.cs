using System;
using System.Collections.Generic;
using NetQuotes;

namespace NetFinanceData.Servers
{
    public class ConnectionEventArgs : EventArgs
    {
        public bool connected;

        public ConnectionEventArgs(bool connected)
        {
            this.connected = connected;
        }
    }

    /// <summary>
    /// Pages of an option chain loaded so far; page 0 means the total is not known yet.
    /// </summary>
    public class ProgressArgs : EventArgs
    {
        public int currentPage;
        public int totalPages;

        public ProgressArgs(int currentPage, int totalPages)
        {
            this.currentPage = currentPage;
            this.totalPages = totalPages;
        }
    }

    /// <summary>
    /// A server's reply to a chain request. error is "" on success; on failure it says what went
    /// wrong, and there is no chain, no stock and lot 0.
    /// </summary>
    public class OptionChainEventArgs : EventArgs
    {
        public List<OptionQuote> chain;
        public Quote underlyingStock;
        public int lot;
        public string error = "";
        public bool GreeksNotAvilable;
    }
}
